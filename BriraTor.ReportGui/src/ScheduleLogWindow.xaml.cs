/*
 * Shows the scheduled-report job log in a grid, filtered by job and by optional from and to dates.
 * The job list comes from the cached jobs, with a bracketed all-jobs entry built from
 * ReportLanguage.ALL_TEXT at the front. Fetching reads the job and dates, queries
 * DbPort.ReportJobLogGet, maps each row's event text to readable text and binds the result; when
 * the window is opened with a job, that job's log is fetched at once. Calendar buttons set the
 * date labels and keep From not after To, and the owning window is dimmed from load until closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BriraTor.CGCommon;
using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui
{
  /// <summary>
  /// Interaction logic for ScheduleLogWindow.xaml
  /// </summary>
  public partial class ScheduleLogWindow : Window
  {
    private Window parent;
    /// <summary>
    /// Text of the all-jobs entry, kept so btFetch_Click can recognise it and send an empty job
    /// name instead.
    /// </summary>
    private string allText;

    public ScheduleLogWindow(Window w, ReportJob currentJob)
    {
      InitializeComponent();
      cbFrom.Content = ReportLanguage.FROM_TEXT;
      cbTo.Content = ReportLanguage.TO_TEXT;
      parent = w;

      List<string> list;
      list = (from j in DbPort.DbCache.AllJobs select j.GuiName).ToList();
      allText = "[" + ReportLanguage.ALL_TEXT + "]";
      list.Insert(0, allText);

      cbJob.ItemsSource = list;

      // Both date labels start at today's date in the short GUI format, which btFetch_Click and
      // the calendar handlers parse back with GuiShortDateToDateTime.
      lbFrom.Content = CGDateTime.DateTimeToGuiShortDate(DateTime.Now);
      lbTo.Content = CGDateTime.DateTimeToGuiShortDate(DateTime.Now);

      // With a job given, its GuiName is selected and the log is fetched right away; the handler
      // ignores its arguments, so nulls are passed.
      if (currentJob != null)
      {
        cbJob.SelectedItem = currentJob.GuiName;
        btFetch_Click(null, null);
      }
      else
        cbJob.SelectedItem = allText;
    }

 
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      parent.Opacity = GuiTools.WindowOpacityOff;
    }
    /// <summary>
    /// The parent is restored on Closing, which undoes the dimming done in Window_Loaded.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      parent.Opacity = GuiTools.WindowOpacityOn;
    }

    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    private void btFetch_Click(object sender, RoutedEventArgs e)
    {
      string jobName = "";
      DateTime? fromT = null;
      DateTime? toT = null;
      // A null selection also leaves the job name empty.
      if (cbJob.SelectedItem != null)
      {
        jobName = cbJob.SelectedItem.ToString();
        if (jobName == allText)
          jobName = "";
      }
      // A date bound is sent only when its checkbox is checked and its label is not empty;
      // otherwise it stays null.
      if ((string)lbFrom.Content != "")
      {
        if (cbFrom.IsChecked == true) fromT = CGDateTime.GuiShortDateToDateTime((string)lbFrom.Content);
      }
      if ((string)lbTo.Content != "")
      {
        if (cbTo.IsChecked == true) toT = CGDateTime.GuiShortDateToDateTime((string)lbTo.Content);
      }

      try
      {
        List<ReportJobLogItem> rows = DbPort.ReportJobLogGet(jobName, fromT, toT);
        // Each log field is kept except EventText, which is replaced by the text from
        // mapEventToText.
        var tableRows = (from l in rows select new
        {
          EventType = l.EventType,
          EventTime = l.EventTime,
          LastRunOk = l.LastRunOk,
          EventText = mapEventToText(l.EventType, l.EventText),
          JobGuiDesc = l.JobGuiDesc,
          CreatorAgentName = l.CreatorAgentName
        }
                                    ).ToList();
        dgLog.ItemsSource = tableRows;

        // More than 500 rows shows the max-rows message in red; 500 or fewer clear it.
        if (tableRows.Count() > 500)
        {
          lbMaxRowsExceeded.Content = ReportLanguage.SP_jobLogMaxRows_TEXT;
          lbMaxRowsExceeded.Foreground = Brushes.Red;
        }
        else
          lbMaxRowsExceeded.Content = "";
      }
      catch (StoredProcedureException sex)
      {
        // A StoredProcedureException from the query leaves the grid unchanged and shows the mapped
        // error text in a message box owned by this window.
        MessageBoxImage imageIcon = MessageBoxImage.Error;
        string msg = String.Format(ReportLanguage.ERROR_FETCHING_SCHEDULED_REPORT_LOG_FMT, StoredProcedureReturnStatusText.MapToText(sex));
        MessageBox.Show(this, msg, "", MessageBoxButton.OK, imageIcon);
      }
    }

    /// <summary>
    /// Turns a log entry into display text. Service start and stop get fixed English sentences,
    /// jobStop entries have their text parsed as an integer JobResult code and mapped to a
    /// localized message, and every other event type returns the text unchanged.
    /// </summary>
    private string mapEventToText(JobLogEventType eventType, string eventText)
    {
      if (eventType == JobLogEventType.serviceStart)
        return "BriraTor Report Server was started";
      if (eventType == JobLogEventType.serviceStop)
        return "BriraTor Report Server was stopped";
      if(eventType == JobLogEventType.jobStop)
      {
        string s;
        try
        {
          // If eventText is null or not an integer, Parse throws and the catch returns the raw
          // text, so "abc" comes back as "abc".
          int code = Int32.Parse(eventText);
          switch (code)
          {
            // Undefined maps to an empty string rather than a message.
            case (int)JobResult.Undefined:
              s = "";
              break;
            case (int)JobResult.ReportServerBusy:
              s = CGException.Format(ReportLanguage.LOGIN_CONNECTIONPOINTSBUSY_TEXT, code);
              break;
            case (int)JobResult.ReportServerReportApplicationNotFound:
              // This message is formatted with the ReportEngineReturnStatus value, not with the
              // logged code.
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_ReportServerReportApplicationNotFound_TEXT, (int)ReportEngineReturnStatus.ReportServerReportApplicationNotFound);
              break;
            case (int)JobResult.LicenseError:
              s = CGException.Format(ReportLanguage.LOGIN_LICENSESEXCEEDEDDENIED_TEXT, code);
              break;
            case (int)JobResult.DatabaseUnavailable:
              // Four localized lines are joined with newlines, and the code is appended in square
              // brackets on a final line.
              s = ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_1 + Environment.NewLine + ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_2 + Environment.NewLine + ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_3 + Environment.NewLine + ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_4 + Environment.NewLine + String.Format("[{0}]", code);
              break;
            case (int)JobResult.InvalidCredentials:
              s = CGException.Format(ReportLanguage.LOGIN_INVALID_CREDENTIALS_TEXT, code);
              break;
            case (int)JobResult.AccountLocked:
              s = CGException.Format(ReportLanguage.LOGIN_ACCOUNTLOCKED_TEXT, code);
              break;
            case (int)JobResult.ServiceModeActive:  // StatDb
              s = CGException.Format(ReportLanguage.LOGIN_STATDBSERVICEMODE_TEXT, code);
              break;
            case (int)JobResult.UserNotFound:   // StatDb
              s = CGException.Format(ReportLanguage.LOGIN_STATDBUSERNOTFOUND_TEXT, code);
              break;
            case (int)JobResult.StatDbTooOld:   // StatDb
              s = CGException.Format(ReportLanguage.LOGIN_STATDBTOOOLD, code);
              break;
            case (int)JobResult.SendMailFailed:
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_SendMailFailed_TEXT, code);
              break;
            case (int)JobResult.SendMailSysParamsUndefined:
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_SendMailSysParamsUndefined_TEXT, code);
              break;
            case (int)JobResult.SendMailIncorrectRecipients:
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_SendMailIncorrectRecipients_TEXT, code);
              break;
            case (int)JobResult.SendMailToAllFailed:
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_SendMailToAllFailed_TEXT, code);
              break;
            case (int)JobResult.SendMailOtherError:
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_SendMailOtherError_TEXT, code);
              break;
            case (int)JobResult.ExceedsMaxDaysAllowed:
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_ExceedsMaxDaysAllowed_TEXT, code);
              break;
            case (int)JobResult.SendMailFileToLarge:
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_SendMailFileToLarge_TEXT, code);
              break;
            case (int)JobResult.ReportServerJobPrematureEnd:
              s = CGException.Format(ReportLanguage.REPORT_ENGINE_ReportServerJobPrematureEnd_TEXT, code);
              break;
            case (int)JobResult.NoConnectionEndpoints:
              s = CGException.Format(ReportLanguage.LOGIN_NOCONNECTIONENDPOINTS_TEXT, code);
              break;
            case (int)JobResult.TooManyClients:
              s = CGException.Format(ReportLanguage.LOGIN_TOOMANYCLIENTS_TEXT, code);
              break;
            case (int)JobResult.UnknownClientType:
              s = CGException.Format(ReportLanguage.LOGIN_UNKNOWNCLIENTTYPE_TEXT, code);
              break;
            case (int)JobResult.ProtocolVersionNotSupported:
              s = CGException.Format(ReportLanguage.LOGIN_PROTOCOLVERSIONNOTSUPPORTED_TEXT, code);
              break;
            case (int)JobResult.AccessAreasMissing:
              s = CGException.Format(ReportLanguage.LOGIN_ACCESSAREASMISSING_TEXT, code);
              break;
            case (int)JobResult.AccessFunctionsMissing:
              s = CGException.Format(ReportLanguage.LOGIN_ACCESSFUNCTIONSMISSING_TEXT, code);
              break;
            case (int)JobResult.StatDbOtherError:   // StatDb
              s = CGException.Format(ReportLanguage.LOGIN_STATDBOTHERERROR, code);
              break;
            case (int)JobResult.NoDefaultConnection:
              s = CGException.Format(ReportLanguage.LOGIN_NO_DEFAULT_CONN_TEXT, code);
              break;
            case (int)JobResult.ExcelCreateOnDiskError:
              s = CGException.Format(ReportLanguage.WSFILTER_EXCEL_CREATE_ON_DISK_ERROR, code);
              break;
            case (int)JobResult.ReportHasNoRecords:
              s = CGException.Format(ReportLanguage.OPEN_REPORT_ReportHasNoRecords_TEXT, code);
              break;
            // Any code not listed, including ones outside JobResult, gets the generic
            // undefined-result message with the number.
            default:
              s = CGException.Format(ReportLanguage.JOB_UNDEFINED_RESULT_TEXT, code);
              break;
          }
        }
        catch { s = eventText;}

        return s;
      }
      return eventText;
    }
  
    private void btnFrom_Click(object sender, RoutedEventArgs e)
    {
      // The calendar opens on the current From date; an empty TimePeriod means nothing was chosen,
      // and the label is left alone.
      GuiControls.ReportCalendar rc = new GuiControls.ReportCalendar(CGDateTime.GuiShortDateToDateTime(lbFrom.Content.ToString()), this);
      rc.ShowDialog();
      if (rc.TimePeriod != "")
      {
        // The calendar returns a database short date, which is converted here to the GUI format
        // the labels use.
        lbFrom.Content = CGDateTime.DbShortDateToGuiShortDate(rc.TimePeriod);
        cbFrom.IsChecked = true;
        // Picking a From later than To moves To to the same day, so the two labels keep From not
        // after To.
        if (CGDateTime.GuiShortDateToDateTime((string)lbFrom.Content) > CGDateTime.GuiShortDateToDateTime((string)lbTo.Content))
          lbTo.Content = lbFrom.Content;
      }
    }

    private void btnTo_Click(object sender, RoutedEventArgs e)
    {
      GuiControls.ReportCalendar rc = new GuiControls.ReportCalendar(CGDateTime.GuiShortDateToDateTime(lbTo.Content.ToString()), this);
      rc.ShowDialog();
      if (rc.TimePeriod != "")
      {
        lbTo.Content = CGDateTime.DbShortDateToGuiShortDate(rc.TimePeriod);
        cbTo.IsChecked = true;
        // The mirror rule: a To earlier than From pulls From back to the same day.
        if (CGDateTime.GuiShortDateToDateTime((string)lbFrom.Content) > CGDateTime.GuiShortDateToDateTime((string)lbTo.Content))
          lbFrom.Content = lbTo.Content;
      }
    }

    private void cbFrom_Checked(object sender, RoutedEventArgs e)
    {
      // If Checked fires before the lbFrom field is assigned, as can happen while
      // InitializeComponent is still running, there is nothing to enable yet.
      if (lbFrom == null)
        return;

      lbFrom.IsEnabled = true;
    }

    private void cbFrom_Unchecked(object sender, RoutedEventArgs e)
    {
      // Unchecking greys the label, and btFetch_Click then drops that bound because it reads the
      // checkbox.
      lbFrom.IsEnabled = false;
    }
    private void cbTo_Checked(object sender, RoutedEventArgs e)
    {
      // Same guard as cbFrom_Checked, for the To label.
      if (lbTo == null)
        return;
      lbTo.IsEnabled = true;
    }

    private void cbTo_Unchecked(object sender, RoutedEventArgs e)
    {
      lbTo.IsEnabled = false;
    }

  }
}
