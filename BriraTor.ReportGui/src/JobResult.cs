namespace BriraTor.ReportGui
{
    /// <summary>
    /// Result of a scheduled job, as logged by the report server at job stop. The values are the
    /// error codes of the job's exceptions (LoginException, ReportEngineException,
    /// ReportExcelException); 0 is a job without error.
    /// </summary>
    public enum JobResult
    {
        Undefined = 0,
        InvalidCredentials = 12019,
        ReportServerBusy = 14002,
        DatabaseUnavailable = 14003,
        NoConnectionEndpoints = 14019,
        AccountLocked = 14026,
        TooManyClients = 14027,
        ProtocolVersionNotSupported = 14028,
        UnknownClientType = 14029,
        AccessFunctionsMissing = 24001,
        AccessAreasMissing = 24002,
        UserNotFound = 24006,
        ServiceModeActive = 24007,
        StatDbOtherError = 24008,
        LicenseError = 24010,
        NoDefaultConnection = 24011,
        SendMailSysParamsUndefined = 24013,
        SendMailIncorrectRecipients = 24014,
        SendMailFailed = 24015,
        SendMailToAllFailed = 24016,
        SendMailOtherError = 24017,
        ExceedsMaxDaysAllowed = 24018,
        SendMailFileToLarge = 24019,
        ReportServerJobPrematureEnd = 24020,
        ReportServerReportApplicationNotFound = 24021,
        StatDbTooOld = 24022,
        ExcelCreateOnDiskError = 24025,
        ReportHasNoRecords = 24026
    }

    /// <summary>
    /// Report engine errors that are shown with their own code (see ReportEngineException).
    /// </summary>
    public enum ReportEngineReturnStatus
    {
        ReportServerReportApplicationNotFound = 24021
    }
}
