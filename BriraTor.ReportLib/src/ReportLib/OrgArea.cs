using System.Collections.Generic;
using System.Linq;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// Org area the user may report on, with its sub areas. Direct access is given on the area
    /// itself; otherwise the access is implicit (through a parent area). A removed area no longer
    /// exists but may still hold statistics.
    /// </summary>
    public class OrgArea : CGObject
    {
        public bool Existing { get; set; }
        public bool DirectAccess { get; set; }
        public List<SubArea> SubAreas { get; set; }

        public OrgArea(string dbName, string guiName) : base(dbName, guiName)
        {
            Existing = true;
            DirectAccess = true;
            SubAreas = new List<SubArea>();
        }

        /// <summary>
        /// Constructor from database row
        /// </summary>
        public OrgArea(KeyValueList dbRow) : base(dbRow["orgarea_name"].ToString(), dbRow["gui_description"].ToString())
        {
            Existing = dbRow["existing"].ToBool();
            DirectAccess = dbRow["direct_access"].ToBool();
            // Sub areas are not in this row; the cache adds them.
            SubAreas = new List<SubArea>();
        }

        /// <summary>
        /// True when any of the given sub area GUI names is a sub area of this area.
        /// </summary>
        public bool ReportAccessToAnySubArea(List<string> subAreaGuiNames)
        {
            return SubAreas.Any(s => subAreaGuiNames.Contains(s.GuiName));
        }

        public List<SubArea> ReportExistingSubAreas()
        {
            return SubAreas.Where(s => s.Existing).ToList();
        }

        public List<SubArea> ReportRemovedSubAreas()
        {
            return SubAreas.Where(s => !s.Existing).ToList();
        }

        public override string ToString()
        {
            return GuiName;
        }
    }
}
