using System.Collections.Generic;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// The user's access functions (right on an object class).
    /// </summary>
    public class AccessFunctionList : List<CGAccessFunction>
    {
        public bool HasAccessFunction(AccessRight right, string objectClassName)
        {
            return Exists(f => f.Right == right && f.ObjectClassName == objectClassName);
        }
    }
}
