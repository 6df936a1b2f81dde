namespace BriraTor.ReportLib
{
    /// <summary>
    /// Thrown by DbPort when a stored procedure answers with a result code other than ok. The
    /// error code is the StoredProcedureReturnStatus number.
    /// </summary>
    public class StoredProcedureException : ReportException
    {
        public StoredProcedureReturnStatus ReturnStatus { get; private set; }

        public StoredProcedureException(string spName, StoredProcedureReturnStatus returnStatus)
            : base("DbPort", spName, (int)returnStatus, "Stored procedure " + spName + " returned " + returnStatus.ToString())
        {
            ReturnStatus = returnStatus;
        }
    }
}
