/*
 * Translates a StoredProcedureException into a localized message for the user. MapToText looks up
 * the exception's ReturnStatus in a private table of status-to-text pairs built from
 * ReportLanguage strings and returns the text of the first matching pair. When no pair matches, it
 * falls back to the SP otherError text. The table is the only state: it is built once with the
 * type and afterwards only read by MapToText, so the class needs no setup before use.
 */
using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui
{
  /// <summary>
  /// MapToText is the only public member, and each pair exposes a ReturnStatus and a Text, which
  /// MapToText reads.
  /// </summary>
  public static class StoredProcedureReturnStatusText
  {
    /// <summary>
    /// spe must not be null, because spe.ReturnStatus is read for every pair compared. For any
    /// exception, the result is either the text of a table pair or the fallback text.
    /// </summary>
    public static string MapToText(StoredProcedureException spe)
    {
      // This is a linear scan in table order, so the cost grows with the number of pairs, and a
      // status listed twice would resolve to its earlier pair.
      foreach (StoredProcedureStatusTextMapping mapping in All)
      {
        // Compares the enum values and returns at the first match, so later pairs are not
        // examined. For example, reportIsBuiltin matches its own pair and returns
        // SP_reportIsBuiltin_TEXT, while a status value with no pair goes through every pair and
        // reaches the fallback.
        if (mapping.ReturnStatus == spe.ReturnStatus)
          return mapping.Text;
      }

      // Fallback for statuses without a pair. It reads SP_otherError_TEXT on each call, whereas
      // the table's otherError pair holds the value read when the array was initialized. As long
      // as ReportLanguage returns the same string, an unlisted status and otherError look
      // identical to the user.
      return ReportLanguage.SP_otherError_TEXT;
    }

    /// <summary>
    /// The pairs are listed roughly by subject: general and user errors first, then reports,
    /// formulas, grouping, orgArea and terms, filters, publishing, jobs and object types. Because
    /// this static array is built with the type, each ReportLanguage text is read once before the
    /// first lookup, and later calls reuse those strings. A StoredProcedureReturnStatus value
    /// without a pair here shows the otherError text, and nothing in this class checks that every
    /// status has a pair.
    /// </summary>
    private static StoredProcedureStatusTextMapping[] All =
    {
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.sqlException,                  ReportLanguage.SP_sqlException_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.otherError,                    ReportLanguage.SP_otherError_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.notAllSchedulesConverted,      ReportLanguage.SP_notAllSchedulesConverted_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.userDoesNotExist,              ReportLanguage.SP_userDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.userNotAuthorizedToStat,       ReportLanguage.SP_userNotAuthorizedToStat_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.languageNotSupported,          ReportLanguage.SP_languageNotSupported_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.statCollectionDoesNotExist,    ReportLanguage.SP_statCollectionDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.timeUnitNotSupported,          ReportLanguage.SP_timeUnitNotSupported_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.layoutDoesNotExist,            ReportLanguage.SP_layoutDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.userNotAuthorizedToAddGlobalReport, ReportLanguage.SP_userNotAuthorizedToAddGlobalReport_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportNameNotUnique,           ReportLanguage.SP_reportNameNotUnique_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.mediaDirectionListIncorrect,   ReportLanguage.SP_mediaDirectionListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.tailoredReportDoesNotExist,    ReportLanguage.SP_tailoredReportDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.userNotAuthorizedToChangeReport, ReportLanguage.SP_userNotAuthorizedToChangeReport_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportIsUsedInScheduledJob,    ReportLanguage.SP_reportIsUsedInScheduledJob_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportIsPublished,             ReportLanguage.SP_reportIsPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportIsBuiltin,               ReportLanguage.SP_reportIsBuiltin_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.formulaNameNotUnique,          ReportLanguage.SP_formulaNameNotUnique_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.invalidFormulaCombination,     ReportLanguage.SP_invalidFormulaCombination_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.invalidFormulaFormat,          ReportLanguage.SP_invalidFormulaFormat_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.groupingListIncorrect,         ReportLanguage.SP_groupingListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.groupingTermDoesNotExist,      ReportLanguage.SP_groupingTermDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.statDatabaseIsBlocked,         ReportLanguage.SP_statDatabaseIsBlocked_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.orgAreaDoesNotExist,           ReportLanguage.SP_orgAreaDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.subAreaDoesNotExist,           ReportLanguage.SP_subAreaDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.orgAreaNotSupplied,            ReportLanguage.SP_orgAreaNotSupplied_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterModeNotSupported,        ReportLanguage.SP_filterModeNotSupported_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.termDoesNotExist,              ReportLanguage.SP_termDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.periodListIncorrect,           ReportLanguage.SP_periodListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.numberOfDaysExceeded,          ReportLanguage.SP_numberOfDaysExceeded_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterTypeNotSupported,        ReportLanguage.SP_filterTypeNotSupported_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.userNotAuthorizedToConfigureGlobalFilter, ReportLanguage.SP_userNotAuthorizedToConfigureGlobalFilter_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterNameNotUnique,           ReportLanguage.SP_filterNameNotUnique_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterValueListIncorrect,      ReportLanguage.SP_filterValueListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterTooManyValues,           ReportLanguage.SP_filterTooManyValues_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterIntervalListIncorrect,   ReportLanguage.SP_filterIntervalListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterEmpty,                   ReportLanguage.SP_filterEmpty_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.invalidDateFormat,             ReportLanguage.SP_invalidDateFormat_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterDoesNotExist,            ReportLanguage.SP_filterDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterNotGlobal,               ReportLanguage.SP_filterNotGlobal_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.userNotAuthorizedToPublish,    ReportLanguage.SP_userNotAuthorizedToPublish_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterAlreadyPublished,        ReportLanguage.SP_filterAlreadyPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterNotPublished,            ReportLanguage.SP_filterNotPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterScheduledWillBeUnavailable, ReportLanguage.SP_filterScheduledWillBeUnavailable_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterIsUsedInScheduledJob,    ReportLanguage.SP_filterIsUsedInScheduledJob_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.filterIsPublished,             ReportLanguage.SP_filterIsPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportDoesNotExist,            ReportLanguage.SP_reportDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportNotGlobal,               ReportLanguage.SP_reportNotGlobal_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportAlreadyPublished,        ReportLanguage.SP_reportAlreadyPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportNotPublished,            ReportLanguage.SP_reportNotPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.reportScheduledWillBeUnavailable, ReportLanguage.SP_reportScheduledWillBeUnavailable_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.jobDoesNotExist,               ReportLanguage.SP_jobDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.jobNameNotUnique,              ReportLanguage.SP_jobNameNotUnique_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.jobIncorrectInputParams,       ReportLanguage.SP_jobIncorrectInputParams_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.jobIncorrectOutputParams,      ReportLanguage.SP_jobIncorrectOutputParams_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.jobIncorrectSchedule,          ReportLanguage.SP_jobIncorrectSchedule_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.jobIsInProgress,               ReportLanguage.SP_jobIsInProgress_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.jobLogMaxRows,                 ReportLanguage.SP_jobLogMaxRows_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.timeout,                       ReportLanguage.SP_timeout_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.objectTypeDoesNotExist,        ReportLanguage.SP_objectTypeDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.operationTypeDoesNotExist,     ReportLanguage.SP_operationTypeDoesNotExist_TEXT),
    };
  }
}
