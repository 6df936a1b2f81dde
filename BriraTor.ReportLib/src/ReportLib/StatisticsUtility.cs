/*
 * Defines enumerations for the status a stored procedure call reports, the data type of a
 * statistics term and the category of a term's aggregation. Values follow declaration order from
 * zero, so code comparing them with stored integers depends on that order.
 */
using System.Security.Cryptography;
using DocumentFormat.OpenXml.Spreadsheet;


//***********************************************************
namespace BriraTor.ReportLib
{
    #region "Enums"
    /// <summary>
    /// sqlException is 0 and ok is 2, so a default-initialised status reads as sqlException, not
    /// ok.
    /// </summary>
    public enum StoredProcedureReturnStatus
    {
        sqlException,
        timeout,
        ok,
        otherError,
        notAllSchedulesConverted,
        userDoesNotExist,
        userNotAuthorizedToStat,
        languageNotSupported,
        statCollectionDoesNotExist,
        timeUnitNotSupported,
        layoutDoesNotExist,
        userNotAuthorizedToAddGlobalReport,
        reportNameNotUnique,
        mediaDirectionListIncorrect,
        tailoredReportDoesNotExist,
        userNotAuthorizedToChangeReport,
        reportIsUsedInScheduledJob,
        reportIsPublished,
        reportIsBuiltin,
        formulaNameNotUnique,
        invalidFormulaCombination,
        invalidFormulaFormat,
        groupingListIncorrect,
        groupingTermDoesNotExist,
        statDatabaseIsBlocked,
        orgAreaDoesNotExist,
        subAreaDoesNotExist,
        orgAreaNotSupplied,
        filterModeNotSupported,
        termDoesNotExist,
        periodListIncorrect,
        numberOfDaysExceeded,
        filterTypeNotSupported,
        userNotAuthorizedToConfigureGlobalFilter,
        filterNameNotUnique,
        filterValueListIncorrect,
        filterTooManyValues,
        filterIntervalListIncorrect,
        filterEmpty,
        invalidDateFormat,
        filterDoesNotExist,
        filterNotGlobal,
        userNotAuthorizedToPublish,
        filterAlreadyPublished,
        filterNotPublished,
        filterScheduledWillBeUnavailable,
        filterIsUsedInScheduledJob,
        filterIsPublished,
        reportDoesNotExist,
        reportNotGlobal,
        reportAlreadyPublished,
        reportNotPublished,
        reportScheduledWillBeUnavailable,
        jobDoesNotExist,
        jobNameNotUnique,
        jobIncorrectInputParams,
        jobIncorrectOutputParams,
        jobIncorrectSchedule,
        jobIsInProgress,
        jobLogMaxRows,

        /// <summary>
        /// The blank line does not reset numbering: jobLogMaxRows is 59, so objectTypeDoesNotExist
        /// is 60 and serviceMode 63.
        /// </summary>
        objectTypeDoesNotExist,
        operationTypeDoesNotExist,
        dbTooOld,
        serviceMode,
    };

    /// <summary>
    /// StringTerm is 0 and RealTerm 3, by position.
    /// </summary>
    public enum TermDataType
    {
        StringTerm,
        BooleanTerm,
        IntegerTerm,
        RealTerm
    };

    /// <summary>
    /// wAvg, wAvgTime and wAvgShare are distinct values 2, 3 and 4, so code handling weighted
    /// averages must test each of them, and special is 8.
    /// </summary>
    public enum TermCategory
    {
        sum,
        sumTime,
        wAvg,
        wAvgTime,
        wAvgShare,
        minMax,
        minMaxTime,
        stringCategory,
        special
    }

    #endregion "Enums"

} // namespace
