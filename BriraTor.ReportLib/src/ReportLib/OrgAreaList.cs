using System.Collections.Generic;
using System.Linq;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// The org areas the user may report on. Names passed in are GUI names.
    /// </summary>
    public class OrgAreaList : List<OrgArea>
    {
        public bool ReportDirectAccessToAnyOrgArea(List<string> guiNames)
        {
            return this.Any(o => o.DirectAccess && guiNames.Contains(o.GuiName));
        }

        public bool ReportAccessToAnyOrgArea(List<string> guiNames)
        {
            return this.Any(o => guiNames.Contains(o.GuiName));
        }

        /// <summary>
        /// Areas with direct access, existing or removed.
        /// </summary>
        public List<OrgArea> AccessDirectOrgAreas()
        {
            return this.Where(o => o.DirectAccess).ToList();
        }

        public List<OrgArea> ReportDirectExistingOrgAreas()
        {
            return this.Where(o => o.DirectAccess && o.Existing).ToList();
        }

        public List<OrgArea> ReportDirectOrImplicitExistingOrgAreas()
        {
            return this.Where(o => o.Existing).ToList();
        }

        public List<OrgArea> ReportDirectRemovedOrgAreas()
        {
            return this.Where(o => o.DirectAccess && !o.Existing).ToList();
        }
    }
}
