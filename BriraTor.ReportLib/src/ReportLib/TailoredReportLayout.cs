using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// Crystal layout a tailored report is drawn with: a layout type plus the most formulas
    /// (columns) it holds and its printable width. The .rpt bytes are fetched on first use.
    /// </summary>
    public class TailoredReportLayout : StandardReportLayoutType
    {
        public TailoredReportLayout(KeyValueList dbRow) : base(dbRow)
        {
            MaxFormulas = dbRow["max_formulas"].ToInt();
            MaxWidth = dbRow["max_width"].ToInt();
            fLayoutObject = null;
        }

        public int MaxFormulas { get; set; }
        public int MaxWidth { get; set; }

        private byte[] fLayoutObject;
        public byte[] LayoutObject
        {
            get
            {
                if (fLayoutObject == null)
                {
                    fLayoutObject = DbPort.DbCache.GetTailoredLayoutObject(Id);
                }
                return fLayoutObject;
            }
        }

        public override string ToString()
        {
            return GuiName;
        }
    }
}
