/*
 * A filter that adds no fields of its own: Clone copies through CopyFields without setting
 * Original, and SameContent defers entirely to the base comparison.
 */
using BriraTor.CGCommon;
using BriraTor.ReportProtocol;
using BriraTor.InformantAPI;


namespace BriraTor.ReportLib
{
    public class ScheduledFilter : Filter
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ScheduledFilter()
        {
           
        }

        public override Filter Clone()
        {
            ScheduledFilter stnf = new ScheduledFilter();
            stnf.CopyFields(this);
            return stnf;
        }

        public override bool SameContent(object obj)
        {
            ScheduledFilter stnf = obj as ScheduledFilter;
            if (! base.SameContent(stnf)) return false;
         
            //all same
            return true;
        }
 
    }//eof 
}
