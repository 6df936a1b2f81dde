using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui
{
  /// <summary>
  /// Maps return statuses from the reporting database's stored procedures to localized user-facing
  /// text, using a linear scan over a fixed table.
  /// </summary>
  public static class StoredProcedureReturnStatusText
  {
    /// <summary>
    /// Returns the text of the first table entry whose status equals spe.ReturnStatus, so if a
    /// status were listed twice only the earlier entry would ever be used. A status missing from
    /// the table falls back to the generic "other error" text rather than failing. spe must not be
    /// null, since its ReturnStatus is read on the first iteration.
    /// </summary>
    public static string MapToText(StoredProcedureException spe)
    {
      // The table holds a few dozen entries and is scanned from the top on every call; this is
      // only reached when an error is being shown, so the cost of a linear search does not matter.
      foreach (StoredProcedureStatusTextMapping mapping in All)
      {
        if (mapping.ReturnStatus == spe.ReturnStatus)
          return mapping.Text;
      }

      // This is the same text that the SP_otherError entry maps to, so an unknown status and an
      // explicit "other error" look identical to the user.
      return ReportLanguage.SP_otherError_TEXT;
    }

    /// <summary>
    /// Adding a value to StoredProcedureReturnStatus without adding a row here does not break
    /// anything, but that status will then show the generic "other error" text. The texts are read
    /// from ReportLanguage once, when the class is first used, so a later change of UI culture is
    /// not reflected in this table.
    /// </summary>
    private static StoredProcedureStatusTextMapping[] All =
    {
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_sqlException,                  ReportLanguage.SP_sqlException_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_otherError,                    ReportLanguage.SP_otherError_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_notAllSchedulesConverted,      ReportLanguage.SP_notAllSchedulesConverted_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_userDoesNotExist,              ReportLanguage.SP_userDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_userNotAuthorizedToStat,       ReportLanguage.SP_userNotAuthorizedToStat_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_languageNotSupported,          ReportLanguage.SP_languageNotSupported_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_statCollectionDoesNotExist,    ReportLanguage.SP_statCollectionDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_timeUnitNotSupported,          ReportLanguage.SP_timeUnitNotSupported_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_layoutDoesNotExist,            ReportLanguage.SP_layoutDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_userNotAuthorizedToAddGlobalReport, ReportLanguage.SP_userNotAuthorizedToAddGlobalReport_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportNameNotUnique,           ReportLanguage.SP_reportNameNotUnique_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_mediaDirectionListIncorrect,   ReportLanguage.SP_mediaDirectionListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_tailoredReportDoesNotExist,    ReportLanguage.SP_tailoredReportDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_userNotAuthorizedToChangeReport, ReportLanguage.SP_userNotAuthorizedToChangeReport_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportIsUsedInScheduledJob,    ReportLanguage.SP_reportIsUsedInScheduledJob_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportIsPublished,             ReportLanguage.SP_reportIsPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportIsBuiltin,               ReportLanguage.SP_reportIsBuiltin_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_formulaNameNotUnique,          ReportLanguage.SP_formulaNameNotUnique_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_invalidFormulaCombination,     ReportLanguage.SP_invalidFormulaCombination_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_invalidFormulaFormat,          ReportLanguage.SP_invalidFormulaFormat_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_groupingListIncorrect,         ReportLanguage.SP_groupingListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_groupingTermDoesNotExist,      ReportLanguage.SP_groupingTermDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_statDatabaseIsBlocked,         ReportLanguage.SP_statDatabaseIsBlocked_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_orgAreaDoesNotExist,           ReportLanguage.SP_orgAreaDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_subAreaDoesNotExist,           ReportLanguage.SP_subAreaDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_orgAreaNotSupplied,            ReportLanguage.SP_orgAreaNotSupplied_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterModeNotSupported,        ReportLanguage.SP_filterModeNotSupported_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_termDoesNotExist,              ReportLanguage.SP_termDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_periodListIncorrect,           ReportLanguage.SP_periodListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_numberOfDaysExceeded,          ReportLanguage.SP_numberOfDaysExceeded_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterTypeNotSupported,        ReportLanguage.SP_filterTypeNotSupported_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_userNotAuthorizedToConfigureGlobalFilter, ReportLanguage.SP_userNotAuthorizedToConfigureGlobalFilter_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterNameNotUnique,           ReportLanguage.SP_filterNameNotUnique_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterValueListIncorrect,      ReportLanguage.SP_filterValueListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterTooManyValues,           ReportLanguage.SP_filterTooManyValues_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterIntervalListIncorrect,   ReportLanguage.SP_filterIntervalListIncorrect_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterEmpty,                   ReportLanguage.SP_filterEmpty_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_invalidDateFormat,             ReportLanguage.SP_invalidDateFormat_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterDoesNotExist,            ReportLanguage.SP_filterDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterNotGlobal,               ReportLanguage.SP_filterNotGlobal_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_userNotAuthorizedToPublish,    ReportLanguage.SP_userNotAuthorizedToPublish_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterAlreadyPublished,        ReportLanguage.SP_filterAlreadyPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterNotPublished,            ReportLanguage.SP_filterNotPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterScheduledWillBeUnavailable, ReportLanguage.SP_filterScheduledWillBeUnavailable_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterIsUsedInScheduledJob,    ReportLanguage.SP_filterIsUsedInScheduledJob_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_filterIsPublished,             ReportLanguage.SP_filterIsPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportDoesNotExist,            ReportLanguage.SP_reportDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportNotGlobal,               ReportLanguage.SP_reportNotGlobal_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportAlreadyPublished,        ReportLanguage.SP_reportAlreadyPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportNotPublished,            ReportLanguage.SP_reportNotPublished_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_reportScheduledWillBeUnavailable, ReportLanguage.SP_reportScheduledWillBeUnavailable_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_jobDoesNotExist,               ReportLanguage.SP_jobDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_jobNameNotUnique,              ReportLanguage.SP_jobNameNotUnique_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_jobIncorrectInputParams,       ReportLanguage.SP_jobIncorrectInputParams_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_jobIncorrectOutputParams,      ReportLanguage.SP_jobIncorrectOutputParams_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_jobIncorrectSchedule,          ReportLanguage.SP_jobIncorrectSchedule_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_jobIsInProgress,               ReportLanguage.SP_jobIsInProgress_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_jobLogMaxRows,                 ReportLanguage.SP_jobLogMaxRows_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_timeout,                       ReportLanguage.SP_timeout_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_objectTypeDoesNotExist,        ReportLanguage.SP_objectTypeDoesNotExist_TEXT),
      new StoredProcedureStatusTextMapping(StoredProcedureReturnStatus.SP_operationTypeDoesNotExist,     ReportLanguage.SP_operationTypeDoesNotExist_TEXT),
    };
  }
}
