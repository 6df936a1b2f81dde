/*
 * Lets the user browse, run, enable, add, delete and edit scheduled report jobs in a grid, with a
 * detail panel for name, language, owner, export target and timing. Selecting a row loads that job
 * into the detail controls through SetFields. Modify clones the job; from then on the detail
 * controls' change handlers call EvaluateSave, which rebuilds the clone from the controls, checks
 * the mandatory fields and turns the Save button on or off. Save writes the clone to the database
 * and Cancel drops it, and both put the panel back into read-only browsing. The editInProgress and
 * saveInProgress flags gate this whole cycle, and the main window's report selector and filter
 * panel are enabled, disabled and read as part of the same edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using System.IO;

using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
    public partial class WorkspaceSchedule : UserControl
    {

        //-----------------------------------------------------------------
        #region Properties

        private ReportJob currentJob;
        /// <summary>
        /// currentJob is the job selected in the grid and the one the panel shows outside editing.
        /// clonedJob is the result of currentJob.Clone() taken by btModify_Click; EvaluateSave
        /// rewrites it from the controls and btSaveDetails_Click saves it, so Cancel can discard an
        /// edit by clearing it and leaving currentJob as it was.
        /// </summary>
        private ReportJob clonedJob;

        /// <summary>
        /// editInProgress is true from Modify until Save or Cancel, and every change handler tests
        /// it before calling EvaluateSave. Code that fills the controls must therefore run while it
        /// is false, or each assignment would rebuild the clone from half-filled fields.
        /// </summary>
        private bool editInProgress      = false;
        /// <summary>
        /// Set around database saves so that selection events raised by the grid's
        /// remove-and-reinsert return at once instead of prompting to save again.
        /// </summary>
        private bool saveInProgress      = false;
        /// <summary>
        /// Requests recorded before the control is shown and consumed once by UserControl_Loaded;
        /// editPending is acted on only when selectWorkSpacePending is also set.
        /// </summary>
        private bool selectWorkSpacePending = false;
        private bool editPending         = false;

        /// <summary>
        /// Each entry pairs the key compared with a job's or user's LangName with the text shown in
        /// the language combo box.
        /// </summary>
        List<ScheduledLanguage> languageList = new List<ScheduledLanguage>();

        /// <summary>
        /// Filled once in the constructor: file export on column layouts uses allExportFormats,
        /// email export uses emailExportFormats, and any other layout uses graphicExportFormats
        /// whatever the target.
        /// </summary>
        private List<ReportExportFormatTextMapping> allExportFormats;
        private List<ReportExportFormatTextMapping> emailExportFormats;
        private List<ReportExportFormatTextMapping> graphicExportFormats;

        /// <summary>
        /// The cast runs when the control is constructed, so the application's main window must
        /// already be a MainWindow by then or construction throws InvalidCastException.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        private char[] invalidFileChars = System.IO.Path.GetInvalidFileNameChars();

        #endregion
        //-----------------------------------------------------------------
        #region Lifecycle


        /// <summary>
        /// Constructor.
        /// </summary>
        public WorkspaceSchedule()
        {
            // The named controls used below stay null until InitializeComponent has run, so it
            // must come first.
            InitializeComponent();

            // The order of these entries is the order the combo box lists them in.
            languageList.Add(new ScheduledLanguage() { Language = "swedish", LanguageGuiDesc = ReportLanguage.LANGNAME_SWEDISH });
            languageList.Add(new ScheduledLanguage() { Language = "english", LanguageGuiDesc = ReportLanguage.LANGNAME_ENGLISH });
            languageList.Add(new ScheduledLanguage() { Language = "finnish", LanguageGuiDesc = ReportLanguage.LANGNAME_FINNISH });
            cbLanguage.ItemsSource = languageList;
            
            // Report and filter changes announced by CustomSelect and CustomFilter reach this
            // control only through these two handlers, which re-run EvaluateSave while editing and
            // re-evaluate the Show button.
            CustomSelect.CustomSelectChanged += new EventHandler<EventArgs>(HandleReportChangeEvent);
            CustomFilter.CustomFilterChanged += new EventHandler<EventArgs>(HandleFilterChangeEvent);

            // Replaces the grid's built-in sorting with ScheduledJobsComparer; see dgJobs_Sorting.
            dgJobs.Sorting += new DataGridSortingEventHandler(dgJobs_Sorting);

            // File formats are all formats except xlsm; email formats also drop rpt; graphic
            // formats hold xlsm alone. If a format is absent, Find returns null and
            // List.Remove(null) just returns false, so the list stays as it was.
            allExportFormats = ReportExportFormatText.AllFormats.ToList();
            allExportFormats.Remove(allExportFormats.Find(f => f.ReportFmt == ReportExportFormat.xlsm));
            emailExportFormats = ReportExportFormatText.AllFormats.ToList();
            emailExportFormats.Remove(emailExportFormats.Find(f => f.ReportFmt == ReportExportFormat.rpt));
            emailExportFormats.Remove(emailExportFormats.Find(f => f.ReportFmt == ReportExportFormat.xlsm));
            
            graphicExportFormats = new List<ReportExportFormatTextMapping>();
            graphicExportFormats.Add(ReportExportFormatText.AllFormats.ToList().Find(f => f.ReportFmt == ReportExportFormat.xlsm));

            // File export can be chosen only by users holding the execute right on "reportToFile";
            // otherwise the radio button keeps the state set in the markup.
            if (DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.execute, "reportToFile"))
                rbFile.IsEnabled = true;

       }

        /// <summary>
        /// Check for unsaved changes.
        /// </summary>
        /// <returns>True for unsaved changes.</returns>
        public bool HasWorkspaceChanged()
        {
            // Outside edit mode this always answers false. While editing, an enabled Save button
            // or a failing mandatory check both count as unsaved, so a new job whose fields are
            // still incomplete also asks for confirmation. EvaluateMandatoryFields recolours the
            // fields as a side effect.
            if (editInProgress)
            {
                if (btSaveDetails.IsEnabled || !EvaluateMandatoryFields())
                {
                    // Unsaved changes
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prepare to be selected.
        /// </summary>
        /// 
        public void PrepareToBeSelected()
        {
            // Only records the request; UserControl_Loaded does the refresh when the control next
            // appears.
            selectWorkSpacePending = true;
        }


        /// <summary>
        /// Select work space and edit schedule directly.
        /// </summary>
        /// <param name="reportJob"></param>
        public void PrepareSelectAndModifyJob(ReportJob reportJob)
        {
            // The stored job is later matched by Id against the freshly loaded list in
            // btRefresh_Click. Editing starts only if PrepareToBeSelected was also called before
            // the control loads, because UserControl_Loaded tests editPending only inside its
            // selectWorkSpacePending branch.
            currentJob = reportJob;
            editPending = true;
        }
        #endregion

        //-----------------------------------------------------------------
        #region GUI Events

        /// <summary>
        /// DataGrid Sorting event. 
        /// </summary>
        private void dgJobs_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Setting e.Handled stops the grid from running its own sort after this one. The
            // direction alternates: a column with no direction or Descending becomes Ascending,
            // and an Ascending one becomes Descending, so clicks go Ascending, Descending,
            // Ascending.
            DataGridColumn clickedColumn = e.Column;
            System.Collections.IComparer comparer = null;

            // Declare that we are handling sorting from now.
            e.Handled = true;

            // Execute the sorting for the column that the user clicked on.
            //
            ListSortDirection sortDir = (clickedColumn.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
            clickedColumn.SortDirection = sortDir;
            ListCollectionView listView = (ListCollectionView)CollectionViewSource.GetDefaultView(dgJobs.ItemsSource);
            // The grid's columns (Name, Active, Next start, Owner) map to their comparer columns.
            ScheduledJobsComparer.JobColumn[] shownColumns = { ScheduledJobsComparer.JobColumn.JobName, ScheduledJobsComparer.JobColumn.Active, ScheduledJobsComparer.JobColumn.NextRun, ScheduledJobsComparer.JobColumn.Owner };
            // The clicked column's index in dgJobs.Columns picks the comparer column, so
            // shownColumns needs one entry per grid column in that same order; clicking the third
            // column, for example, sorts by NextRun.
            comparer = new ScheduledJobsComparer(sortDir, shownColumns[dgJobs.Columns.IndexOf(e.Column)]);
            // The comparer sits on the default view of the collection currently bound;
            // btRefresh_Click binds a new collection, whose own default view starts without it.
            listView.CustomSort = comparer;
        }


        /// <summary>
        /// Event when user control is displayed on main GUI.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Previous selection of this work space ?
            if (selectWorkSpacePending == true)
            {
                // Loaded can fire each time the control becomes visible, so clearing the flag
                // makes the refresh and optional edit run once per request. While the workspace is
                // shown, the main window's report selector, filter panel and create-report buttons
                // are switched off until Close, or Modify for the job's owner, turns them back on.
                selectWorkSpacePending = false;
                mainWindow.myCustomSelect.IsEnabled = false;
                mainWindow.myCustomFilter.IsEnabled = false;

                mainWindow.myCustomSelect.gridButtonsCreateReport.IsEnabled = false;
                   
                // The click handlers are called here as plain methods with null arguments; neither
                // of them reads the arguments except btModify_Click's sender test.
                btRefresh_Click(null, null);

                if (editPending)
                {
                    editPending = false;
                    // btModify_Click sets the disabled row style only when it has a sender, so a
                    // programmatic caller sets it itself.
                    dgJobs.RowStyle = (Style)this.FindResource("DisabledStyle");
                    btModify_Click(null, null);
                }
            }
        }

        /// <summary>
        ///  Event when user clicks "Close".The chosen workspace (report job/schedule) is selected. 
        ///  If there are unsaved changes, a confirm dialog is presented. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Answering No to the confirmation keeps the workspace open with the edit untouched.
            if (HasWorkspaceChanged())
            {
                if (!GuiTools.ShowYesNoDialog(ReportLanguage.CONFIRM_SKIP_CHANGED_SCHEDULE_DIALOG_TEXT))
                    return;

            }

            // Cancelling restores currentJob's values and leaves edit mode before control is
            // handed back to the default workspace.
            if (editInProgress)
            {
                btCancelDetails_Click(null, null);
            }

            // Hands the main window back to its default workspace and re-enables the selector and
            // filter panel that UserControl_Loaded switched off.
            mainWindow.SelectDefaultWorkspace();
            mainWindow.myCustomSelect.IsEnabled = true;
            mainWindow.myCustomFilter.IsEnabled = true;

            // Refresh ReportSelector on mainWindow, as reports might be added/deleted
            mainWindow.myCustomSelect.gridButtonsCreateReport.IsEnabled = true;
            // The schedule button simply follows whatever state the Show button currently has.
            mainWindow.myCustomFilter.btnScheduleReport.IsEnabled = mainWindow.myCustomFilter.btnShowReport.IsEnabled;
            mainWindow.myCustomSelect.lvReports.SelectedItem = null;
            mainWindow.myCustomSelect.DeselectReport();
            mainWindow.myCustomSelect.EvaluateContent();

        }


        /// <summary>
        /// Click event for user to enter an edit a report job. 
        /// </summary>
        private void btModify_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected there is no job to clone, so Modify does nothing.
            if (dgJobs.SelectedItem == null)
                return;

            // Grid actions are locked for the whole edit; only Cancel, and Save once EvaluateSave
            // enables it, stay available until the edit ends.
            btModify.IsEnabled = false;
            btAdd.IsEnabled = false;
            btRemove.IsEnabled = false;
            btRun.IsEnabled = false;
            
            btRefresh.IsEnabled   = false;
            btCancelDetails.IsEnabled = true;

            // Edits go to the clone only, so currentJob keeps its saved values until Save succeeds
            // and Cancel can simply drop the clone.
            clonedJob = currentJob.Clone();
            // Must be true before any later control event, or the edits would never reach
            // EvaluateSave.
            editInProgress = true;

            EnableDetailFields();

            if (sender != null)
            {
                dgJobs.RowStyle = (Style)this.FindResource("DisabledStyle");
            }

            // User who don't own schedule are not allowed to change report, filter or timeperiod.
            // When changing report and/or its filter and timeperiod, old marked reports and new marked reports
            // should be treated equal.
            
            if (clonedJob.CreatorAgentName == ReportUser.CurrentUser.UserName)
            {
                // The owner test compares the clone's creator with the logged-in user's name;
                // everyone else edits only the schedule panel's own fields.
                mainWindow.myCustomSelect.IsEnabled = true;
                mainWindow.myCustomFilter.IsEnabled = true;
            }
            else
            {
                mainWindow.myCustomSelect.IsEnabled = false;
                mainWindow.myCustomFilter.IsEnabled = false;
            }
            
            // Scheduling a new job from the filter panel is blocked while an existing one is being
            // edited.
            mainWindow.myCustomFilter.btnScheduleReport.IsEnabled = false;
            mainWindow.myCustomSelect.EvaluateContent();
        }
        
    
        /// <summary>
        /// Click event for user to add a report job. 
        /// </summary>
        private void btAdd_Click(object sender, RoutedEventArgs e)
        {

            // The dialog owns the creation of the job; a cancelled dialog leaves the grid and
            // currentJob unchanged.
            DialogCreateSchedule dlg = new DialogCreateSchedule(mainWindow);
            dlg.Owner = mainWindow;

            // Dispay Create Schedule Dialog
            if (dlg.ShowDialog() == true)
            {
                // The new job becomes current, is appended to the grid and goes straight into edit
                // mode. Selecting it in InsertJobInGrid runs dgJobs_SelectionChanged, which loads
                // its fields while editInProgress is still false, before btModify_Click clones it.
                currentJob = dlg.ReportJob;
                dgJobs.RowStyle = (Style)this.FindResource("DisabledStyle");
                this.InsertJobInGrid();
                btModify_Click(null, null);
            }

        }

        
        /// <summary>
        /// Delete current schedule.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btRemove_Click(object sender, RoutedEventArgs e)
        {
            // Confirmation

            if (!GuiTools.ShowYesNoDialog(string.Format(ReportLanguage.WSSCHEDULE_CONFIRM_DELETE_SCHEDULE_DIALOG_FMT, currentJob.GuiName)))
                return;

            // Delete job
            try
            {
                // The database delete comes first, so a failure raised as StoredProcedureException
                // leaves the row in the grid.
                currentJob.DeleteAndSave();
                this.DeleteJobInGrid();
            }
            catch (StoredProcedureException exc)
            {
                // MapToText turns the stored procedure's return status into the readable reason
                // shown in the error box.
                string msg = string.Format(ReportLanguage.ERROR_DELETING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(exc));
                MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Handler for the "Run" event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btRun_Click(object sender, RoutedEventArgs e)
        {
            // An incomplete job is refused before anything is sent to the server.
            if (!currentJob.Complete)
            {
                MessageBox.Show(ReportLanguage.WSSCHEDULE_JOB_NOT_COMPLETE_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // Send manual start to server
                DbPort.RptSrvJobStartManual(currentJob.Id);
                // The flag is set only after the server call returns without an exception, so a
                // failed request leaves the local job unchanged. While ManualStartPending is true,
                // dgJobs_SelectionChanged keeps Modify, Run and Remove disabled whenever this job
                // is selected.
                btRun.IsEnabled = false;
                btModify.IsEnabled = false;

                // Update frontend
                currentJob.Schedule.ManualStartPending = true;
                this.RefreshJobInGrid();
            }
            catch (StoredProcedureException exc)
            {
                string msg = string.Format(ReportLanguage.ERROR_RUNNING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(exc));
                MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Handler for the "Log" event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btLog_Click(object sender, RoutedEventArgs e)
        {
            // Shows the run log of the selected job in a modal window.
            ScheduleLogWindow dlg = new ScheduleLogWindow(mainWindow, currentJob);
            dlg.ShowDialog();
            
        }


        /// <summary>
        /// Refresh grid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Read all report jobs for current user
            DbPort.DbCache.GetReportJobs();
            
            // Fill grid, binding to ObservableCollection
            ObservableCollection<ReportJob> reportJobs = new ObservableCollection<ReportJob>(DbPort.DbCache.AllJobs);
            // A new collection is bound on every refresh. The previous selection is found again by
            // Id rather than by reference, so the reloaded list need not hold the same objects; if
            // the job is gone, currentJob becomes null and nothing is selected.
            dgJobs.ItemsSource = reportJobs;
            
            ReportJob tempJob = null;
            if (currentJob != null)
            {
                foreach (ReportJob job in reportJobs)
                {
                   if (job.Id == currentJob.Id)
                    {
                        tempJob = job;
                        break;
                    }
                }
            }

            currentJob = tempJob;

            if (currentJob != null)
            {
                // Reselecting the job runs dgJobs_SelectionChanged, which reloads the detail panel
                // from it.
                dgJobs.SelectedItem = currentJob;
                dgJobs.ScrollIntoView(currentJob);
            }
        }

        /// <summary>
        /// Event callback "Enabled".
        /// </summary>
        private void cbEnabled_Click(object sender, RoutedEventArgs e)
        {

            // ScheduleEnabled still holds the value from before the click here, so only switching
            // an incomplete job on is refused. Redrawing the row makes it show the stored value
            // again instead of the clicked one.
            if (!currentJob.Schedule.ScheduleEnabled && !currentJob.Complete)
            {
                MessageBox.Show(ReportLanguage.WSSCHEDULE_JOB_NOT_COMPLETE_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Information);
                this.RefreshJobInGrid();
                return;
            }


            try
            {

                // The flag is toggled before the database call, and the next start time is
                // computed only when the job is being switched on; switching off sends null.
                DateTime? nxt_start_time = null;

                currentJob.Schedule.ScheduleEnabled = !currentJob.Schedule.ScheduleEnabled;

                if (currentJob.Schedule.ScheduleEnabled)
                {
                    nxt_start_time = currentJob.Schedule.GetNextScheduledTime(DateTime.Now);
                }


                // The local NextStartTime is updated only when enabling; a disabled job keeps the
                // time it had before.
                DbPort.RptSrvJobEnableSchedule(currentJob.Id, currentJob.Schedule.ScheduleEnabled, nxt_start_time);

                // Workaround - gives incorrect  results since another timezone ?  DBs dont' seem to support TimeSpans
                if (currentJob.Schedule.ScheduleEnabled)
                    currentJob.Schedule.NextStartTime = nxt_start_time;

                this.RefreshJobInGrid();
            }
            catch (StoredProcedureException exc)
            {
                string msg = string.Format(ReportLanguage.ERROR_SAVING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(exc));
                MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Error);
                // Because the toggle happened before the call, a failure has to invert it again to
                // match the database.
                currentJob.Schedule.ScheduleEnabled = !currentJob.Schedule.ScheduleEnabled;
                this.RefreshJobInGrid();
            }
        }


        /// <summary>
        /// Click event for user to save schedule.
        /// </summary>
        private void btSaveDetails_Click(object sender, RoutedEventArgs e)
        {
            #region Check if someone else changes owner

            // When the owner was changed, the server's list of valid owners is fetched for this
            // job and the filter's organisation-area value string, an empty string when the job
            // has no filter. Save aborts if the chosen owner is not in that list.
            if (clonedJob.CreatorAgentName != currentJob.CreatorAgentName)
            {
                try
                {
                    string val;
                    if (clonedJob.Filter != null)
                        val = clonedJob.Filter.ToValueStringOrgArea();
                    else
                        val = "";

                    List<ReportJobValidOwner> agents = DbPort.ReportJobGetValidOwners(clonedJob.Id, val);
                            
                    // Owners are compared by user name.
                    if (agents.Find(v => v.UserName == clonedJob.CreatorAgentName) == null)
                    {
                        MessageBox.Show(mainWindow, ReportLanguage.ERROR_SAVING_SCHEDULE_OWNER_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                catch (StoredProcedureException exc)
                {
                    MessageBoxImage messageIcon = MessageBoxImage.Error;
                    string msg = string.Format(ReportLanguage.ERROR_SAVING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(exc));
                    MessageBox.Show(mainWindow, msg, "", MessageBoxButton.OK, messageIcon);
                    return;
                }
            }
            #endregion

            try
            {
                // Set before the save so that the remove-and-reinsert in RefreshJobInGrid, which
                // changes the grid selection, makes dgJobs_SelectionChanged return at once.
                saveInProgress = true;
                clonedJob.SaveToDb();

                // Refresh
                this.RefreshJobInGrid();

                // The remaining steps mirror btCancelDetails_Click: unlock the grid actions, set
                // Run from the job's run state, and make the panel read-only again.
                saveInProgress = false;
                editInProgress = false;

                btModify.IsEnabled = true;
                btAdd.IsEnabled = true;
                btRemove.IsEnabled = true;
                // Trick to refresh column width
                var column = dgJobs.ColumnFromDisplayIndex(1);
                column.IsReadOnly = false;

                // A job that is running or waiting for a manual start cannot be started again.
                if (currentJob.Schedule.InProgress || currentJob.Schedule.ManualStartPending)
                {
                    btRun.IsEnabled = false;
                }
                else
                {
                    btRun.IsEnabled    = true;
                }

                btRefresh.IsEnabled      = true;

                btSaveDetails.IsEnabled   = false;
                btCancelDetails.IsEnabled = false;

                DisableDetailFields();

                dgJobs.RowStyle = (Style)this.FindResource("EnabledStyle");

                // Runs after editInProgress has been cleared, so setting the controls does not
                // call EvaluateSave.
                this.SetFields();

                // Outside editing, the main window's selector and filter panel stay disabled while
                // this workspace is shown.
                mainWindow.myCustomSelect.IsEnabled = false;
                mainWindow.myCustomFilter.IsEnabled = false;

            }
            catch (StoredProcedureException exc)
            {
                string msg = string.Format(ReportLanguage.ERROR_SAVING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(exc));
                MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Error);
                // On failure the control stays in edit mode with Save enabled, so the user can
                // retry or cancel.
                btSaveDetails.IsEnabled = true;
                saveInProgress = false;
            }

        }

        /// <summary>
        /// Update view of current job row in grid.
        /// </summary>
        private void RefreshJobInGrid()
        {
            // Removing and reinserting the job makes the grid redraw its row without any
            // property-change notification. It relies on btRefresh_Click having bound an
            // ObservableCollection; if currentJob is not among the items, IndexOf gives -1 and
            // Insert throws ArgumentOutOfRangeException.
            int index = dgJobs.Items.IndexOf(currentJob);

            ObservableCollection<ReportJob> jobs = dgJobs.ItemsSource as ObservableCollection<ReportJob>;
            jobs.Remove(currentJob);
            jobs.Insert(index, currentJob);

            // The removal changes the selection, so the job is selected again and scrolled into
            // view.
            dgJobs.SelectedItem = currentJob;
            dgJobs.ScrollIntoView(currentJob);
        }

        /// <summary>
        /// Insert current job in grid.
        /// </summary>
        private void InsertJobInGrid()
        {
            // Appends to the bound collection; selecting the job makes dgJobs_SelectionChanged
            // load it into the panel.
            ObservableCollection<ReportJob> jobs = dgJobs.ItemsSource as ObservableCollection<ReportJob>;
            jobs.Add(currentJob);

            dgJobs.SelectedItem = currentJob;
            dgJobs.ScrollIntoView(currentJob);
        }

        /// <summary>
        /// Delete current job in grid.
        /// </summary>
        private void DeleteJobInGrid()
        {
            // Removes the job from the bound collection only; the database delete is done by the
            // caller first.
            ObservableCollection<ReportJob> jobs = dgJobs.ItemsSource as ObservableCollection<ReportJob>;
            jobs.Remove(currentJob);
        }

        /// <summary>
        /// Click event for "Cancel".
        /// </summary>
        private void btCancelDetails_Click(object sender, RoutedEventArgs e)
        {
            // Dropping the clone discards every edit, since currentJob was never changed.
            clonedJob = null;

            // Cleared before SetFields below so that restoring the controls does not call
            // EvaluateSave.
            editInProgress    = false;
            btModify.IsEnabled = true;
            btAdd.IsEnabled = true;
            btRemove.IsEnabled = true;

            // Trick to refresh column width
            var column        = dgJobs.ColumnFromDisplayIndex(1);
            column.IsReadOnly = false;

            // The Run button follows the job's state: disabled while a run is in progress or a
            // manual start is pending.
            if (currentJob.Schedule.InProgress || currentJob.Schedule.ManualStartPending)
            {
                btRun.IsEnabled = false;
            }
            else
            {
                btRun.IsEnabled    = true;
            }
            
            btRefresh.IsEnabled      = true;
            
            btSaveDetails.IsEnabled   = false;
            btCancelDetails.IsEnabled = false;

            DisableDetailFields();

            dgJobs.RowStyle =     (Style)this.FindResource("EnabledStyle");

            // User who don't own schedule are not allowed to change report, filter or timeperiod.
            // When changing report and/or its filter and timeperiod, old marked reports and new marked reports
            // should be treated equal.
            
            mainWindow.myCustomSelect.IsEnabled = false;
            mainWindow.myCustomFilter.IsEnabled = false;
            
            //Restore fields
            this.SetFields();
            
        }

        /// <summary>
        /// Selection changed event for grid.
        /// </summary>
        private void dgJobs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Saves raise selection events through RefreshJobInGrid; ignoring them here avoids a
            // second prompt and save.
            if (saveInProgress)
            {
                return;
            }

            // Leaving a row during an edit always ends that edit. With pending changes the user
            // may save first, and answering No discards them through the cancel below. Cancel runs
            // while currentJob is still the row being left, so it restores that job's values
            // before the new row is loaded.
            if (editInProgress)
            {
                if (btSaveDetails.IsEnabled)
                {
                    MessageBoxResult result = MessageBox.Show(ReportLanguage.WSSCHEDULE_CONFIRM_SAVE_SCHEDULE_DIALOG_TEXT, "", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Guards the remove and reinsert below, which raise this event again.
                        saveInProgress = true;

                        try
                        {
                            clonedJob.SaveToDb();

                            // Update local job list
                            int index = dgJobs.Items.IndexOf(currentJob);
                            ObservableCollection<ReportJob> jobs = dgJobs.ItemsSource as ObservableCollection<ReportJob>;
                            jobs.Remove(currentJob);
                            jobs.Insert(index, currentJob);
                        }
                        catch (StoredProcedureException exc)
                        {
                            string msg = string.Format(ReportLanguage.ERROR_SAVING_SCHEDULE_FMT, StoredProcedureReturnStatusText.MapToText(exc));
                            MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        saveInProgress = false;
                    }
                }
                btCancelDetails_Click(null, null);
            }

            // No row selected: only Add stays available and the panel falls back to its defaults.
            if (dgJobs.SelectedItem == null)
            {
                btModify.IsEnabled     = false;
                btAdd.IsEnabled        = true;
                btRemove.IsEnabled     = false;
                btRun.IsEnabled        = false;
                
                //Restore fields
                this.ResetFields();
                return;
            }

            // Modify is allowed only for a job that is neither running nor waiting for a manual
            // start.
            currentJob         = dgJobs.SelectedItem as ReportJob;

            if (!currentJob.Schedule.ManualStartPending && !currentJob.Schedule.InProgress)
            {
                btModify.IsEnabled = true;
            }
            else
            {
                btModify.IsEnabled = false;
            }

            btAdd.IsEnabled = true;

            // Run and Remove are blocked under the same condition as Modify.
            if (currentJob.Schedule.InProgress || currentJob.Schedule.ManualStartPending)
            {
                btRun.IsEnabled    = false;
                btRemove.IsEnabled = false;
            }
            else
            {
                btRun.IsEnabled    = true;
                btRemove.IsEnabled = true;
            }

            this.SetFields();

            // The result is ignored; the call only marks missing or invalid fields on the panel.
            EvaluateMandatoryFields();

       }

        /// <summary>
        /// Handler for the "SHOW MSG" click event.
        /// </summary>
        private void btCmd_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // The command is refused with no job selected or while a save or an edit is under way.
            if (currentJob == null)
                return;

            if (saveInProgress == true) 
                return;

            if (editInProgress == true)
                return;
            
            DialogShowJobCommand dlg = new DialogShowJobCommand(mainWindow, currentJob.Id, currentJob.GuiName, mainWindow);
            dlg.ShowDialog();
        }


        /// <summary>
        /// Evaluate if "CHANGE OWNER" is possible.
        /// </summary>
        private void EvaluateChangeOwnerButton(ReportJob job)
        {
            // The button starts enabled, and each rule below can only switch it off: the user
            // needs the own right on "statReport" and must be the job's creator, a tailored report
            // must be global, and a named filter must not be personal. The creator test reads
            // currentJob whichever job is passed; the report and filter tests read the passed job.
            btnChangeOwner.IsEnabled = true;
            if (!DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.own, "statReport"))
            {
                btnChangeOwner.IsEnabled = false;
                return;
            }
            if (ReportUser.CurrentUser.UserName != currentJob.CreatorAgentName)
            {
                btnChangeOwner.IsEnabled = false;
                return;
            }
            if ((job.Report is TailoredReport) && ((job.Report as TailoredReport).Global == false))
            {
                btnChangeOwner.IsEnabled = false;
            }
            if ((job.Filter != null) && (job.Filter is NamedFilter) && ((job.Filter as NamedFilter).FilterType == NamedFilterType.personal))
            {
                btnChangeOwner.IsEnabled = false;
            }
        }

        /// <summary>
        /// Set fields in GUI.
        /// </summary>
        private void SetFields()
        {
            // Resetting first means that controls the job's schedule type does not set keep their
            // defaults; a daily job, for instance, leaves every weekday box checked.
            this.ResetFields();

            // General - Name and parameters
            tbJobGuiName.Text = currentJob.GuiName;
            // SetFields is called only while editInProgress is false, so these assignments show
            // the job without starting a rebuild of the clone.
            cbScheduleEnabled.IsChecked = currentJob.Schedule.ScheduleEnabled;

            // A LangName not found in languageList leaves the combo box with no selection.
            cbLanguage.SelectedItem = languageList.Find(l => l.Language == currentJob.LangName);

            // Label text goes through ContentQuoteUnderscore, and EvaluateSave reads it back
            // through ContentUnquoteUnderscore, so the two must remain inverse for names to
            // survive an edit.
            lbCreator.Content                 = GuiTools.ContentQuoteUnderscore( currentJob.CreatorAgentName);
            lbFirstName.Content               = GuiTools.ContentQuoteUnderscore( currentJob.CreatorAgentFirstName);
            lbLastName.Content                = GuiTools.ContentQuoteUnderscore( currentJob.CreatorAgentLastName);
            lbOrgAreaName.Content             = GuiTools.ContentQuoteUnderscore( currentJob.OrgAreaName);
            lbOrgAreaGuiDesc.Content          = GuiTools.ContentQuoteUnderscore( currentJob.AgentOrgAreaGuiDesc);

            // Both the last-changed time and the last changed-by fields come from the loaded job
            // and are only displayed.
            lbLastChanged.Content             = CGDateTime.DateTimeToGuiDateTime(currentJob.LastChangedTime);
            lbLastChangedBy.Content           = GuiTools.ContentQuoteUnderscore( currentJob.LastChangedAgentName);
            lbLastChangedFirstName.Content    = GuiTools.ContentQuoteUnderscore( currentJob.LastChangedAgentFirstName);
            lbLastChangedLastName.Content     = GuiTools.ContentQuoteUnderscore( currentJob.LastChangedAgentLastName);
            
            // Check additional access restrictions to Change Owner
            this.EvaluateChangeOwnerButton(currentJob);

            // General - export
            if (currentJob.ExportParameters is EmailExportParameters)
            {
                // Column layouts offer the email formats with the job's stored format selected;
                // any other layout offers only the graphic format. A stored format not in the list
                // leaves nothing selected, which EvaluateMandatoryFields then treats as missing.
                EmailExportParameters p = currentJob.ExportParameters as EmailExportParameters;
                
                if (currentJob.Report.GetLayoutType() == LayoutType.columns)
                {
                    // unless graph, create from all formats  (excluding email and string)
                    cbExportFormat.ItemsSource = emailExportFormats;
                    cbExportFormat.SelectedItem = emailExportFormats.Find(f => f.ReportFmt == currentJob.ExportParameters.Format);

                }
                else
                {
                    cbExportFormat.ItemsSource = graphicExportFormats;
                    cbExportFormat.SelectedItem = graphicExportFormats[0];
                }

                rbEmail.IsChecked          = true;
                tbAddresses.Text           = p.EmailToList;
                tbEmailText.Text           = p.EmailBodyText;
            }
            else
            {
                // Any export parameters that are not email ones are treated as file ones, so
                // ExportParameters must be one of those two types; a null result here would fail
                // at p.FileName.
                FileExportParameters p = currentJob.ExportParameters as FileExportParameters;
                
                if (currentJob.Report.GetLayoutType() == LayoutType.columns)
                {
                    // unless graph, create from all formats  (excluding string)
                    cbExportFormat.ItemsSource = allExportFormats;
                    cbExportFormat.SelectedItem = allExportFormats.Find(f => f.ReportFmt == currentJob.ExportParameters.Format);
                }
                else
                {
                    cbExportFormat.ItemsSource = graphicExportFormats;
                    cbExportFormat.SelectedItem = graphicExportFormats[0];
                }
                rbFile.IsChecked           = true;
                tbFileName.Text            = p.FileName;
                // A custom directory name is shown only for the job-directory type; the date type
                // keeps the empty name set by ResetFields.
                if (p.FileDirType == ReportExportFileDirType.dateDir)
                {
                    rbDirTypeDate.IsChecked   = true;
                }
                else
                {
                    rbDirTypeJob.IsChecked    = true;
                    tbFileDirName.Text        = p.FileDirName;
                }
            }

            // Schedule
            if (currentJob.Schedule is ManualSchedule)
            {
                // A manual schedule has no timing, so only the once-or-repeat box is cleared.
                cbOnceOrRepeatSchedule.IsChecked = false;
            }
            else if (currentJob.Schedule is RunOnceSchedule)
            {
                RunOnceSchedule s = currentJob.Schedule as RunOnceSchedule;

                cbOnceOrRepeatSchedule.IsChecked = true;
                lbFirstDate.Content              = CGDateTime.DateTimeToGuiShortDate(s.FirstDate);
                tpStartTimeInDay.SelectedTime    = s.StartTimeInDay;
                cbRepeat.IsChecked = false;
            }
            else
            {
                // Every schedule that is neither manual nor run-once is treated as a
                // RepeatSchedule, with its day type, repetition and last date filled in below.
                RepeatSchedule s = currentJob.Schedule as RepeatSchedule;

                cbOnceOrRepeatSchedule.IsChecked = true;

                lbFirstDate.Content = CGDateTime.DateTimeToGuiShortDate(s.FirstDate);
                tpStartTimeInDay.SelectedTime = s.StartTimeInDay;
                cbRepeat.IsChecked = true;

                if (s.DayValue is DailyScheduleDayType)
                {
                    rbDaily.IsChecked = true;
                }
                else if (s.DayValue is WeekDaysScheduleDayType)
                {
                    
                    WeekDaysScheduleDayType d = s.DayValue as WeekDaysScheduleDayType;
                    rbWeekly.IsChecked = true;

                    // All seven boxes are cleared first, because ResetFields checked them all, and
                    // then only the stored weekdays are checked again.
                    cbMonday.IsChecked = false;
                    cbTuesday.IsChecked = false;
                    cbWednesday.IsChecked = false;
                    cbThursday.IsChecked = false;
                    cbFriday.IsChecked = false;
                    cbSaturday.IsChecked = false;
                    cbSunday.IsChecked = false;

                    foreach (ScheduleWeekDays day in d.WeekDays)
                    {
                        switch (day)
                        {
                            case ScheduleWeekDays.monday:
                                cbMonday.IsChecked = true;
                                break;
                            case ScheduleWeekDays.tuesday:
                                cbTuesday.IsChecked = true;
                                break;
                            case ScheduleWeekDays.wednesday:
                                cbWednesday.IsChecked = true;
                                break;
                            case ScheduleWeekDays.thursday:
                                cbThursday.IsChecked = true;
                                break;
                            case ScheduleWeekDays.friday:
                                cbFriday.IsChecked = true;
                                break;
                            case ScheduleWeekDays.saturday:
                                cbSaturday.IsChecked = true;
                                break;
                            case ScheduleWeekDays.sunday:
                                cbSunday.IsChecked = true;
                                break;
                        }

                 }

                }
                else if (s.DayValue is NumberedDaysScheduleDayType)
                {
                    // Monthly schedules keep their day numbers as text in the same form
                    // ResetFields uses for its default, "1-31".
                    NumberedDaysScheduleDayType d = s.DayValue as NumberedDaysScheduleDayType;
                    rbMonthly.IsChecked = true;
                    tbNumberedDays.Text = d.NumberedDays;
                }

                // A DayRepetition of 0 means no repetition within the day. Any other value needs a
                // stop time, because StopTimeInDay.Value throws when it is null.
                if (s.DayRepetition == 0)
                {
                    cbDayRepetition.IsChecked = false;
                }
                else
                {
                    cbDayRepetition.IsChecked    = true;
                    npDayRepetition.SelectedNumber = s.DayRepetition;
                    tpStopTimeInDay.SelectedTime   = s.StopTimeInDay.Value;
                }

                // A null LastDate means the repetition has no end date.
                if (s.LastDate == null)
                {
                    cbLastDate.IsChecked = false;
                }
                else
                {
                    cbLastDate.IsChecked = true;
                    lbLastDate.Content = CGDateTime.DateTimeToGuiShortDate(s.LastDate.Value);
                }

            }
            
            // Hands the job's report to the main window's selector and loads the job into the
            // filter panel, so both show what the job uses.
            mainWindow.myCustomSelect.CurrentReport = currentJob.Report;

            if (currentJob != null)
            {
                mainWindow.myCustomFilter.LoadReportJob(currentJob);
            }


         }

        /// <summary>
        /// Reset all GUI fields.
        /// </summary>
        private void ResetFields()
        {

            // Puts every control back to the defaults of a new, empty job.
            tbJobGuiName.Text                        = "";

            lbCreator.Content                        = "";
            lbFirstName.Content                      = "";
            lbLastName.Content                       = "";
            lbOrgAreaName.Content                    = "";
            lbOrgAreaGuiDesc.Content                 = "";

            lbLastChanged.Content                    = "";
            lbLastChangedBy.Content                  = "";
            lbLastChangedFirstName.Content           = "";
            lbLastChangedLastName.Content            = "";

            // New jobs default to enabled, in the current user's language.
            cbScheduleEnabled.IsChecked              = true;

            cbLanguage.SelectedItem                  = languageList.Find(l => l.Language == ReportUser.CurrentUser.LangName);

            // Default timing is a manual schedule; the first date and start time default to today
            // and the current time, for when the user turns scheduling on.
            cbOnceOrRepeatSchedule.IsChecked         = false;
            lbFirstDate.Content                      = CGDateTime.DateTimeToGuiShortDate(DateTime.Now);
            tpStartTimeInDay.SelectedTime            = DateTime.Now;
            cbRepeat.IsChecked                       = false;

            // Defaults used if repetition is turned on: daily, all seven weekdays, every day of
            // the month, and a 60 repetition value with a 23:59 stop time.
            rbDaily.IsChecked                        = true;

            cbMonday.IsChecked                       = true;
            cbTuesday.IsChecked                      = true;
            cbWednesday.IsChecked                    = true;
            cbThursday.IsChecked                     = true;
            cbFriday.IsChecked                       = true;
            cbSaturday.IsChecked                     = true;
            cbSunday.IsChecked                       = true;
            tbNumberedDays.Text                      = "1-31";

            cbDayRepetition.IsChecked                = false;
            npDayRepetition.SelectedNumber           = 60;
            tpStopTimeInDay.SelectedTime             = CGDateTime.DbTimeToDateTime("23:59");

            cbLastDate.IsChecked                     = false;
            lbLastDate.Content                       = CGDateTime.DateTimeToGuiShortDate(DateTime.Now);

            // Clearing the format list makes sure no format from the previous job stays selected.
            cbExportFormat.ItemsSource               = null;

            // Export defaults to email with empty recipients and text; file export defaults to the
            // date directory type.
            rbEmail.IsChecked                        = true;
            tbAddresses.Text                         = "";
            tbEmailText.Text                         = "";

            tbFileName.Text                          = "";
            rbDirTypeDate.IsChecked                  = true;
            tbFileDirName.Text                       = "";

            // Also clears the report chosen in the main window's selector.
            mainWindow.myCustomSelect.lvReports.SelectedItem = null;
            mainWindow.myCustomSelect.DeselectReport();
            
        }


        /// <summary>
        /// Check GUI fields to judge if saving is allowed. 
        /// </summary> 
        private bool EvaluateMandatoryFields()
        {

            // Every field is coloured whatever mode is active, but a field only counts against the
            // result when its mode is selected. With no weekday checked, for instance, the weekday
            // panel is marked missing, but the result is false only if Weekly is the chosen
            // repetition.
            bool inOrder = true;

            // A job needs a report, and the filter panel must consider that report showable with
            // its current settings.
            if (mainWindow.myCustomSelect.CurrentReport == null)
            {
                inOrder = false;
            }
            else
            {
                if (!mainWindow.myCustomFilter.IsReportShowable())
                    inOrder = false;
            }
            
            // The name is required in every mode.
            if (string.IsNullOrWhiteSpace(tbJobGuiName.Text))
            {
                GuiTools.SetContentState(tbJobGuiName, GuiTools.ContentState.Missing);
                inOrder = false;
            }
            else
            {
                GuiTools.SetContentState(tbJobGuiName, GuiTools.ContentState.Complete);
            }

            try
            {
                // The day-number text is judged valid if NumberedDays can be built from it; any
                // exception marks it as an error.
                NumberedDays numberedDays = new NumberedDays(tbNumberedDays.Text);
                GuiTools.SetContentState(tbNumberedDays, GuiTools.ContentState.Complete);
            }
            catch
            {
                GuiTools.SetContentState(tbNumberedDays, GuiTools.ContentState.Error);
                if (rbMonthly.IsChecked == true)
                {
                    inOrder = false;
                }
            }
            

            // An empty weekday selection blocks saving only for a weekly schedule.
            if ((cbMonday.IsChecked == false) &&
                (cbTuesday.IsChecked == false) &&
                (cbWednesday.IsChecked == false) &&
                (cbThursday.IsChecked == false) &&
                (cbFriday.IsChecked == false) &&
                (cbSaturday.IsChecked == false) &&
                (cbSunday.IsChecked == false) )
            {
                GuiTools.SetContentState(spWeekDays, GuiTools.ContentState.Missing);
                if (rbWeekly.IsChecked == true)
                {
                    inOrder = false;
                }
            }
            else
            {
                GuiTools.SetContentState(spWeekDays, GuiTools.ContentState.Complete);
            }


            // With validation on, the text must be a valid address list; with it off, any
            // non-blank text passes. Either failure blocks saving only when email export is
            // selected.
            if ((cbValidateRecipients.IsChecked == true && !EmailRecipients.IsValidEmailAddressList(tbAddresses.Text)) || (cbValidateRecipients.IsChecked == false && String.IsNullOrWhiteSpace(tbAddresses.Text)))
            {
                GuiTools.SetContentState(tbAddresses, GuiTools.ContentState.Error);
                if (rbEmail.IsChecked == true)
                {
                    inOrder = false;
                }
            }
            else
            {
                GuiTools.SetContentState(tbAddresses, GuiTools.ContentState.Complete);
            }

            // A directory name is required only for the job-directory type.
            if (string.IsNullOrWhiteSpace(tbFileDirName.Text))
            {
                GuiTools.SetContentState(tbFileDirName, GuiTools.ContentState.Missing);

                if (rbDirTypeJob.IsChecked == true)
                {
                    inOrder = false;
                }
            }
            else
            {
                GuiTools.SetContentState(tbFileDirName, GuiTools.ContentState.Complete);
            }

            // Without a selected format EvaluateSave cannot build export parameters, so saving is
            // blocked.
            if (cbExportFormat.SelectedValue == null)
            {
                inOrder = false;
            }

            return inOrder;

        }
        


        /// <summary>
        /// Resave fields in job. 
        /// </summary> 
        private void EvaluateSave()
        {

            // General - Name and parameters
            clonedJob.GuiName           = tbJobGuiName.Text;
            // The language is read from SelectedValue as a string, so the combo box's selected
            // value must be the Language key; anything else gives null.
            clonedJob.LangName          = cbLanguage.SelectedValue as string;
            // Owner details are read back from the labels, which btnChangeOwner_Click rewrites
            // when the owner changes.
            clonedJob.CreatorAgentName       = GuiTools.ContentUnquoteUnderscore(lbCreator.Content.ToString());
            clonedJob.CreatorAgentFirstName  = GuiTools.ContentUnquoteUnderscore(lbFirstName.Content.ToString());
            clonedJob.CreatorAgentLastName   = GuiTools.ContentUnquoteUnderscore(lbLastName.Content.ToString());
            clonedJob.OrgAreaName       = GuiTools.ContentUnquoteUnderscore(lbOrgAreaName.Content.ToString());
            clonedJob.AgentOrgAreaGuiDesc    = GuiTools.ContentUnquoteUnderscore(lbOrgAreaGuiDesc.Content.ToString());
            // Report, time unit, time period and comment come from the main window's selector and
            // filter panel, which the owner may change during an edit.
            clonedJob.Report            = mainWindow.myCustomSelect.CurrentReport;
            clonedJob.TimeUnit          = (TimeUnit) mainWindow.myCustomFilter.cbTimeUnit.SelectedItem;
            clonedJob.TimePeriod        = mainWindow.myCustomFilter.currentTimePeriod.MakeTimePeriod(clonedJob.TimeUnit);
            clonedJob.Comment           = mainWindow.myCustomFilter.tbComment.Text;

            // An active named filter is stored as it is. Otherwise the enabled filter parameters
            // that hold a value become terms of a scheduled filter, and no such terms means the
            // job gets no filter at all.
            NamedFilter filter = mainWindow.myCustomFilter.GetActiveFilter();
            if (filter == null)
            {
                ScheduledFilter scheduledFilter = new ScheduledFilter();
                foreach (FilterParam fp in mainWindow.myCustomFilter.currentAllFilterParams)
                {
                    if (fp.IsEnabled && fp.HasValue)
                    {
                        FilterTerm p = fp.MakeFilterTerm();
                        scheduledFilter.FilterTerms.Add(p);
                    }
                }
                if (scheduledFilter.FilterTerms.Count() > 0)
                {
                    clonedJob.Filter = scheduledFilter;
                }
                else
                {
                    clonedJob.Filter = null;
                }

            }
            else
            {
                clonedJob.Filter = filter;
            }

            // Re-evaluated for the clone because a new owner may have been picked.
            this.EvaluateChangeOwnerButton(clonedJob);

            // user which don't own schdule are not allowed to change owner 
            if ((clonedJob.CreatorAgentName != currentJob.CreatorAgentName) && (!btnChangeOwner.IsEnabled))
            {
                // A changed owner that this user may not assign, or any failing mandatory field,
                // disables Save and ends the rebuild. Name, owner, report and filter have already
                // been copied by then, but the schedule and export parameters are not rebuilt.
                btSaveDetails.IsEnabled = false;
                return;
            }

            if (!EvaluateMandatoryFields())
            {
                btSaveDetails.IsEnabled = false;
                return;
            }

            // Schedule
            if (cbOnceOrRepeatSchedule.IsChecked == false )
            {

                // Unchecked once-or-repeat gives a manual schedule. The casts to bool need
                // IsChecked to be true or false, and the run-state flags are copied from the
                // previous schedule so rebuilding it does not lose them.
                ManualSchedule scheduleJob = new ManualSchedule();

                scheduleJob.ScheduleEnabled = (bool) cbScheduleEnabled.IsChecked;
                scheduleJob.ManualStartPending = clonedJob.Schedule.ManualStartPending;
                scheduleJob.InProgress = clonedJob.Schedule.InProgress;

                clonedJob.Schedule = scheduleJob;

            }
            else if (cbRepeat.IsChecked == false)
            {
                // Scheduling on but repetition off gives a run-once schedule built from the first
                // date and start time.
                RunOnceSchedule scheduleJob = new RunOnceSchedule();

                scheduleJob.ScheduleEnabled = (bool) cbScheduleEnabled.IsChecked;
                scheduleJob.ManualStartPending = clonedJob.Schedule.ManualStartPending;
                scheduleJob.InProgress = clonedJob.Schedule.InProgress;

                scheduleJob.FirstDate                = CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString());
                scheduleJob.StartTimeInDay           = tpStartTimeInDay.SelectedTime;
                clonedJob.Schedule                   = scheduleJob;
            }
            else
            {

                ScheduleDayType day;
                // Otherwise a repeat schedule is built: its day type comes from whichever of
                // Daily, Weekly or Monthly is checked.
                if (rbDaily.IsChecked == true)
                {
                    day = new DailyScheduleDayType();
                }
                else if (rbWeekly.IsChecked == true)
                {
                    WeekDaysScheduleDayType d = new WeekDaysScheduleDayType();
                    // Weekdays are added from Monday to Sunday, whatever order they were checked
                    // in.
                    d.WeekDays = new List<ScheduleWeekDays>();

                    if (cbMonday.IsChecked == true)
                    {
                        d.WeekDays.Add(ScheduleWeekDays.monday);
                    }
                    if (cbTuesday.IsChecked == true)
                    {
                        d.WeekDays.Add(ScheduleWeekDays.tuesday);
                    }
                    if (cbWednesday.IsChecked == true)
                    {
                        d.WeekDays.Add(ScheduleWeekDays.wednesday);
                    }
                    if (cbThursday.IsChecked == true)
                    {
                        d.WeekDays.Add(ScheduleWeekDays.thursday);
                    }
                    if (cbFriday.IsChecked == true)
                    {
                        d.WeekDays.Add(ScheduleWeekDays.friday);
                    }
                    if (cbSaturday.IsChecked == true)
                    {
                        d.WeekDays.Add(ScheduleWeekDays.saturday);
                    }
                    if (cbSunday.IsChecked == true)
                    {
                        d.WeekDays.Add(ScheduleWeekDays.sunday);
                    }
                    day = d;
                }
                else
                {
                    // The day-number text was already accepted by EvaluateMandatoryFields whenever
                    // Monthly is checked, so it is not checked again here.
                    day = new NumberedDaysScheduleDayType(tbNumberedDays.Text);
                }

                int dayRepetition;
                DateTime? stopTimeInDay;
                // Repetition off is stored as a repetition of 0 with no stop time, the same pair
                // SetFields reads as unchecked.
                if (cbDayRepetition.IsChecked == false)
                {
                    dayRepetition = 0;
                    stopTimeInDay = null;
                }
                else
                {
                    dayRepetition = npDayRepetition.SelectedNumber;
                    stopTimeInDay = tpStopTimeInDay.SelectedTime;
                }

                DateTime? lastDate;
                // An unchecked last date is stored as null, meaning the repetition never ends.
                if (cbLastDate.IsChecked == false)
                {
                    lastDate = null;
                }
                else
                {
                    lastDate = CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString());
                }

                // The run-state flags are again carried over from the clone's previous schedule.
                clonedJob.Schedule = new RepeatSchedule((bool) cbScheduleEnabled.IsChecked,
                                                        clonedJob.Schedule.ManualStartPending,
                                                        clonedJob.Schedule.InProgress,
                                                        CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString()), 
                                                        lastDate, 
                                                        tpStartTimeInDay.SelectedTime, 
                                                        stopTimeInDay, 
                                                        day, 
                                                        dayRepetition);

            }


            // General - export
            if (rbEmail.IsChecked == true)
            {
                // The format comes from the combo box's SelectedValue, read as a nullable
                // ReportExportFormat. EvaluateMandatoryFields has already rejected a null value,
                // and .Value needs that value to be a format enum.
                EmailExportParameters p = new EmailExportParameters();
                
                ReportExportFormat? format = cbExportFormat.SelectedValue as ReportExportFormat?;
                p.Format         = format.Value;

                p.EmailToList    = tbAddresses.Text;
                p.EmailBodyText  = tbEmailText.Text;
                
                clonedJob.ExportParameters = p;
            }
            else
            {
                FileExportParameters p = new FileExportParameters();

                ReportExportFormat? format = cbExportFormat.SelectedValue as ReportExportFormat?;
                p.Format         = format.Value;
                
                // The date directory type stores an empty directory name, so text left in the
                // hidden box is not saved.
                p.FileName       = tbFileName.Text;
                if (rbDirTypeDate.IsChecked == true)
                {
                    p.FileDirType    = ReportExportFileDirType.dateDir;
                    p.FileDirName    = "";
                }
                else
                {
                    p.FileDirType    = ReportExportFileDirType.jobDir;
                    p.FileDirName    = tbFileDirName.Text;
                }

                clonedJob.ExportParameters = p;
            }


            // Save is enabled only when the clone reports itself changed; the next start time is
            // then computed from now, so the one saved matches the new timing.
            if (clonedJob.DbSaveStatus == CGCommon.SaveStatus.Changed)
            {

                // Calculate next start (Workaround - gives incorrect results since another timezone ? )
                clonedJob.Schedule.NextStartTime = clonedJob.Schedule.GetNextScheduledTime(DateTime.Now);

                btSaveDetails.IsEnabled = true;
            }
            else
            {
                btSaveDetails.IsEnabled = false;
            }

        }

        /// <summary>
        /// Enable GUI fields. 
        /// </summary>
        private void EnableDetailFields()
        {
            // One container holds all the detail controls, so enabling it unlocks the whole panel.
            boJobdetails.IsEnabled = true;
        }

        /// <summary>
        /// Disable GUI fields. 
        /// </summary>
        private void DisableDetailFields()
        {
            boJobdetails.IsEnabled  = false;
        }

        /// <summary>
        /// GUI Event - Hover over "Creator" label.
        /// </summary>
        private void cbCreator_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Built when the tooltip opens, so it always shows the names currently in the labels.
            lbCreator.ToolTip = lbFirstName.Content + " " + lbLastName.Content;
        }

        /// <summary>
        /// GUI Event - Hover over "LastChangedBy" label.
        /// </summary>
        private void cbLastChangedBy_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            lbLastChangedBy.ToolTip = lbLastChangedFirstName.Content + " " + lbLastChangedLastName.Content;
        }

        /// <summary>
        /// GUI Event - Email radio button is checked. 
        /// </summary>
        private void rbEmail_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (cvFile == null)
            {
                // During InitializeComponent this handler can fire before later named controls
                // exist; a null control means the form is still loading.
                return;
            }

            // Switching to email shows the email fields, then rebuilds the format list for the
            // clone while editing, or for the shown job otherwise.
            ReportJob job;
            cvFile.Visibility = Visibility.Hidden;
            cvEmail.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                job = clonedJob;
            }
            else
            {
                job = currentJob;
            }
            // The previous format is kept if email allows it, else the first email format is
            // chosen. For example, going from file export with rpt selected to email selects
            // emailExportFormats[0], since rpt is not offered for email.
            if (job == null || job.Report.GetLayoutType() == LayoutType.columns)
            {
                // unless graph, create from all formats  (excluding email and string)
                ReportExportFormatTextMapping selectedFormat = cbExportFormat.SelectedItem as ReportExportFormatTextMapping;
                cbExportFormat.ItemsSource = emailExportFormats;
                if (selectedFormat != null && emailExportFormats.Find(f => f.ReportFmt == selectedFormat.ReportFmt) != null)
                    cbExportFormat.SelectedItem = emailExportFormats.Find(f => f.ReportFmt == selectedFormat.ReportFmt);
                else
                    cbExportFormat.SelectedItem = emailExportFormats[0];
            }
            else
            {
                cbExportFormat.ItemsSource = graphicExportFormats;
                cbExportFormat.SelectedItem = graphicExportFormats[0];
            }
            
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - File radio button is checked. 
        /// </summary>
        private void rbFile_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (cvFile == null)
            {
                return;
            }

            // Mirror of rbEmail_Checked for file export. The email formats are a subset of the
            // file formats, so a format chosen for email is kept after switching to file.
            ReportJob job;
            cvEmail.Visibility = Visibility.Hidden;
            cvFile.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                job = clonedJob;
            }
            else
            {
                job = currentJob;
            }
            if (job == null || job.Report.GetLayoutType() == LayoutType.columns)
            {
                // unless graph, create from all formats  (excluding string)
                ReportExportFormatTextMapping selectedFormat = cbExportFormat.SelectedItem as ReportExportFormatTextMapping;
                cbExportFormat.ItemsSource = allExportFormats;
                if (selectedFormat != null && allExportFormats.Find(f => f.ReportFmt == selectedFormat.ReportFmt) != null)
                    cbExportFormat.SelectedItem = allExportFormats.Find(f => f.ReportFmt == selectedFormat.ReportFmt);
                else
                    cbExportFormat.SelectedItem = allExportFormats[0];
            }
            else
            {
                cbExportFormat.ItemsSource = graphicExportFormats;
                cbExportFormat.SelectedItem = graphicExportFormats[0];
            }

           if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Export to File, clicking on a radio button "Date" that indicates yymm. 
        /// </summary>
        private void rbDirTypeDate_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (tbFileDirName == null)
            {
                return;
            }

            // Hiding the name box is enough, because EvaluateSave stores an empty directory name
            // for this type.
            tbFileDirName.Visibility = Visibility.Hidden;


            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Export to File, clicking on a radio button "Custom" that requires a name.
        /// </summary>
        private void rbDirTypeJob_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (tbFileDirName == null)
            {
                return;
            }

            // The job-directory type needs the name box, which EvaluateMandatoryFields then
            // requires.
            tbFileDirName.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Repeat schedule checkbox is checked. 
        /// </summary>
        private void cbOnceOrRepeatSchedule_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (spFrom == null)
            {
                return;
            }

            // Turning scheduling on shows the first-date and repeat sections; EvaluateSave then
            // builds a run-once or repeat schedule instead of a manual one.
            spFrom.Visibility = Visibility.Visible;
            boRepeat.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Repeat schedule checkbox is unchecked. 
        /// </summary>
        private void cbOnceOrRepeatSchedule_Unchecked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (spFrom == null)
            {
                return;
            }

            spFrom.Visibility = Visibility.Hidden;
            boRepeat.Visibility = Visibility.Hidden;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Repeat schedule checkbox is checked. 
        /// </summary>
        private void cbRepeat_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (spRepeat == null)
            {
                return;
            }

            // The repeat details matter only while Repeat is checked, which makes EvaluateSave
            // build a RepeatSchedule.
            spRepeat.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Repeat schedule checkbox is unchecked. 
        /// </summary>
        private void cbRepeat_Unchecked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (spRepeat == null)
            {
                return;
            }

            spRepeat.Visibility = Visibility.Hidden;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Last date checkbox is checked. 
        /// </summary>
        private void cbLastDate_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (lbLastDate == null)
            {
                return;
            }

            // When the last date is switched on while editing, a last date before the first one is
            // moved up to the first date. A last date three days before the first date, for
            // example, becomes the first date.
            spLastDate.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                // Adjust LastDate
                DateTime lastDate = CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString());
                DateTime firstDate = CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString());
                if (lastDate < firstDate)
                {
                    lbLastDate.Content = lbFirstDate.Content;
                }
                
                EvaluateSave();
            }

        }

        /// <summary>
        /// GUI Event - Last date checkbox is unchecked. 
        /// </summary>
        private void cbLastDate_Unchecked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (spLastDate == null)
            {
                return;
            }

            spLastDate.Visibility = Visibility.Hidden;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - DayRepetition checkbox is checked. 
        /// </summary>
        private void cbDayRepetition_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (npDayRepetition == null)
            {
                return;
            }

            // Shows or hides the repetition count and stop time; EvaluateSave stores repetition 0
            // while they are hidden.
            spDayRepetition.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - DayRepetition checkbox is unchecked. 
        /// </summary>
        private void cbDayRepetition_Unchecked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (npDayRepetition == null)
            {
                return;
            }

            spDayRepetition.Visibility = Visibility.Hidden;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Weekly repeat schedule is checked. 
        /// </summary>
        private void rbWeekly_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (spWeekDays == null)
            {
                return;
            }

            // Weekly shows the weekday boxes and hides the day-number text; Daily hides both, and
            // Monthly shows only the text.
            spWeekDays.Visibility = Visibility.Visible;
            tbNumberedDays.Visibility = Visibility.Hidden;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Weekday checkbox is checked/unchecked. 
        /// </summary>
        private void WeekDay_Checked_Unchecked(object sender, RoutedEventArgs e)
        {
            // Each weekday box change re-runs the check, so unchecking the last day of a weekly
            // schedule disables Save.
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Daily repeat schedule is checked. 
        /// </summary>
        private void rbDaily_Checked(object sender, RoutedEventArgs e)
        {

               // Startup?
            if (spWeekDays == null)
            {
                return;
            }

            spWeekDays.Visibility = Visibility.Hidden;
            tbNumberedDays.Visibility = Visibility.Hidden;
            
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Monthly repeat schedule is checked. 
        /// </summary>
        private void rbMonthly_Checked(object sender, RoutedEventArgs e)
        {
            // Startup?
            if (spWeekDays == null)
            {
                return;
            }

            spWeekDays.Visibility = Visibility.Hidden;
            tbNumberedDays.Visibility = Visibility.Visible;

            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI Event - Schedule Name has changed. 
        /// </summary>
        private void tbJobGuiName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke in the name rebuilds the clone, which keeps Save in step with the
            // text.
            if (editInProgress)
            {
                EvaluateSave();
            }

        }

        /// <summary>
        /// GUI Event - For admin or RA users, "Change Owner" button is enabled. 
        /// </summary>
        private void btnChangeOwner_Click(object sender, RoutedEventArgs e)
        {
            // Works on the clone; the chosen owner is only written into the labels, and
            // EvaluateSave copies it into the clone from there.
            DialogChangeJobOwner dlg = new DialogChangeJobOwner(mainWindow, clonedJob, mainWindow);
            if (dlg.ShowDialog() == true)
            {
                // The names go through ContentQuoteUnderscore like the ones SetFields writes, so
                // EvaluateSave can read them back the same way.
                lbCreator.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.UserName);
                lbFirstName.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.FirstName);
                lbLastName.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.LastName);
                lbOrgAreaName.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.OrgAreaName);
                lbOrgAreaGuiDesc.Content = GuiTools.ContentQuoteUnderscore(dlg.NewOwner.OrgAreaGuiDesc);

                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - Job active checkbox is checked.  
        /// </summary>
        private void cbScheduleEnabled_Checked(object sender, RoutedEventArgs e)
        {
            // Only the edit cycle is triggered here; the value itself is read by EvaluateSave when
            // it rebuilds the schedule.
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - Job active checkbox is unchecked.  
        /// </summary>
        private void cbScheduleEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        ///  GUI-Event - "First date".  
        /// </summary>
        private void btnFirstDate_Click(object sender, RoutedEventArgs e)
        {
            // An empty TimePeriod from the calendar leaves the date unchanged. Otherwise the
            // chosen date is converted from the database short-date form to the display form.
            ReportCalendar dlg = new ReportCalendar(CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString()), mainWindow);
            
            dlg.ShowDialog();

            if (dlg.TimePeriod != "")
            {
                lbFirstDate.Content = CGDateTime.DbShortDateToGuiShortDate(dlg.TimePeriod);

                // Adjust LastDate
                if (cbLastDate.IsChecked == true)
                {
                    // A later first date pulls an active last date forward to match it, so the
                    // range never ends before it starts.
                    DateTime lastDate = CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString());
                    DateTime firstDate = CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString());
                    if (lastDate < firstDate)
                    {
                        lbLastDate.Content = lbFirstDate.Content;
                    }
                }
                EvaluateSave();
            }
        
        }

        /// <summary>
        /// GUI-Event - "Numbered Days". 
        /// </summary>
        private void tbNumberedDays_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }


        /// <summary>
        /// GUI-Event - "Day repetition".  
        /// </summary>
        private void tbDayRepetition_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - "Last date"   
        /// </summary>
        private void btnLastDate_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the first-date picker, except that a last date before the first date pulls
            // the first date back to it.
            ReportCalendar dlg = new ReportCalendar(CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString()), mainWindow);
        
            dlg.ShowDialog();

            if (dlg.TimePeriod != "")
            {
                lbLastDate.Content = CGDateTime.DbShortDateToGuiShortDate(dlg.TimePeriod);

                // Adjust FirstDate
                DateTime lastDate = CGDateTime.GuiShortDateToDateTime(lbLastDate.Content.ToString());
                DateTime firstDate = CGDateTime.GuiShortDateToDateTime(lbFirstDate.Content.ToString());
                if (lastDate < firstDate)
                {
                    lbFirstDate.Content = lbLastDate.Content;
                }

                EvaluateSave();
            }

        }

        /// <summary>
        /// GUI-Event - Export Format.  
        /// </summary>
        private void cbExportFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Format changes include the ones made in code when the list is rebuilt, and each
            // re-runs the check while editing.
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - FileName.  
        /// </summary>
        private void tbFileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - Custom expansion of base directory.  
        /// </summary>
        private void tbFileDirName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - Email adresses.
        /// </summary>
        private void tbAddresses_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - Email text.
        /// </summary>
        private void tbEmailText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - Language.
        /// </summary>
        private void cbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - Filter changed.  
        /// </summary>
        private void HandleFilterChangeEvent(object sender, EventArgs args)
        {
            // Filter changes may affect both the saved filter and whether the report can be shown.
            if (editInProgress)
            {
                EvaluateSave();
            }

            // The vacuum cleaner SHOW button
            this.EvaluateShowReport();
        }


        /// <summary>
        /// GUI-Event - Report changed.  
        /// </summary>
        private void HandleReportChangeEvent(object sender, EventArgs args)
        {

            // A new report may have a different layout, so the format list is rebuilt for it. The
            // list is chosen by the type of the clone's export parameters, keeping the clone's
            // format if the list offers it, else taking the first entry. The selector's current
            // report must not be null here.
            if (editInProgress)
            {
                // Refilter report format, if needed.
                if (clonedJob.ExportParameters is EmailExportParameters)
                {

                    if (mainWindow.myCustomSelect.CurrentReport.GetLayoutType() == LayoutType.columns)
                    {
                        // unless graph, create from all formats  (excluding email and string)
                        cbExportFormat.ItemsSource = emailExportFormats;
                        ReportExportFormatTextMapping t = emailExportFormats.Find(f => f.ReportFmt == clonedJob.ExportParameters.Format);
                        if (t != null)
                        {
                            cbExportFormat.SelectedItem = t;
                        }
                        else
                        {
                            cbExportFormat.SelectedItem = emailExportFormats[0];
                        }
                    }
                    else
                    {
                        cbExportFormat.ItemsSource = graphicExportFormats;
                        cbExportFormat.SelectedItem = graphicExportFormats[0];
                    }
                    
                }
                else
                {

                    if (mainWindow.myCustomSelect.CurrentReport.GetLayoutType() == LayoutType.columns)
                    {
                        // unless graph, create from all formats  (excluding string)
                        cbExportFormat.ItemsSource = allExportFormats;
                        ReportExportFormatTextMapping t = allExportFormats.Find(f => f.ReportFmt == clonedJob.ExportParameters.Format);
                        if (t != null)
                        {
                            cbExportFormat.SelectedItem = t;
                        }
                        else
                        {
                            cbExportFormat.SelectedItem = allExportFormats[0];
                        }
                    }
                    else
                    {
                        cbExportFormat.ItemsSource = graphicExportFormats;
                        cbExportFormat.SelectedItem = graphicExportFormats[0];
                    }
                }
    
                EvaluateSave();

            }

            // The vacuum cleaner SHOW button
            this.EvaluateShowReport();

        }
        
        /// <summary>
        /// GUI-Event - Click on the SHOW button.  
        /// </summary>
        private void btShow_Click(object sender, RoutedEventArgs e)
        {
            // The report is shown only when the filter panel accepts the current settings.
            if (mainWindow.myCustomFilter.IsReportShowable())
            {
                mainWindow.myCustomFilter.ShowReport();
            }
        }

        /// <summary>
        /// GUI-Event -"StartTimeInDay" changed. 
        /// </summary>
        private void tpStartTimeInDay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The time pickers announce changes through PropertyChanged; each change re-runs the
            // check while editing.
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event -"StopTimeInDay" changed. 
        /// </summary>
        private void tpStopTimeInDay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - "DayRepetition" changed. 
        /// </summary>
        private void npDayRepetition_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// GUI-Event - Validate email recipients.
        /// </summary>
        private void cbValidateRecipients_Checked(object sender, RoutedEventArgs e)
        {
            // The address rule in EvaluateMandatoryFields depends on this box, so toggling it
            // re-runs the check.
            if (editInProgress)
            {
                EvaluateSave();
            }
        }
        private void cbValidateRecipients_Unchecked(object sender, RoutedEventArgs e)
        {
            if (editInProgress)
            {
                EvaluateSave();
            }
        }

        /// <summary>
        /// Evaluate if we can show current report. 
        /// </summary>
        public void EvaluateShowReport()
        {
            // Show needs a selected job and a report the filter panel considers showable;
            // otherwise it is off.
            if (currentJob == null)
            {
                btShow.IsEnabled = false;
            }
            else if (mainWindow.myCustomFilter.IsReportShowable())
            {
                btShow.IsEnabled = true;
            }
            else
            {
                btShow.IsEnabled = false;
            }
        }

        #endregion

    }

}
