/*
 * A named subarea, identified by database and display names, marked as existing when constructed.
 */
using BriraTor.CGCommon;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// Subarea object
    /// </summary>
    public class SubArea : CGObject
    {
        public bool Existing { get; set; }
        
        public SubArea(string dbName, string guiName):base(dbName,guiName) 
        {
            this.Existing = true;
        }
 
        

    }//eof 
}
