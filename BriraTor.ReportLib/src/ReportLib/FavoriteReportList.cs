using System.Collections.Generic;
using System.Linq;
using BriraTor.InformantAPI;
using BriraTor.ReportProtocol;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// The user's favourite reports. Saved as a list of report ids (ReportFavoriteSave).
    /// </summary>
    public class FavoriteReportList : List<Report>
    {
        public new void Add(Report report)
        {
            if (!IsFavoriteReport(report))
                base.Add(report);
        }

        /// <summary>
        /// Removes the report with this id; like List.Remove, null removes nothing.
        /// </summary>
        public new void Remove(Report report)
        {
            RemoveAll(r => report != null && r.Id == report.Id);
        }

        public bool IsFavoriteReport(Report report)
        {
            return Exists(r => r.Id == report.Id);
        }

        public void SaveToDb()
        {
            CallSpMsg spc = new CallSpMsg("ReportFavoriteSave");
            spc.Params.Add(new Literal(string.Join(",", this.Select(r => r.Id))));
            DbPort.RunSp(spc);
        }
    }
}
