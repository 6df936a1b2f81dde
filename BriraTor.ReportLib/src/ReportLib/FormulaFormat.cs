using BriraTor.CGCommon;
using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// Display format of a tailored report formula (none, integer, floatOneDec, floatTwoDec,
    /// percent, timeHHMMSS). Alignment is set by CodeGenerator when it generates code.
    /// </summary>
    public class FormulaFormat : CGObject
    {
        public string Alignment { get; set; }

        /// <summary>
        /// Constructor from database row
        /// </summary>
        public FormulaFormat(KeyValueList dbRow) : base(dbRow["format_name"].ToString(), dbRow["gui_description"].ToString())
        {
            Alignment = dbRow["alignment"].ToString();
        }

        public override string ToString()
        {
            return GuiName;
        }
    }
}
