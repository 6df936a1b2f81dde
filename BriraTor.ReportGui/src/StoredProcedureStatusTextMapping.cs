/*
 * Holds a stored procedure return status together with its display text; both are set by the
 * constructor and settable afterwards.
 */
using BriraTor.ReportLib;

namespace BriraTor.ReportGui
{
    internal class StoredProcedureStatusTextMapping
    {
        public StoredProcedureReturnStatus ReturnStatus { get; set; }

        public string Text { get; set; }

        public StoredProcedureStatusTextMapping(StoredProcedureReturnStatus status, string text)
        {
            this.ReturnStatus = status;
            this.Text = text;
        }
    }
}
