// Stand-in for Crystal Reports (SAPBusinessObjects.WPF.Viewer): the WPF report viewer control. It
// keeps its settings and the report source it is given, and shows nothing.
using System.Windows.Controls;

namespace SAPBusinessObjects.WPF.Viewer
{
  public class ViewerCore
  {
    public int ZoomFactor { get; set; }
    public bool EnableDrillDown { get; set; }
    public bool EnableRefresh { get; set; }
    public int AllowedExportFormats { get; set; }
    /// <summary>
    /// Setting ReportSource here only stores the object, while the real viewer loads and shows the
    /// report when it is set.
    /// </summary>
    public object ReportSource { get; set; }
  }

  public class CrystalReportsViewer : Control
  {
    public CrystalReportsViewer() {
      ViewerCore = new ViewerCore();
    }

    public ViewerCore ViewerCore { get; private set; }
    public bool EnableToolTips { get; set; }
    public bool? MatchCase { get; set; }
    public bool? MatchWholeWord { get; set; }
    public bool ShowCopyButton { get; set; }
    public bool ShowExportButton { get; set; }
    public bool ShowGoToPageButton { get; set; }
    public bool ShowLogo { get; set; }
    public bool ShowNextPageButton { get; set; }
    public bool ShowOpenFileButton { get; set; }
    public bool ShowPrevPageButton { get; set; }
    public bool ShowPrintButton { get; set; }
    public bool ShowRefreshButton { get; set; }
    public bool ShowSearchTextButton { get; set; }
    public bool ShowStatusbar { get; set; }
    public bool ShowToggleSidePanelButton { get; set; }
    public bool ShowToolbar { get; set; }
  }
}
