/*
 * Lets the user name a new scheduled job for a report and saves it to the database. The
 * one-argument constructor offers every standard report plus the tailored reports marked Complete,
 * sorted by display name. The two-argument constructor locks the list to one given report and
 * takes the time unit, period, comment and filter from the main window's custom filter. OK builds
 * the public ReportJob, saves it and sets DialogResult true only when the save succeeds; a
 * stored-procedure error is shown in the status line and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BriraTor.CGCommon;
using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
  public partial class DialogCreateSchedule : Window
  {
    public ReportJob ReportJob;
    private Window parent;
    private bool useFilterSettings = false;
    /// <summary>
    /// Read from the application's main window when the dialog object is created, and used only
    /// when useFilterSettings is true.
    /// </summary>
    MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
    
    public DialogCreateSchedule(Window w)
    {
      InitializeComponent();
      parent = w;
      ReportJob = null;

      List<ReportItem> reportItems = new List<ReportItem>();
      foreach(StandardReport sr in DbPort.DbCache.AllStdReports)
        reportItems.Add(new ReportItem(sr));

      IEnumerable<TailoredReport> setUpTailoredReports;
      // Tailored reports whose Complete flag is false are left out of the choices.
      setUpTailoredReports = from tr in DbPort.DbCache.AllTailoredReports where tr.Complete select tr;
      foreach (TailoredReport tr in setUpTailoredReports)
        reportItems.Add(new ReportItem(tr));

      // Standard and tailored items are mixed into one list ordered by GuiName, so index 0 selects
      // the first name in that order.
      reportItems.Sort(delegate(ReportItem t1, ReportItem t2)
      { return t1.GuiName.CompareTo(t2.GuiName); });

      cbReport.ItemsSource = reportItems;
      cbReport.SelectedIndex = 0;

      this.Title = ReportLanguage.WSSCHEDULE_DIALOG_CREATE_TITLE_TEXT;
      Init(true);
    }

    public DialogCreateSchedule(Window w, Report report)
    {
      InitializeComponent();
      parent = w;
      ReportJob = null;
      useFilterSettings = true;

      List<ReportItem> reportItems = new List<ReportItem>();
      reportItems.Add(new ReportItem(report));

      cbReport.ItemsSource = reportItems;
      cbReport.SelectedIndex = 0;
      cbReport.IsEnabled = false;

      this.Title = ReportLanguage.WSSCHEDULE_DIALOG_CREATE_TITLE_TEXT;
      Init(true);
    }


    private void Init(bool global)
    {
    }

    void DoOkButton()
    {
      Report report;

      string jobName = tbJobName.Text.Trim();
      ReportItem reportItem = cbReport.SelectedItem as ReportItem;
      report = reportItem.GetReport();

      ReportJob = new ReportJob();
      ReportJob.Report = report;
      // The report's default time unit, replaced below by the main window's selection when filter
      // settings are used.
      ReportJob.TimeUnit = report.DefaultTimeUnit;
      ReportJob.GuiName = jobName;

      if (useFilterSettings)
      {
        ReportJob.TimeUnit = (TimeUnit)mainWindow.myCustomFilter.cbTimeUnit.SelectedItem;
        ReportJob.TimePeriod = mainWindow.myCustomFilter.currentTimePeriod.MakeTimePeriod(ReportJob.TimeUnit);
        ReportJob.Comment = mainWindow.myCustomFilter.tbComment.Text;

        NamedFilter namedFilter = mainWindow.myCustomFilter.GetActiveFilter();
        // An active named filter is used as is. Otherwise a ScheduledFilter is built from the
        // enabled parameters that have a value: three parameters with one enabled and filled give
        // one term, and none give a null Filter.
        if (namedFilter == null)
        {
          ScheduledFilter sf = new ScheduledFilter();
          FilterTerm ft;
          foreach (FilterParam fp in mainWindow.myCustomFilter.currentAllFilterParams)
          {
            if (fp.IsEnabled && fp.HasValue)
            {
              ft = fp.MakeFilterTerm();
              sf.FilterTerms.Add(ft);
            }
          }
          if (sf.FilterTerms.Count() > 0)
            ReportJob.Filter = sf;
          else
            ReportJob.Filter = null;
        }
        else
          ReportJob.Filter = namedFilter;
      }

      try
      {
        // ReportJob stays assigned even if the save throws, so DialogResult is the only sign of
        // success.
        ReportJob.SaveToDb(null);
        this.DialogResult = true;
      }
      catch (StoredProcedureException sex)
      {
        SetStatus(StoredProcedureReturnStatusText.MapToText(sex));
      }
    }

    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      DoOkButton();
    }

    private void tbJobName_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Whitespace-only names keep OK disabled; DoOkButton trims the name before storing it.
      if (!String.IsNullOrWhiteSpace(tbJobName.Text))
      {
        ResetStatus();
        btnOk.IsEnabled = true;
      }
      else
      {
        btnOk.IsEnabled = false;
      }
    }

    private void SetStatus(string str)
    {
      tbStatus.Text = str;
      tbStatus.Visibility = Visibility.Visible;
    }

    private void ResetStatus()
    {
      tbStatus.Text = "";
      tbStatus.Visibility = Visibility.Hidden;
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOff;
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.DialogOpacityOn;
    }

  }
}
