/*
 * Turns a StatTools custom-filter parse error into a localized message by scanning a private table
 * for the exception's ReturnStatus and returning the first matching text. A status without an
 * entry gets the otherError text, the same text the otherError entry holds, so users see the same
 * message in both cases.
 */
using static BriraTor.StatTools.CustomFilter;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui
{
  internal class StatToolsFilterStatusTextMapping
  {
    public BriraTor.StatTools.CustomFilter.ParseReturnStatus ReturnStatus { get; set; }
    public string Text { get; set; }

    public StatToolsFilterStatusTextMapping(BriraTor.StatTools.CustomFilter.ParseReturnStatus status, string text)
    {
      ReturnStatus = status;
      Text = text;
    }
  }

  public static class StatToolsFilterReturnStatusText
  {
    /// <summary>
    /// pe must not be null, because reading pe.ReturnStatus on a null reference throws a
    /// NullReferenceException.
    /// </summary>
    public static string MapToText(BriraTor.StatTools.CustomFilter.ParseException pe)
    {
      foreach (StatToolsFilterStatusTextMapping mapping in All)
      {
        if (mapping.ReturnStatus == pe.ReturnStatus)
          return mapping.Text;
      }

      return ReportLanguage.STAT_TOOLS_otherError_TEXT;
    }

    private static StatToolsFilterStatusTextMapping[] All =
    {
      new StatToolsFilterStatusTextMapping(ParseReturnStatus.incorrectStoredProcedure,ReportLanguage.STAT_TOOLS_incorrectStoredProcedure_TEXT),
      new StatToolsFilterStatusTextMapping(ParseReturnStatus.noStoredProcedure,ReportLanguage.STAT_TOOLS_noStoredProcedure_TEXT),
      new StatToolsFilterStatusTextMapping(ParseReturnStatus.noFilterValues, ReportLanguage.STAT_TOOLS_noFilterValues_TEXT),
      new StatToolsFilterStatusTextMapping(ParseReturnStatus.otherError,ReportLanguage.STAT_TOOLS_otherError_TEXT),
    };
  }
}
