using System.Collections.Generic;
using System.Linq;
using BriraTor.InformantAPI;
using BriraTor.ReportProtocol;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// The reports the user opened last, newest first, at most MaxCount. Saved as a list of report
    /// ids (ReportLatestSave).
    /// </summary>
    public class LatestReportList : List<Report>
    {
        public const int MaxCount = 10;

        public new void Add(Report report)
        {
            RemoveAll(r => r.Id == report.Id);
            Insert(0, report);
            if (Count > MaxCount)
                RemoveRange(MaxCount, Count - MaxCount);
        }

        /// <summary>
        /// Removes the report with this id; like List.Remove, null removes nothing.
        /// </summary>
        public new void Remove(Report report)
        {
            RemoveAll(r => report != null && r.Id == report.Id);
        }

        public bool IsLatestReport(Report report)
        {
            return Exists(r => r.Id == report.Id);
        }

        public void SaveToDb()
        {
            CallSpMsg spc = new CallSpMsg("ReportLatestSave");
            spc.Params.Add(new Literal(string.Join(",", this.Select(r => r.Id))));
            DbPort.RunSp(spc);
        }
    }
}
