/*
 * Maps report export formats to a display text and a file extension through one shared table,
 * AllFormats. MapToText and MapToExtension each scan the table from the start and stop at the
 * first entry whose format equals the argument. A format with no entry falls back to the rpt text
 * and the "rpt" extension, the same values the rpt entry gives.
 */
using BriraTor.ReportGui.Properties;
using BriraTor.ReportLib;

namespace BriraTor.ReportGui
{
  /// <summary>
  /// One row of the table: a format, its user-facing text, and the extension written without a
  /// leading dot.
  /// </summary>
  public class ReportExportFormatTextMapping
  {
    public BriraTor.ReportLib.ReportExportFormat ReportFmt { get; set; }
    public string ReportFmtText { get; set; }
    public string ReportFmtExtension { get; set; }

    public ReportExportFormatTextMapping(ReportExportFormat fmt, string fmtText, string fmtExt)
    {
      ReportFmt = fmt;
      ReportFmtText = fmtText;
      ReportFmtExtension = fmtExt;
    }
  }

  public static class ReportExportFormatText
  {
    /// <summary>
    /// Convert an ExportFormat to a string
    /// </summary>
    public static string MapToText(ReportExportFormat fmt)
    {
      // This default is kept when the loop finds no matching row; it is the same text the rpt row
      // holds.
      string result = ReportLanguage.REPORT_EXPORT_FORMAT_RPT_TEXT;

      foreach (ReportExportFormatTextMapping map in AllFormats)
      {
        if (map.ReportFmt == fmt)
        {
          result = map.ReportFmtText;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Convert an ExportFormat to a file extension
    /// </summary>
    public static string MapToExtension(ReportExportFormat fmt)
    {
      // This default is used for unlisted formats; for example, a format absent from AllFormats
      // yields "rpt".
      string result = "rpt";

      foreach (ReportExportFormatTextMapping map in AllFormats)
      {
        if (map.ReportFmt == fmt)
        {
          result = map.ReportFmtExtension;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// The rec row shares the "xls" extension with the xls row.
    /// MapToExtension(ReportExportFormat.rec) returns "xls", so the extension alone does not tell
    /// those two formats apart. Row order matters only if a format were listed twice, because both
    /// lookups take the first match.
    /// </summary>
    public static ReportExportFormatTextMapping[] AllFormats =
    {
      new ReportExportFormatTextMapping(ReportExportFormat.rpt,   ReportLanguage.REPORT_EXPORT_FORMAT_RPT_TEXT,  "rpt"),
      new ReportExportFormatTextMapping(ReportExportFormat.xls,   ReportLanguage.REPORT_EXPORT_FORMAT_XLS_TEXT,  "xls"),
      new ReportExportFormatTextMapping(ReportExportFormat.rec,   ReportLanguage.REPORT_EXPORT_FORMAT_REC_TEXT,  "xls"),
      new ReportExportFormatTextMapping(ReportExportFormat.xlsx,  ReportLanguage.REPORT_EXPORT_FORMAT_XLSX_TEXT, "xlsx"),
      new ReportExportFormatTextMapping(ReportExportFormat.pdf,   ReportLanguage.REPORT_EXPORT_FORMAT_PDF_TEXT,  "pdf"),
      new ReportExportFormatTextMapping(ReportExportFormat.doc,   ReportLanguage.REPORT_EXPORT_FORMAT_DOC_TEXT,  "doc"),
      new ReportExportFormatTextMapping(ReportExportFormat.rtf,   ReportLanguage.REPORT_EXPORT_FORMAT_RTF_TEXT,  "rtf"),
      new ReportExportFormatTextMapping(ReportExportFormat.txt,   ReportLanguage.REPORT_EXPORT_FORMAT_TXT_TEXT,  "txt"),
      new ReportExportFormatTextMapping(ReportExportFormat.tab,   ReportLanguage.REPORT_EXPORT_FORMAT_TAB_TEXT,  "tab"),
      new ReportExportFormatTextMapping(ReportExportFormat.htm,   ReportLanguage.REPORT_EXPORT_FORMAT_HTM_TEXT,  "htm"),
      new ReportExportFormatTextMapping(ReportExportFormat.xml,   ReportLanguage.REPORT_EXPORT_FORMAT_XML_TEXT,  "xml"),
      new ReportExportFormatTextMapping(ReportExportFormat.xlsm,  ReportLanguage.REPORT_EXPORT_FORMAT_XLSM_TEXT, "xlsm"),
    };
  }
}
