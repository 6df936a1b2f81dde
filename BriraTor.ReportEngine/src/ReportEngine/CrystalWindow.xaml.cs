/*
 * Hosts a crystalControl element in a WPF window and exposes its report settings through
 * pass-through properties, so callers configure and run a report on the window instead of the
 * control. Each property reads from and writes to the control directly, and the window keeps no
 * state of its own. ExportReport, ShowReport and ValidateReport forward to the control and return
 * its results. Closing the window shuts the control down.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CrystalDecisions.CrystalReports.Engine;

using BriraTor.ReportLib;

namespace BriraTor.ReportEngine
{
  /// <summary>
  /// Interaction logic for CrystalWindow.xaml
  /// </summary>
  public partial class CrystalWindow : Window
  {
    public Report Report {
      get { return crystalControl.Report; }
      set { crystalControl.Report = value; }
    }
    public ReportParameters ReportParameters {
      get { return crystalControl.ReportParameters; }
      set { crystalControl.ReportParameters = value; }
    }
    public string ReportExportFile {
      get { return crystalControl.ReportExportFile; }
      set { crystalControl.ReportExportFile = value; }
    }
    public string ReportExportDir {
      get { return crystalControl.ReportExportDir; }
      set { crystalControl.ReportExportDir = value; }
    }
    public ReportExportFormat ReportFormat {
      get { return crystalControl.ReportFormat; }
      set { crystalControl.ReportFormat = value; }
    }
    /// <summary>
    /// Read-only here: callers can see the control's comment but cannot set it through the window.
    /// </summary>
    public string ReportComment {
      get { return crystalControl.ReportComment; }
    }

    public string ReportName {
      get { return crystalControl.ReportName; }
      set { crystalControl.ReportName = value; }
    }

    public int ZoomFactor {
      get { return crystalControl.ZoomFactor; }
      set { crystalControl.ZoomFactor = value; }
    }

    public bool? MatchCase {
      get { return crystalControl.MatchCase; }
      set { crystalControl.MatchCase = value; }
    }

    public bool? MatchWholeWord {
      get { return crystalControl.MatchWholeWord; }
      set { crystalControl.MatchWholeWord = value; }
    }
    public string FileName {
      get { return crystalControl.FileName; }
      set { crystalControl.FileName = value; }
    }

    /// <summary>
    /// The crystalControl element is created by InitializeComponent, so no property may be used
    /// before the constructor finishes.
    /// </summary>
    public CrystalWindow() {
      InitializeComponent();
    }
    public void ExportReport() {
      crystalControl.ExportReport();
    }

    public bool ShowReport() {
      return crystalControl.ShowReport();
    }

    public bool ValidateReport() {
      return crystalControl.ValidateReport();
    }

    /// <summary>
    /// The close event supplies only EventArgs, so a new RoutedEventArgs is built for ShutDown,
    /// with the window as sender.
    /// </summary>
    private void CrystalWindow_Closed(object sender, EventArgs e) {
      crystalControl.ShutDown(sender, new RoutedEventArgs());
    }    
  }
}
