/*
 * Declares the shared enumerations the report library uses for contact direction and media,
 * layouts, job scheduling, statistics perspectives, export formats and destinations, job log
 * events and login outcomes. Where no value is given, members take consecutive integers from zero
 * in declaration order, so inserting or reordering members changes any numeric value already
 * stored.
 */
namespace BriraTor.ReportLib
{
    /// <summary>
    /// campaign also appears in StatisticsPerspective, but the two are different types with
    /// different values, 2 here and 4 there.
    /// </summary>
    public enum Direction
    {
        incoming,
        outgoing,
        campaign
    }

    public enum Media
    {
        call,
        email,
        chat
    }

    public enum LayoutType
    {
        columns,
        graph
    }

    /// <summary>
    /// manual is 0, so an unset value of this type reads as manual.
    /// </summary>
    public enum ScheduleRepetitionType
    {
        manual,
        runOnce,
        repeat
    }

    public enum ScheduleDayTypeEnum
    {
        daily,      // the job runs daily (every day)
        numberedDays, // the job runs given numbered days of the month
        weekDays    // the job runs given weekdays of every calendar week
    }

    public enum StatisticsPerspective
    {
        system,
        task,
        queue,
        agent,
        campaign,
        outcome,
        online,
        ivr
    }

    /// <summary>
    /// Numbering starts at one, so monday is 1 and sunday is 7, and a zero value matches no named
    /// member.
    /// </summary>
    public enum ScheduleWeekDays
    {
        monday = 1,
        tuesday,
        wednesday,
        thursday,
        friday,
        saturday,
        sunday
    }

    /// <summary>
    /// Shares its name with System.Data.DbType, so a file importing both namespaces must qualify
    /// the one it means.
    /// </summary>
    public enum DbType
    {
        boolean_type,
        gui_description_type,
        long_name_type,
        orgarea_name_type,
        INT
    }

    public enum ReportExportFormat
    {
        doc,
        htm,
        pdf,
        rec,
        rpt,
        rtf,
        tab,
        txt,
        xls,
        xml,
        xlsm,
        xlsx
    }

    public enum ReportExportType
    {
        email,
        file
    }

    public enum ReportExportFileDirType
    {
        dateDir,
        jobDir
    }

    public enum JobLogEventType
    {
        serviceStart,
        serviceStop,
        dbConnectionUp,
        jobStart,
        jobStop
    }

    /// <summary>
    /// Every value is explicit and runs without gaps from 0 to 20, so ok stays 0 whatever the
    /// order.
    /// </summary>
    public enum LoginResult
    {
        ok = 0,
        noDefaultConnection = 1,
        noConnectionEndPoints = 2,
        failedToConnectToAgentServer = 3,
        pwdSoonToBeExpired = 4,
        statAccessFunctionsMissing = 5,
        noAreaAccess = 6,
        // 7-11 supplements the lex.LoginResult
        verifyStatDatabaseServiceMode = 7,
        verifyStatDatabaseOtherError = 8,
        verifyStatDatabaseTooOld = 9,
        maxConcurrentConn = 10,
        connectionRefused = 11,
        protocolVersionNotSupported = 12,
        unknownClient = 13,
        licensesExceededAllowed = 14,
        licensesExceededDenied = 15,
        notConnected = 16,
        agentDoesNotExist = 17,
        passwordNotAccepted = 18,
        accountLocked = 19,
        passwordExpired = 20
    }

}
