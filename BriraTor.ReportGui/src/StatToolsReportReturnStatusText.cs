/*
 * Turns a StatTools custom-report parse error into a localized message. MapToText walks the
 * private table in order and returns the text of the first entry whose status equals the
 * exception's ReturnStatus. If no entry matches, it returns the shared STAT_TOOLS otherError text,
 * which is also the text of the table's own otherError entry.
 */
using static BriraTor.StatTools.CustomReport;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui
{
  internal class StatToolsReportStatusTextMapping
  {
    public BriraTor.StatTools.CustomReport.ParseReturnStatus ReturnStatus { get; set; }
    public string Text { get; set; }

    public StatToolsReportStatusTextMapping(BriraTor.StatTools.CustomReport.ParseReturnStatus status, string text)
    {
      ReturnStatus = status;
      Text = text;
    }
  }

  public static class StatToolsReportReturnStatusText
  {
    public static string MapToText(BriraTor.StatTools.CustomReport.ParseException pe)
    {
      foreach (StatToolsReportStatusTextMapping mapping in All)
      {
        if (mapping.ReturnStatus == pe.ReturnStatus)
          return mapping.Text;
      }

      return ReportLanguage.STAT_TOOLS_otherError_TEXT;
    }

    /// <summary>
    /// The texts are read from ReportLanguage once, when this static array is initialized, whereas
    /// the fallback in MapToText is read on each call. Only the fallback would therefore reflect a
    /// later change in what ReportLanguage returns.
    /// </summary>
    private static StatToolsReportStatusTextMapping[] All =
    {
      new StatToolsReportStatusTextMapping(ParseReturnStatus.noFileNameSet,            ReportLanguage.STAT_TOOLS_noFileNameSet_TEXT),
      new StatToolsReportStatusTextMapping(ParseReturnStatus.notAReport,               ReportLanguage.STAT_TOOLS_notAReport_TEXT),
      new StatToolsReportStatusTextMapping(ParseReturnStatus.notACustomReport,         ReportLanguage.STAT_TOOLS_notACustomReport_TEXT),
      new StatToolsReportStatusTextMapping(ParseReturnStatus.incorrectStatCollection,  ReportLanguage.STAT_TOOLS_incorrectStatCollection_TEXT),
      new StatToolsReportStatusTextMapping(ParseReturnStatus.incorrectFormulas,        ReportLanguage.STAT_TOOLS_incorrectFormulas_TEXT),
      new StatToolsReportStatusTextMapping(ParseReturnStatus.incorrectTerm,            ReportLanguage.STAT_TOOLS_incorrectTerm_TEXT),
      new StatToolsReportStatusTextMapping(ParseReturnStatus.incorrectGrouping,          ReportLanguage.STAT_TOOLS_incorrectGrouping_TEXT),
      new StatToolsReportStatusTextMapping(ParseReturnStatus.otherError,               ReportLanguage.STAT_TOOLS_otherError_TEXT),
    };
  }
}
