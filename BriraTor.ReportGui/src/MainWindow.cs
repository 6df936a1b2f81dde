/*
 * Runs the main report window: a modal login, the docked select, filter and preview panels, one
 * shared workspace tab, and up to ten report-viewer tabs. The constructor fixes the startup order:
 * the login must succeed, access rights are read before the first UpdateEnabled call, and the
 * panels and workspaces exist before SelectDefaultWorkspace embeds the default one. The single
 * workspace window swaps its content between the default, modify and schedule workspaces, and the
 * IsXxxSelected checks compare against that content. Report tabs are opened through
 * AddCrystalControlToTab, which a static counter limits. Database change events and the close
 * handlers keep the panels in sync and save recent and favourite reports.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BriraTor.ReportLib;
using static BriraTor.ReportLib.DbPort;
using BriraTor.ReportEngine;
using BriraTor.CGCommon;
using BriraTor.ReportGui.GuiControls;
using BriraTor.ReportGui.Properties;
using System.ComponentModel;
using System.IO;
using System.Text;
using BriraTor.StatTools;

using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using System.Windows.Input;

using MessageBox = BriraTor.ReportGui.MessageBox;


namespace BriraTor.ReportGui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Upper limit on open report-viewer tabs; AddCrystalControlToTab refuses the eleventh and
        /// shows a message instead.
        /// </summary>
        private const int MaxCrystalControlTabs = 10;
        /// <summary>
        /// Count of report tabs currently counted as open. It is static, so the constructor resets
        /// it to zero; it rises only on a successful ShowReport and falls only through
        /// RemoveCrystalControl.
        /// </summary>
        private static int CurrentCrystalControlTabs { get; set; }

        /// <summary>
        /// Report list panel; UpdateEnabled reaches into its chkShowUnpublished checkbox, so it
        /// must exist before any workspace is selected.
        /// </summary>
        public CustomSelect myCustomSelect;
        public GuiControls.CustomFilter myCustomFilter;
        public CustomPreview myCustomPreview;
        /// <summary>
        /// The one document tab shared by all three workspaces; its Content decides which workspace
        /// counts as selected.
        /// </summary>
        public DocumentWindow myWorkspaceWindow;
        public WorkspaceDefault myDefaultWorkspace;
        public WorkspaceCreate myModifyWorkspace;
        public WorkspaceSchedule myScheduleWorkspace;

        /// <summary>
        /// Read once from the access functions after login and used by UpdateEnabled to disable
        /// publishing and the unpublished-report checkbox.
        /// </summary>
        public bool hasOwnStatReport;
        /// <summary>
        /// When false, UpdateEnabled disables both schedule menu items whatever workspace is shown.
        /// </summary>
        public bool hasModifyStatReport;
        /// <summary>
        /// Checked once near the end of the constructor; when true the change-password dialog opens
        /// before the window is usable.
        /// </summary>
        public bool passwordExpired;
        

        /// <summary>
        /// The optional argument is a report file path to open straight after startup; null opens
        /// nothing.
        /// </summary>
        public MainWindow(string crystalReportFile = null)
        {
            LogHandler.LogDebug(this, "MainWindow", "Create MainWindow (constructor)");

            // The dialog wrappers get this window as their owner before anything else can show a
            // message or file dialog, including the login dialog below.
            BriraTor.ReportGui.MessageBox.SetApplication(this);
            BriraTor.ReportGui.OpenFileDialog.SetApplication(this);
            BriraTor.ReportGui.SaveFileDialog.SetApplication(this);

            // Loads all design objects.
            InitializeComponent();
            Title = ReportLanguage.WIN_TITLE_MAIN_TEXT;

            // Resets the static tab counter, since a static value would otherwise carry over from
            // an earlier MainWindow instance.
            CurrentCrystalControlTabs = 0;

            LogHandler.LogDebug(this, "MainWindow", "Open login dialog.");
            DialogLogin login = new DialogLogin();

            // ShowDialog returns a nullable bool; the cast below treats it as a plain bool.
            bool? loginOk = false;
            loginOk = login.ShowDialog();
            if (!(bool) loginOk)
            {
                // User cancelled login. Shut down.
                LogHandler.LogDebug(this, "MainWindow", "Login was canceled. Application is shut down.");
                // Shutdown does not end the constructor, so the return is needed to skip the rest
                // of the setup, which relies on a logged-in user.
                Application.Current.Shutdown();
                return;
            }

            // Update user widget
            statusBarSessionInfo.Content = DbCache.GlobalParams["companyName"]
                + ": " + ReportUser.CurrentUser.UserName + " (" + 
                ReportUser.CurrentUser.FirstName + " " + ReportUser.CurrentUser.LastName + ")";

            // These flags must be set before SelectDefaultWorkspace runs, because UpdateEnabled
            // reads them to enable or disable menu items.
            hasOwnStatReport = DbCache.AccessFunctions.HasAccessFunction(AccessRight.own,
                                                                         "statReport");
            hasModifyStatReport = DbCache.AccessFunctions.HasAccessFunction(AccessRight.modify,
                                                                            "statReport");

            //Show MainWindow
            LogHandler.LogDebug(this, "MainWindow", "Show main window.");
            // The window is shown before the panels are filled, so the panels below are attached
            // to a window that is already visible.
            Show();

            LogHandler.LogDebug(this, "MainWindow", "Create and show all tabs.");

            // Custom Select
            myCustomSelect = new CustomSelect();
            toolWindow1_1.Content = myCustomSelect;
            toolWindow1_1.Title = ReportLanguage.WIN_TITLE_SELECT_TEXT;

            // Custom Filter
            myCustomFilter = new GuiControls.CustomFilter();
            // Connects the filter panel to this window: when the filter produces a report control,
            // it is opened as a new tab through the same limited path as file reports.
            myCustomFilter.AddReportToTab = new GuiControls.CustomFilter.AddReportToTabDelegate(AddCrystalControlToTab);
            tabbedMdiHost.IsCloseButtonOnTab = true;
            toolWindow1_2.Content = myCustomFilter;
            toolWindow1_2.Title = ReportLanguage.WSFILTER_TITLE_TEXT;

            // Custom Preview
            myCustomPreview = new CustomPreview();
            toolWindow2_1.Content = myCustomPreview;
            toolWindow2_1.Title = ReportLanguage.WIN_TITLE_PREVIEW_TEXT;

            // Default workspace
            myDefaultWorkspace = new WorkspaceDefault();

            // Modify workspace
            myModifyWorkspace = new WorkspaceCreate();

            // Schedule workspace
            myScheduleWorkspace = new WorkspaceSchedule();

            
            // Create myWorkspaceWindow
            myWorkspaceWindow = new DocumentWindow(dockSite1);
            // The workspace tab is docked and can be neither closed nor dragged, so it stays as
            // the fixed first document that the workspaces reuse.
            myWorkspaceWindow.Dock();
            myWorkspaceWindow.CanClose = false;
            myWorkspaceWindow.CanDrag = false;

            // Only a TabbedMdiContainer host allows choosing the selected tab, so the workspace is
            // selected only when the host has that type.
            if (tabbedMdiHost.Content is TabbedMdiContainer)
            {
                ((TabbedMdiContainer)tabbedMdiHost.Content).SelectedItem = myWorkspaceWindow;
            }
            
            // Remove Float from context menu.
            dockSite1.WindowContextMenu += new EventHandler<DockingWindowContextMenuEventArgs>(dockSite1_WindowContextMenu);
            
            // Embed first tab
            SelectDefaultWorkspace();

            // All three static database events go to HandleDbEvent, so any added, changed or
            // deleted object refreshes the filter, the report list and the preview.
            CGObject.AddedToDb += HandleAddedToDbEvent;
            CGObject.ChangedInDb += HandleChangedInDbEvent;
            CGObject.DeletedInDb += HandleDeletedInDbEvent;

            LogHandler.LogDebug(this, "MainWindow", "MainWindow created (constructor)");

            // Load crystal report passed as command line argument
            if (crystalReportFile != null)
            {
                // Goes through the same validation and tab limit as File > Open; an invalid file
                // shows an error and the main window stays open.
                ShowCrystalReportFromFile(crystalReportFile);
            }
            
            // Exposes the auto-hide and dock actions of both tool window groups as delegates, so
            // other controls can collapse or restore the side panels without a reference to this
            // window.
            GuiTools.HideToolWindow1 = toolWindow1.AutoHide;
            GuiTools.ShowToolWindow1 = toolWindow1.Dock;
            GuiTools.HideToolWindow2 = toolWindow2.AutoHide;
            GuiTools.ShowToolWindow2 = toolWindow2.Dock;

            if (passwordExpired)
            {
                // This window is passed twice, once as the owner and once as the second argument,
                // in the same way as menuItemChangePwd_Click.
                DialogChangePwd pass = new DialogChangePwd(this, this);
                pass.ShowDialog();
            }

            // Registrer ID F1 som central for dialogvinduer til Online Hjalp
            CommandManager.RegisterClassCommandBinding(typeof(Window),
                             new CommandBinding(ApplicationCommands.Help,
                             (x, y) => this.menuItemOnlineHelp_Click(null, null)));         
        }

        /// <summary>
        /// Puts the default workspace into the shared tab, hides that tab, and gives focus to a
        /// visible tab if there is one.
        /// </summary>
        public void SelectDefaultWorkspace()
        {
            myWorkspaceWindow.Content = myDefaultWorkspace;
            // "noname" marks the hidden workspace tab; the same title is checked below and in
            // dockSite1_WindowContextMenu to recognise it.
            myWorkspaceWindow.Title = "noname";
            myWorkspaceWindow.Visibility = Visibility.Collapsed;
            UpdateEnabled(myDefaultWorkspace);

            TabbedMdiContainer tabbedMdiContainer = tabbedMdiHost.Content as TabbedMdiContainer;
            // With only the hidden workspace tab present, the selection is left unchanged.
            // Otherwise the first tab is chosen, or the second when the first is the hidden one;
            // for example, with the workspace followed by two reports, Items[1], the first report,
            // is selected.
            if (tabbedMdiContainer.Items.Count > 1)
            {
                DocumentWindow firstTab = (DocumentWindow)tabbedMdiContainer.Items[0];
                if (firstTab.Title != "noname")
                    tabbedMdiContainer.SelectedItem = tabbedMdiContainer.Items[0];
                else
                    tabbedMdiContainer.SelectedItem = tabbedMdiContainer.Items[1];
            }
        }

        /// <summary>
        /// Selects the shared tab before its content is changed, then shows it under the modify
        /// title and updates the menus for that workspace.
        /// </summary>
        public void SelectModifyWorkspace()
        {
            TabbedMdiContainer tabbedMdiContainer = tabbedMdiHost.Content as TabbedMdiContainer;
            if (tabbedMdiContainer != null)
                tabbedMdiContainer.SelectedItem = myWorkspaceWindow;
            myWorkspaceWindow.Content = myModifyWorkspace;
            myWorkspaceWindow.Title = ReportLanguage.WSCREATE_TITLE_TEXT;
            myWorkspaceWindow.Visibility = Visibility.Visible;
            UpdateEnabled(myModifyWorkspace);
        }

        public void SelectScheduleWorkspace()
        {
            TabbedMdiContainer tabbedMdiContainer = tabbedMdiHost.Content as TabbedMdiContainer;
            if (tabbedMdiContainer != null)
                tabbedMdiContainer.SelectedItem = myWorkspaceWindow;
            myWorkspaceWindow.Content = myScheduleWorkspace;
            // Called after the content is set and before the tab is made visible, so the schedule
            // workspace can get ready while it is the tab's content.
            myScheduleWorkspace.PrepareToBeSelected();
            myWorkspaceWindow.Title = ReportLanguage.WSSCHEDULE_TITLE_TEXT;
            myWorkspaceWindow.Visibility = Visibility.Visible;
            UpdateEnabled(myScheduleWorkspace);
        }

        public bool IsDefaultWorkspaceSelected()
        {
            // Returns false instead of failing when the workspace window does not exist yet, for
            // example if called before the constructor has created it.
            return (myWorkspaceWindow == null) ? false : (myWorkspaceWindow.Content == myDefaultWorkspace);
        }

        public bool IsModifyWorkspaceSelected()
        {
            return (myWorkspaceWindow == null) ? false : (myWorkspaceWindow.Content == myModifyWorkspace);
        }

        public bool IsScheduleWorkspaceSelected()
        {
            return (myWorkspaceWindow == null) ? false : (myWorkspaceWindow.Content == myScheduleWorkspace);
        }
        
        /// <summary>
        /// Maps the workspace currently in the shared tab to an operation; None is returned only
        /// when the tab holds none of the three workspaces or does not exist.
        /// </summary>
        public GuiTools.Operation GetOperation()
        {
            if (IsDefaultWorkspaceSelected())
            {
                return GuiTools.Operation.Show;
            }
            if (IsModifyWorkspaceSelected())
            {
                return GuiTools.Operation.Modify;
            }
            if (IsScheduleWorkspaceSelected())
            {
                return GuiTools.Operation.Schedule;
            }
            return GuiTools.Operation.None;
        }

        /// <summary>
        /// Opens a report control in a new tab if fewer than MaxCrystalControlTabs are counted. A
        /// tab counts only when ShowReport succeeds; otherwise it is closed and a no-records
        /// message is shown.
        /// </summary>
        private void AddCrystalControlToTab(CrystalControl crystalControl)
        {
            if (CurrentCrystalControlTabs < MaxCrystalControlTabs)
            {
                DocumentWindow documentWindow = new DocumentWindow(dockSite1);
                documentWindow.Dock();
                documentWindow.CanDrag = false;
                TabbedMdiContainer tabbedMdiContainer = tabbedMdiHost.Content as TabbedMdiContainer;
                if (tabbedMdiContainer != null)
                {
                    tabbedMdiContainer.SelectedItem = documentWindow;
                    documentWindow.Content = crystalControl;
                    // ShutDown is attached before ShowReport runs, so the control is shut down
                    // when its window unloads even if the report fails and the tab is closed at
                    // once.
                    documentWindow.Unloaded += crystalControl.ShutDown;
                    bool success;

                    // The wait cursor stays only while ShowReport runs and is removed when the
                    // using block disposes it, whether ShowReport returns or throws.
                    using (new BriraTor.CGCommon.WaitCursor())
                        success = crystalControl.ShowReport();

                    if (success)
                    {
                        CurrentCrystalControlTabs += 1;
                        documentWindow.Title = crystalControl.ReportName;
                        // RemoveCrystalControl is attached only after success, so only counted
                        // tabs lower the counter when they unload. With 3 counted tabs, closing
                        // one gives 2.
                        documentWindow.Unloaded += RemoveCrystalControl;
                    }
                    else
                    {
                        documentWindow.Close();
                        MessageBox.Show(ReportLanguage.OPEN_REPORT_ReportHasNoRecords_TEXT);
                    }
                }
            }
            else
            {
                MessageBox.Show(ReportLanguage.OPEN_REPORT_TooManyOpenReports_TEXT);
            }
            // Runs whether or not a tab was opened, including when the limit was reached. A
            // control with no Report is not recorded; ShowCrystalReportFromFile sets Report to
            // null before validating.
            if (crystalControl.Report != null)
            {
                DbCache.LatestReports.Add(crystalControl.Report);
            }
        }

        /// <summary>
        /// Unloaded handler for a counted report tab: lowers the counter, then moves the selection
        /// to another report tab if one remains.
        /// </summary>
        private void RemoveCrystalControl(object sender, RoutedEventArgs e)
        {
            CurrentCrystalControlTabs -= 1;
            ShowNextCrystalControlTab();
        }

        /// <summary>
        /// Loads a report from disk into a new control, validates it under a wait cursor, and opens
        /// it through AddCrystalControlToTab only when valid.
        /// </summary>
        private void ShowCrystalReportFromFile(string fileName)
        {
            CrystalControl crystalControl = new CrystalControl();
            crystalControl.Report = null;
            crystalControl.FileName = fileName;

            bool validReport;

            using (new BriraTor.CGCommon.WaitCursor())
                validReport = crystalControl.ValidateReport();

            if (!validReport)
            {
                MessageBox.Show(ReportLanguage.OPEN_REPORT_NotAValidReport_TEXT, 
                    "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            AddCrystalControlToTab(crystalControl);
        }

        private void ShowNextCrystalControlTab()
        {
            // Selects the first document in dock order whose content is a report control; if there
            // is none, the selection is left unchanged.
            foreach (DocumentWindow tab in dockSite1.Documents)
            {
                if (tab.Content is CrystalControl)
                {
                    tab.IsSelected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Shuts down and closes every report tab. The scan restarts after each close, because
        /// closing removes the tab from Documents while it is being enumerated. It ends after a
        /// full pass finds no report tab.
        /// </summary>
        public void CloseAllCrystalControlTabs()
        {
            bool crystalControlTabFound;
            do
            {
                crystalControlTabFound = false;
                foreach (DocumentWindow tab in dockSite1.Documents)
                {
                    if (tab.Content is CrystalControl)
                    {
                        crystalControlTabFound = true;
                        ((CrystalControl)tab.Content).ShutDown(null, null);
                        tab.Close();
                        break;
                    }
                }
            } while (crystalControlTabFound);
        }

        #region GUI HandlingOfEvents

        /// <summary>
        /// Shared handler for the three database events: the filter handles the event first, then
        /// the report list and the preview are refreshed.
        /// </summary>
        private void HandleDbEvent(object sender, CGObjSavedEventArgs args)
        {
            myCustomFilter.HandleDbEvent(sender, args);
            myCustomSelect.UpdateReports();
            myCustomPreview.UpdateWindow();
        }

        private void HandleAddedToDbEvent(object sender, CGObjSavedEventArgs args)
        {
            HandleDbEvent(sender, args);
        }

        private void HandleChangedInDbEvent(object sender, CGObjSavedEventArgs args)
        {
            HandleDbEvent(sender, args);
        }

        private void HandleDeletedInDbEvent(object sender, CGObjSavedEventArgs args)
        {
            HandleDbEvent(sender, args);
        }

        #endregion

        /// <summary>
        /// Only the modify workspace is considered; the schedule workspace's own change check is
        /// used only in MyMainWindow_Closing.
        /// </summary>
        public bool HasWorkspaceChanged()
        {
            return (IsModifyWorkspaceSelected() &&
                    myModifyWorkspace.HasWorkspaceChanged());
        }

        /// <summary>
        /// Sets menu availability in three steps. First every listed item is enabled, then items
        /// are turned off for the modify or schedule workspace, then for missing rights. The rights
        /// step runs last, so it always wins. Example: the modify workspace for a user without the
        /// modify right disables ConvertReport, Import, Schedule and ScheduleLog.
        /// </summary>
        private void UpdateEnabled(UserControl workspace)
        {
            // Maintenance and top menu items
            menuItemConvertFilter.IsEnabled = true;
            menuItemConvertReport.IsEnabled = true;
            menuItemImport.IsEnabled = true;
            menuItemOpen.IsEnabled = true;
            menuItemPublish.IsEnabled = true;
            menuItemSchedule.IsEnabled = true;
            menuItemScheduleLog.IsEnabled = true;
            
    

            // The modify and schedule workspaces disable the same three items; only the default
            // workspace leaves them on.
            if (workspace == myModifyWorkspace)
            {
                menuItemConvertReport.IsEnabled = false;
                menuItemImport.IsEnabled = false;
                menuItemSchedule.IsEnabled = false;
            }
            else if(workspace == myScheduleWorkspace)
            {
                menuItemConvertReport.IsEnabled = false;
                menuItemImport.IsEnabled = false;
                menuItemSchedule.IsEnabled = false;
            }


            // The checkbox is only disabled here and never re-enabled, which holds because the
            // rights flags are read once per session.
            if (!hasOwnStatReport)
            {
                myCustomSelect.chkShowUnpublished.IsEnabled = false;
                menuItemPublish.IsEnabled = false;
            }

            if(!hasModifyStatReport)
            {
                menuItemSchedule.IsEnabled = false;
                menuItemScheduleLog.IsEnabled = false;
            }

            
        }

        #region DeselectReports

        /// <summary>
        /// Clears the selection in the filter and the preview, and also in the workspace unless the
        /// schedule workspace is shown.
        /// </summary>
        public void DeselectReport()
        {
            DeselectReportInFilter();
            DeselectReportInPreview();
            if (!IsScheduleWorkspaceSelected())
            {
                // Don't deselect the report to be scheduled!
                DeselectReportInWorkspace();
            }
        }

        public void DeselectReportInFilter()
        {
            myCustomFilter.DeselectReport();
        }

        public void DeselectReportInPreview()
        {
            myCustomPreview.DeselectReport();
        }

        public void DeselectReportInWorkspace()
        {
            // Only the modify workspace holds a selected report here; after clearing it, the view
            // falls back to the hidden default workspace.
            if (IsModifyWorkspaceSelected())
            {
                myModifyWorkspace.DeselectReport();
                SelectDefaultWorkspace();
            }
        }

        #endregion
        #region SelectReports

        /// <summary>
        /// Each Report overload wraps the report in a ReportItem and passes it to the
        /// ReportOrStatCollection overload, so there is only one selection path.
        /// </summary>
        public void SelectReport(Report report)
        {
            SelectReport(new ReportItem(report));
        }

        /// <summary>
        /// Updates the filter, then the preview, then the workspace; the workspace takes the
        /// selection only while the modify workspace is shown.
        /// </summary>
        public void SelectReport(ReportOrStatCollection rptStatColl)
        {
            SelectReportInFilter(rptStatColl);
            SelectReportInPreview(rptStatColl);
            SelectReportInWorkspace(rptStatColl);
        }

        public void SelectReportInFilter(Report report)
        {
            SelectReportInFilter(new ReportItem(report));
        }

        public void SelectReportInFilter(ReportOrStatCollection rptStatColl)
        {
            myCustomFilter.SelectReport(rptStatColl);
        }

        public void SelectReportInPreview(Report report)
        {
            SelectReportInPreview(new ReportItem(report));
        }

        public void SelectReportInPreview(ReportOrStatCollection rptStatColl)
        {
            myCustomPreview.SelectReport(rptStatColl);
        }

        public void SelectReportInWorkspace(Report report)
        {
            SelectReportInWorkspace(new ReportItem(report));
        }

        public void SelectReportInWorkspace(ReportOrStatCollection rptStatColl)
        {
            if (IsModifyWorkspaceSelected())
            {
                myModifyWorkspace.SelectReport(rptStatColl);
            }
        }

        #endregion
        #region Menu Handlers

        /// <summary>
        /// Asks before closing when there are unsaved changes. Only one question is shown: if
        /// several sources changed, the last check that matched sets the text, so filter changes
        /// win over workspace changes. Answering no cancels the close; otherwise all report tabs
        /// are shut down first.
        /// </summary>
        private void MyMainWindow_Closing(object sender, CancelEventArgs e)
        {
            // After an exception-driven shutdown, no dialog is shown and tabs are not closed here.
            if (!App.shuttingDownAfterException)
            {
                // normal shutdown
                bool eventToPossiblySaveExists = false;
                string dialogText = "";
                
                #region Test special workspaces
                if (IsModifyWorkspaceSelected() && myModifyWorkspace.HasWorkspaceChanged())
                {
                    eventToPossiblySaveExists = true;
                    dialogText = ReportLanguage.CONFIRM_SKIP_MODIFY_CHANGES_ON_EXIT_TEXT;
                }
                if (IsScheduleWorkspaceSelected() && myScheduleWorkspace.HasWorkspaceChanged())
                {
                    eventToPossiblySaveExists = true;
                    dialogText = ReportLanguage.CONFIRM_SKIP_SCHEDULE_CHANGES_ON_EXIT_TEXT;
                }
                #endregion

                #region Test filter and selection criteria
                if (myCustomFilter != null && myCustomFilter.HasUnsavedChanges())  
                {
                    eventToPossiblySaveExists = true;
                    dialogText = ReportLanguage.CONFIRM_SKIP_FILTER_CHANGES_ON_EXIT_TEXT;
                }
                #endregion

                if (eventToPossiblySaveExists)
                {
                    if (!GuiTools.ShowYesNoDialog(dialogText, ""))
                    {
                        e.Cancel = true;
                        return;
                    }
                    CloseAllCrystalControlTabs();
                }
                else
                {
                    CloseAllCrystalControlTabs();
                }
            }
        }

        /// <summary>
        /// Saves the recent and favourite report lists after the window has closed. Both saves
        /// share one try block, so if saving the recent list throws, the favourites are not saved
        /// either; the error is only logged.
        /// </summary>
        private void MyMainWindow_Closed(object sender, EventArgs e)
        {
            if (!App.shuttingDownAfterException)
            {
                // normal shutdown
                try
                {
                    DbCache.LatestReports.SaveToDb();
                    DbCache.FavoriteReports.SaveToDb();
                }
                catch
                {
                    LogHandler.LogError(this, "MyMainWindow_Closed", "Failed to save latest reports");
                }
            }
            LogHandler.LogDebug(this, "MyMainWindow_Closed", "Main window is closed.");
        }

        private void menuItemExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void menuItemChangePwd_Click(object sender, RoutedEventArgs e)
        {
            DialogChangePwd change = new DialogChangePwd(this, this);
            change.ShowDialog();
        }

        private void menuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            DialogAbout about = new DialogAbout(this);
            about.ShowDialog();
        }

        private void menuItemOnlineHelp_Click(object sender, RoutedEventArgs e)
        {
            
            string OnlineHelpContentPageURL =  ReportUser.CurrentUser.OnlineHelpBaseUrl
                                              + keepMajorMinor(ReportUser.CurrentUser.AssemblyInfo.FileVersion)
                                              + "/" + ReportLanguage.GUI_LANG + "/report/";
                        
           
            System.Diagnostics.Process.Start(OnlineHelpContentPageURL);
        }

        private string keepMajorMinor(string version)
        {
            char[] delimiters = { '.' };
            string tempVersion;
            string[] verArray = version.Split(delimiters);
            tempVersion = verArray[0] + "." + verArray[1];
            
            return tempVersion.Replace("  ",string.Empty);
        }
        /// <summary>
        /// The dialog settings are static and shared with the other menu handlers, so each handler
        /// sets the title, file name, extension and filter again before showing it.
        /// </summary>
        private void menuItemOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog.Title = ReportLanguage.OPEN_REPORT_DIALOG_TEXT;
            OpenFileDialog.FileName = "";
            OpenFileDialog.DefaultExt = ".rpt";
            OpenFileDialog.Filter = ReportLanguage.RPT_FILE_DIALOG_FILTER_TEXT;

            // Value is read straight from the nullable result of ShowDialog, so the file is opened
            // only when the dialog returns true.
            if (OpenFileDialog.ShowDialog().Value)
            {
                string fileName = OpenFileDialog.FileName;
                ShowCrystalReportFromFile(fileName);
            }
        }

        /// <summary>
        /// Accepts two kinds of drop: plain file paths, each opened as a report, or a single file
        /// passed as a descriptor plus its contents, which is first written to the temp folder. Any
        /// exception in either path shows the not-a-valid-report error.
        /// </summary>
        private void MyMainWindow_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] fileNames = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                    foreach (var fileName in fileNames)
                    {
                        ShowCrystalReportFromFile(fileName);
                    }
                }
                else if (e.Data.GetDataPresent("FileGroupDescriptor"))
                {
                    // Only the first 512 bytes of the descriptor are read. The file name is taken
                    // as single-byte characters from a fixed offset up to the first zero byte, so
                    // only one file name is read from this format.
                    Stream s = (Stream) e.Data.GetData("FileGroupDescriptor");
                    Byte[] memBytes = new Byte[512];
                    s.Read(memBytes, 0, 512);
                    StringBuilder fileName = new StringBuilder("");
                    for (int i = 76; memBytes[i] != 0; i++)
                        fileName.Append(Convert.ToChar(memBytes[i]));
                    s.Close();

                    string path = System.IO.Path.GetTempPath();
                    // GetFileName keeps only the last part of the name, so the temp file is
                    // written directly in the temp folder; FileMode.Create overwrites an existing
                    // file with that name.
                    string temp = path + System.IO.Path.GetFileName(fileName.ToString());
                    MemoryStream mem =
                        (MemoryStream) e.Data.GetData("FileContents", true);
                    byte[] data = new Byte[mem.Length];
                    mem.Position = 0;
                    mem.Read(data, 0, (int) mem.Length);
                    FileStream fs = new FileStream(temp, FileMode.Create);
                    fs.Write(data, 0, data.Length);
                    fs.Close();

                    FileInfo finf = new System.IO.FileInfo(temp);
                    // The temp file is opened as a report and deleted right after
                    // ShowCrystalReportFromFile returns; a missing file shows an error naming the
                    // path instead.
                    if (finf.Exists) // Copy succesful
                    {
                        ShowCrystalReportFromFile(temp);
                        finf.Delete();
                    }
                    else // Copy failed, display Message Box...
                    {
                        MessageBox.Show(string.Format(ReportLanguage.ERROR_CREATING_TEMP_FILE_FMT, temp));
                    }
                }
            }
            catch
            {
                MessageBox.Show(ReportLanguage.OPEN_REPORT_NotAValidReport_TEXT, 
                    "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Imports a tailored report from XML. An import error stops here with a message. Otherwise
        /// the report is shown in the create dialog, and only a true result passes the dialog's
        /// report to the report list.
        /// </summary>
        private void menuItemImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog.Title = ReportLanguage.IMPORT_DIALOG_TITLE_TEXT;
            OpenFileDialog.FileName = "";
            OpenFileDialog.DefaultExt = ".xml";
            OpenFileDialog.Filter = ReportLanguage.XML_FILE_DIALOG_FILTER_TEXT;

            if (OpenFileDialog.ShowDialog().Value)
            {
                string fileName = OpenFileDialog.FileName;

                TailoredReport importTailoredReport = null;
                try
                {
                    importTailoredReport = TailoredReport.Import(fileName);
                }
                catch (Exception error)
                {
                    MessageBox.Show(string.Format(
                        ReportLanguage.ERROR_IMPORTING_REPORT_TEXT, error.Message), "",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                DialogCreateReport showReportAsPlainText = new DialogCreateReport(this, importTailoredReport, false, this);

                bool? createReportOK = showReportAsPlainText.ShowDialog();

                if (createReportOK == true)
                {
                    myCustomSelect.HandleImportedReport(showReportAsPlainText.Report);
                }
            }
        }

        /// <summary>
        /// Works on the selection in the report list panel. Nothing happens unless the selected
        /// item is a ReportItem that holds a TailoredReport, so other kinds of report cannot be
        /// exported.
        /// </summary>
        private void menuItemExport_Click(object sender, RoutedEventArgs e)
        {
            // Select a report, then choose Export
            ListView selectedReportCollection = null;
            selectedReportCollection = myCustomSelect.lvReports;

            if (selectedReportCollection.SelectedItem == null)
                return;

            if (selectedReportCollection.SelectedItem is ReportItem &&
                ((ReportItem) selectedReportCollection.SelectedItem).Item is TailoredReport)
            {
                TailoredReport exportTailoredReport =
                    ((ReportItem) selectedReportCollection.SelectedItem).Item as TailoredReport;

                SaveFileDialog.Title = ReportLanguage.EXPORT_DIALOG_TITLE_TEXT;
                // The proposed file name is the report's GuiName with ".xml" added.
                SaveFileDialog.FileName = exportTailoredReport.GuiName + ".xml";
                SaveFileDialog.DefaultExt = ".xml";
                SaveFileDialog.Filter = ReportLanguage.XML_FILE_DIALOG_FILTER_TEXT;

                if (SaveFileDialog.ShowDialog().Value)
                {
                    string fileName = SaveFileDialog.FileName;

                    try
                    {
                        exportTailoredReport.Export(fileName);
                    }
                    catch (Exception error)
                    {
                        MessageBox.Show(string.Format(ReportLanguage.ERROR_EXPORTING_REPORT_TEXT, error.Message), 
                                        "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a report file into a tailored report: the user name and file name are set on
        /// the static CustomReport before Parse. Parse errors are mapped to specific texts, other
        /// errors get a generic message, and the create dialog runs only after a parse without
        /// errors.
        /// </summary>
        private void menuItemConvertReport_Click(object sender, RoutedEventArgs e)
        {
            /**
             * 1) Open file dialog 
             * 2) Call CustomReport.Parse() and catch any parse exceptions
             * 3) Use CustomReport.Report property when created a tailored report
             *    from the stat report
             */

            OpenFileDialog.Title = ReportLanguage.CONVERT_STAT_REPORT_DIALOG_TITLE_TEXT;
            OpenFileDialog.FileName = "";
            OpenFileDialog.DefaultExt = ".rpt";
            OpenFileDialog.Filter = ReportLanguage.RPT_FILE_DIALOG_FILTER_TEXT;

            if (OpenFileDialog.ShowDialog().Value)
            {
                // Both static properties must be set before Parse, which reads them; a later
                // conversion overwrites them.
                CustomReport.UserName = ReportUser.CurrentUser.UserName;
                CustomReport.FileName = OpenFileDialog.FileName;

                try
                {
                    using (new BriraTor.CGCommon.WaitCursor())
                        CustomReport.Parse();
                }
                catch (CustomReport.ParseException error)
                {
                    MessageBox.Show(StatToolsReportReturnStatusText.MapToText(error), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                catch (Exception error)
                {
                    MessageBox.Show(string.Format(ReportLanguage.ERROR_CONVERTING_REPORT_TEXT, error.Message), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                DialogCreateReport showReportAsPlainText = new DialogCreateReport(this, CustomReport.Report, false, this);
                bool? createOK = showReportAsPlainText.ShowDialog();
                if (createOK == true)
                {
                    myCustomSelect.HandleImportedReport(showReportAsPlainText.Report);
                }
            }
        }

        /// <summary>
        /// Converts a filter file through the static StatTools.CustomFilter, with the same error
        /// handling as the report conversion. On success the parsed filter goes to a save dialog
        /// together with its NumericTermIgnored flag.
        /// </summary>
        private void menuItemConvertFilter_Click(object sender, RoutedEventArgs e)
        {
            /**
             * 1) Open file dialog 
             * 2) Call CustomFilter.Parse() and catch any parse exceptions
             */
            
            OpenFileDialog.Title = ReportLanguage.CONVERT_STAT_FILTER_DIALOG_TITLE_TEXT;
            OpenFileDialog.FileName = "";
            OpenFileDialog.DefaultExt = ".ftr";
            OpenFileDialog.Filter = ReportLanguage.FTR_FILE_DIALOG_FILTER_TEXT;

            if (OpenFileDialog.ShowDialog().Value)
            {
                StatTools.CustomFilter.FileName = OpenFileDialog.FileName;
                   
                try
                {
                    using (new BriraTor.CGCommon.WaitCursor())
                        StatTools.CustomFilter.Parse();
                }
                catch (StatTools.CustomFilter.ParseException error)
                {
                    MessageBox.Show(StatToolsFilterReturnStatusText.MapToText(error), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                catch (Exception error)
                {
                    MessageBox.Show(string.Format(ReportLanguage.ERROR_CONVERTING_FILTER_TEXT, error.Message), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                DialogSaveFilter saveFilter = new DialogSaveFilter(StatTools.CustomFilter.Filter, StatTools.CustomFilter.NumericTermIgnored, this);
                saveFilter.ShowDialog();
            }
        }

        private void MenuItemPublish_Click(object sender, RoutedEventArgs e)
        {
            // Publish and schedule log open as modal dialogs; Schedule switches the shared
            // workspace tab instead of opening a dialog.
            PublishWindow publishWP = new PublishWindow(this, null);
            publishWP.ShowDialog();
        }

        private void MenuItemSchedule_Click(object sender, RoutedEventArgs e)
        {
            SelectScheduleWorkspace();
        }

        private void MenuItemScheduleLog_Click(object sender, RoutedEventArgs e)
        {
            ScheduleLogWindow scheduleLogWin = new ScheduleLogWindow(this, null);
            scheduleLogWin.ShowDialog();
        }




        /// <summary>
        /// Edits the docking context menu before it opens. It removes the last three entries when
        /// the third from the end is a separator, removes the entry whose command target is the
        /// hidden "noname" workspace tab, and removes the first "Float" entry. The first two
        /// removals shift later indexes, so they run before the Float search.
        /// </summary>
        private void dockSite1_WindowContextMenu(object sender, DockingWindowContextMenuEventArgs e)
        {
            int count = e.ContextMenu.Items.Count;
            if (count > 3 && e.ContextMenu.Items[count - 3] is Separator)
            {
                e.ContextMenu.Items.RemoveAt(count - 3);
                e.ContextMenu.Items.RemoveAt(count - 3);
                e.ContextMenu.Items.RemoveAt(count - 3);
            }

            for (var i = 0; i < e.ContextMenu.Items.Count; i++)
            {
                // Stops after the first match, so at most one entry for the hidden workspace tab
                // is removed.
                if (e.ContextMenu.Items[i] is MenuItem && ((MenuItem)e.ContextMenu.Items[i]).CommandTarget is DocumentWindow && ((DocumentWindow)((MenuItem)e.ContextMenu.Items[i]).CommandTarget).Title == "noname")
                {
                    e.ContextMenu.Items.RemoveAt(i);
                    break;
                }
            }
            
            // Remove 'Float' alternative from context menu on Document Windows and Tool Windows,
            // since floating is not supported in this application.
            for (var i = 0; i < e.ContextMenu.Items.Count; i++)
            {
                if (e.ContextMenu.Items[i] is MenuItem)
                {
                    var header = ((MenuItem)e.ContextMenu.Items[i]).Header;
                    // The header is compared as plain text, so only an entry whose header string
                    // is exactly "Float" is removed.
                    if (header.ToString() == "Float")
                    {
                        e.ContextMenu.Items.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        #endregion
    }
}
