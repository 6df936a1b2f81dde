/*
 * Signals Excel report failures with four fixed error numbers, passing every constructor argument
 * unchanged to ReportException. Constructors pair a source-object form with a module-name form,
 * each taking code and message, message only, or code only.
 */
using System;

namespace BriraTor.ReportLib {
    public class ReportExcelException : ReportException {
        /// <summary>
        /// Being const, these values are compiled into calling assemblies, so changing one requires
        /// rebuilding callers.
        /// </summary>
        public const int ERROR_NUM_excelNotInstalled = 24023;
        public const int ERROR_NUM_excelDisplayError = 24024;
        public const int ERROR_NUM_excelCreateOnDiskError = 24025;
        public const int ERROR_NUM_excelNoDataToDisplay = 24026;

        public ReportExcelException(
            object source,
            string method,
            int code,
            string msg)
          : base(source, method, code, msg) { }
        /// <summary>
        /// A string or null first argument picks this overload over the object one, since string is
        /// more specific.
        /// </summary>
        public ReportExcelException(
            String module,
            String method,
            int code,
            String msg)
          : base(module, method, code, msg) { }
        public ReportExcelException(
            object source,
            string method,
            string msg)
          : base(source, method, msg) { }
        public ReportExcelException(
            String module,
            String method,
            String msg)
          : base(module, method, msg) { }
        public ReportExcelException(
            object source,
            string method,
            int code)
          : base(source, method, code) { }
        public ReportExcelException(
            String module,
            String method,
            int code)
          : base(module, method, code) { }
    }
 }
