/*
 * Builds a read-only description of one access right from a database row: the right itself, parsed
 * into the AccessRight enum, plus display texts for the right and for the object class it applies
 * to.
 */
using System;
using System.Linq;
using BriraTor.InformantAPI;
using BriraTor.ReportProtocol;

namespace BriraTor.ReportLib
{
    public class CGAccessFunction
    {
        /// <summary>
        /// Initiate from database row
        /// </summary>
        /// <param name="dbRow"></param>
        public CGAccessFunction(KeyValueList dbRow)
        {
            // Enum.Parse here is case-sensitive and throws if right_name holds text that is no
            // AccessRight member name.
            this.Right = (AccessRight)Enum.Parse(typeof(AccessRight),
                dbRow["right_name"].ToString());
            this.RightGuiDescription = dbRow["right_gui_description"].ToString();
            this.ObjectClassName = dbRow["object_class_name"].ToString();
            this.ObjectClassGuiDescription = dbRow["object_class_gui_description"].ToString();
        }

        public AccessRight Right { get; private set; }
        public string RightGuiDescription { get; private set; }
        public string ObjectClassName { get; private set; }
        public string ObjectClassGuiDescription { get; private set; }
                
    }//eof CGAccessFunction
}
