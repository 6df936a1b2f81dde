/*
 * Defines the report client's exception type on top of CGException. Each constructor takes either
 * a source object or a module name, plus the method, and passes them through with a code, a
 * message or both.
 */
using BriraTor.CGCommon;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// Base of the report client's exceptions. The forms without a code get ERROR_NUM_unCategorized.
    /// </summary>
    public class ReportException : CGException
    {
        /// <summary>
        /// The code given to the two message-only constructors, so an error raised without a code
        /// still carries a number.
        /// </summary>
        public const int ERROR_NUM_unCategorized = 24000;

        public ReportException(object source, string method, int code, string msg)
            : base(source, method, code, msg) { }
        public ReportException(string module, string method, int code, string msg)
            : base(module, method, code, msg) { }

        public ReportException(object source, string method, string msg)
            : base(source, method, ERROR_NUM_unCategorized, msg) { }
        public ReportException(string module, string method, string msg)
            : base(module, method, ERROR_NUM_unCategorized, msg) { }

        public ReportException(object source, string method, int code)
            : base(source, method, code) { }
        public ReportException(string module, string method, int code)
            : base(module, method, code) { }
    }
}
