/*
 * Lists standard reports, tailored reports and statistics collections from DbCache in one
 * ListView, lets the user narrow them with combo boxes, shortcut radio buttons and an unpublished
 * checkbox, and drives the main window when an item is selected, created, copied, modified or
 * deleted. Items live in an ObservableCollection wrapped by a ListCollectionView whose Filter,
 * IsActiveInReports, runs the CheckSelection overloads against the current* filter fields. Each
 * filter handler stores its new value and then calls UpdateReports, which refreshes the view, the
 * count text and which controls are enabled. A list selection goes through SelectReport, which can
 * ask the user to confirm leaving unsaved workspace changes; if the user declines, the old
 * selection is restored under skipNextSelectionChangedEvent. SetCurrentReport keeps currentReport
 * and the list selection in step and raises the static CustomSelectChanged event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using BriraTor.ReportLib;
using static BriraTor.ReportLib.DbPort;
using System.Collections.ObjectModel;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
    public partial class CustomSelect : UserControl
    {
        // main gui reference
        private MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;

        // service
        private Report currentReport = null;

        // used in listview filtering
        Nullable<AreaType> currentArea = null;
        /// <summary>
        /// Media and direction are always set together by cbMedia_SelectionChanged, and both null
        /// means no media filter.
        /// </summary>
        Nullable<Media> currentMedia = null;
        Nullable<Direction> currentDirection = null;
        Nullable<StatisticsPerspective> currentPerspective = null;
        /// <summary>
        /// ReportType.report counts as "all reports" in CheckSelectionReportType, while collections
        /// pass only in statCollection mode, so at start only reports are listed.
        /// </summary>
        Nullable<GuiTools.ReportType> currentReportType = GuiTools.ReportType.report;
        /// <summary>
        /// The standard shortcut lets every report through CheckSelectionShortcut.
        /// </summary>
        GuiTools.ReportShortCut currentShortcut = GuiTools.ReportShortCut.standard;

        // used for ListView binding and sorting.
        private ObservableCollection<ReportOrStatCollection> currentReportList
            = new ObservableCollection<ReportOrStatCollection>();
        /// <summary>
        /// The ListView binds to this view through DataContext, and its Filter is
        /// IsActiveInReports, so each Refresh checks every item again against the current filter
        /// fields.
        /// </summary>
        private ListCollectionView viewReportList;
        /// <summary>
        /// Set just before lvReports_SelectionChanged puts back the previous item, so the
        /// SelectionChanged raised by that reassignment is ignored instead of prompting the user a
        /// second time.
        /// </summary>
        private bool skipNextSelectionChangedEvent = false;

        /// <summary>
        /// Static, so subscribers get changes from any instance; HandleChanged raises it only when
        /// SetCurrentReport really replaces currentReport.
        /// </summary>
        public static event EventHandler<EventArgs> CustomSelectChanged;


        /// <summary>
        /// The setter goes through SetCurrentReport, so assigning a report also selects it in the
        /// list and raises CustomSelectChanged.
        /// </summary>
        public Report CurrentReport
        {
            get
            {
                return currentReport;
            }
            set
            {
                SetCurrentReport(value);
            }
        }


        /////////////////////////////////////////////
        ///////////          INIT         ///////////
        /////////////////////////////////////////////

        public CustomSelect()
        {
            // Must run first, because InitReports and UpdateReports use named controls such as
            // lvReports and txtReportCount.
            this.InitializeComponent();
            InitReports();
            UpdateReports();

            // Resizing recomputes the list panel size and crops item names in
            // CustomSelect_SizeChanged.
            this.SizeChanged += new SizeChangedEventHandler(CustomSelect_SizeChanged);
        }


        /////////////////////////////////////////////
        ///////////        ELEMENTS       ///////////
        /////////////////////////////////////////////
        ///
        #region selection_filtering

        public bool CheckSelection(ReportOrStatCollection rptColl)
        {
            // Picks the overload by runtime type; any other type, and null (for which both is
            // checks fail), gives false, so such items stay hidden.
            if (rptColl is ReportItem)
                return CheckSelection((rptColl as ReportItem).Item);
            else if (rptColl is StatCollectionItem)
                return CheckSelection((rptColl as StatCollectionItem).Item);

            return false;
        }

        /// <summary>
        /// A report must pass all six checks, and evaluation stops at the first failure, so the
        /// favourites/latest lookups in CheckSelectionShortcut run only for reports that passed
        /// every earlier check.
        /// </summary>
        public bool CheckSelection(Report report)
        {
            if (!CheckSelectionArea(report))
                return false;
            if (!CheckSelectionMedia(report))
                return false;
            if (!CheckSelectionStatPerspective(report))
                return false;
            if (!CheckSelectionReportType(report))
                return false;
            if (!CheckSelectionPublished(report))
                return false;
            if (!CheckSelectionShortcut(report))
                return false;

            return true;
        }

        /// <summary>
        /// Collections face the area, media, perspective and type checks plus
        /// SupportsTailoredReports; the published and shortcut filters do not apply to them.
        /// </summary>
        public bool CheckSelection(StatCollection collection)
        {
            if (!CheckSelectionArea(collection))
                return false;
            if (!CheckSelectionMedia(collection))
                return false;
            if (!CheckSelectionStatPerspective(collection))
                return false;
            if (!CheckSelectionReportType(collection))
                return false;
            if (!collection.SupportsTailoredReports)
                return false;

            return true;
        }


        /// <summary>
        /// Handles selection via combo box, areaType
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public bool CheckSelectionArea(Report report)
        {
            bool isOrgArea = report.StatCollection.OrgAreaCollection;
            // No area selected means every report passes.
            if (!currentArea.HasValue)
                return true;

            // Example: with currentArea = subArea and an org-area collection (isOrgArea true),
            // neither branch matches and the report is hidden.
            if ((currentArea == AreaType.orgArea) && (isOrgArea))
                return true;

            if ((currentArea == AreaType.subArea) && (!isOrgArea))
                return true;

            return false;
        }

        /// <summary>
        /// Handles selection via combo box, call, mail, chat
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public bool CheckSelectionMedia(Report report)
        {
            // Both null means "all" media; the two are always set together, so this is the only
            // unfiltered case.
            if (!currentMedia.HasValue && !currentDirection.HasValue)
                return true;

            foreach (ReportMedia rptMedia in report.Media)
            {
                // Nullable comparisons need an exact pair: a filter of call/outgoing passes a
                // report whose Media contains (call, outgoing), but not one that holds only (call,
                // incoming).
                if (rptMedia.Media == currentMedia && rptMedia.Direction == currentDirection)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Handles selection via combo box
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public bool CheckSelectionStatPerspective(Report report)
        {
            // Null perspective means no perspective filter.
            if (!currentPerspective.HasValue)
                return true;

            if ((currentPerspective == report.StatCollection.StatPerspective))
                return true;

            return false;
        }

        public bool CheckSelectionPublished(Report report)
        {
            // IsChecked is bool?, so comparing with true treats the indeterminate state as
            // unchecked; a checked box shows reports whatever their published flag.
            if (chkShowUnpublished.IsChecked == true)
                return true;

            // Personal (non-global) tailored reports are shown even when not published.
            if (report is TailoredReport && !((TailoredReport)report).Global)
                return true;

            return report.Published;
        }

        /// <summary>
        /// Handles selection via combo box
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        public bool CheckSelectionReportType(Report report)
        {
            // ReportType.report lets every report kind through; in statCollection mode every
            // report falls through to false, so only collections remain.
            if (currentReportType == GuiTools.ReportType.report)
                return true;
            if ((report is StandardReport) && currentReportType == GuiTools.ReportType.standardReport)
                return true;
            // In global mode a tailored report gets its answer here from its Global flag and never
            // reaches the later checks.
            if ((report is TailoredReport) && currentReportType == GuiTools.ReportType.tailoredGlobalReport)
                return ((report as TailoredReport).Global == true);
            if ((report is TailoredReport) && currentReportType == GuiTools.ReportType.tailoredPersonalReport)
                return ((report as TailoredReport).Global == false);
            // Example: a StandardReport while tailoredGlobalReport is selected ends here and is
            // hidden.
            return false;
        }

        /// <summary>
        /// Same rule as the Report overload, but it reads the collection's own OrgAreaCollection
        /// flag.
        /// </summary>
        public bool CheckSelectionArea(StatCollection collection)
        {
            bool isOrgArea = collection.OrgAreaCollection;
            if (!currentArea.HasValue)
                return true;


            if ((currentArea == AreaType.orgArea) && (isOrgArea))
                return true;

            if ((currentArea == AreaType.subArea) && (!isOrgArea))
                return true;

            return false;
        }

        /// <summary>
        /// Same exact media/direction pair match as the Report overload, against the collection's
        /// Media list.
        /// </summary>
        public bool CheckSelectionMedia(StatCollection collection)
        {
            if (!currentMedia.HasValue && !currentDirection.HasValue)
                return true;

            foreach (ReportMedia rptMedia in collection.Media)
            {
                if (rptMedia.Media == currentMedia && rptMedia.Direction == currentDirection)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the collection's own StatPerspective, where reports use their StatCollection's.
        /// </summary>
        public bool CheckSelectionStatPerspective(StatCollection collection)
        {
            if (!currentPerspective.HasValue)
                return true;

            if ((currentPerspective == collection.StatPerspective))
                return true;

            return false;
        }

        /// <summary>
        /// Collections are listed only in stat_collection mode, so they never appear next to
        /// reports.
        /// </summary>
        public bool CheckSelectionReportType(StatCollection collection)
        {
            if (currentReportType == GuiTools.ReportType.statCollection)
                return true;

            return false;
        }

        /// <summary>
        /// Three outcomes: standard passes all, favorites asks FavoriteReports, and any other
        /// shortcut value (latest) asks LatestReports.
        /// </summary>
        public bool CheckSelectionShortcut(Report report)
        {
             // all reports
            if (currentShortcut == GuiTools.ReportShortCut.standard)
            {
                return true;
            }
            else
            {
                // favorite reports
                if (currentShortcut == GuiTools.ReportShortCut.favorites)
                {
                    // Shows only reports stored as favourites through cbFavorite_Checked.
                    return DbCache.FavoriteReports.IsFavoriteReport(report);
                }
                // latest viewed reports
                else
                {
                    // Shows only reports recorded by DoModifyReport, DoCreateReport or
                    // DoCopyReport.
                    return DbCache.LatestReports.IsLatestReport(report);
                }
            }
        }


        /// <summary>
        /// Main selection check
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsActiveInReports(object value)
        {
            // Filter callback for viewReportList, called with each item of currentReportList; the
            // as-cast gives null for other types, which CheckSelection rejects.
            return CheckSelection(value as ReportOrStatCollection);
        }

        /// <summary>
        /// Update view
        /// </summary>
        public void UpdateReports()
        {
            // Returns early when called before the list control exists.
            if (lvReports == null)
                return;

            // While the modify workspace is selected the view is not refreshed, so the list keeps
            // its current filtered content until it is next refreshed.
            if (viewReportList != null && !mainWindow.IsModifyWorkspaceSelected())
            {
                viewReportList.Refresh();
            }

            // ListCollectionView.Count counts only items that pass the Filter, so the text reports
            // visible matches, not all loaded items.
            int reportCount = viewReportList.Count;
            txtReportCount.Text = CreateItemCountString(reportCount);

            if (reportCount < 1)
            {
                VisualiseNoReportsToShow();
            }

            // further due checks
            EvaluateContent();
        }


        /// <summary>
        /// Handles view switching to statCollection
        /// </summary>
        public void EvaluateContent()
        {
            // FindName finds the combo entry named stat_collection, the one that switches the list
            // to collections.
            ComboBoxItem selection = (ComboBoxItem)cbReportType.FindName("stat_collection");
            // Shortcuts affect only reports, since the collection overload of CheckSelection
            // ignores currentShortcut, so they are disabled in collection mode.
            if (currentReportType == GuiTools.ReportType.statCollection)
            {
                rbStandardShortcut.IsEnabled = false;
                rbFavoritesShortcut.IsEnabled = false;
                rbLatestShortcut.IsEnabled = false;
            }
            else
            {
                rbStandardShortcut.IsEnabled = true;
                rbFavoritesShortcut.IsEnabled = true;
                rbLatestShortcut.IsEnabled = true;
            }


            // Collection mode cannot be picked while a favourites or latest shortcut is active or
            // while the schedule workspace is selected.
            if (rbFavoritesShortcut.IsChecked == true
                || rbLatestShortcut.IsChecked == true
                || mainWindow.IsScheduleWorkspaceSelected())
            {
                selection.IsEnabled = false;
            }
                
            else
                selection.IsEnabled = true;
        }


        #endregion

        private void InitReports()
        {
            // The Filter is set and the view bound before any item is added, so the ListView never
            // shows the unfiltered list.
            viewReportList = new ListCollectionView(currentReportList);
            viewReportList.Filter = IsActiveInReports;
            lvReports.DataContext = viewReportList;

            // Emptied before loading so the three groups below are the only content.
            currentReportList.Clear();

            List<StandardReport> stdRpts = DbCache.AllStdReports;
            foreach (Report stdReport in stdRpts)
            {
                currentReportList.Add(new ReportItem(stdReport));
            }

            List<TailoredReport> tailoredRpts = DbCache.AllTailoredReports;
            foreach (Report tailoredReport in tailoredRpts)
            {
                currentReportList.Add(new ReportItem(tailoredReport));
            }

            List<StatCollection> collections = DbCache.AllCollections;
            foreach (StatCollection collection in collections)
            {
                currentReportList.Add(new StatCollectionItem(collection));
            }

            // Sorted once after all three groups are added, so the display order comes from Sort,
            // not from load order.
            currentReportList.Sort();

            // Applies the filter and updates the count for the newly loaded items.
            UpdateReports();
        }

        /// <summary>
        /// A new item is sorted into place and the view refreshed so that the current filters apply
        /// to it at once.
        /// </summary>
        private void AddToReports(ReportItem rptItem)
        {
            currentReportList.Add(rptItem);
            currentReportList.Sort();
            UpdateReports();
        }

        private void RemoveFromReports(ReportItem rptItem)
        {
            // Removal goes through the collection's equality test for the given item; the refresh
            // that follows updates the count.
            currentReportList.Remove(rptItem);
            UpdateReports();
        }

        /// <summary>
        /// Updates buttons on report selection
        /// </summary>
        private void UpdateButtons()
        {
            // Returns early when called before the list control exists.
            if (lvReports == null)
                return;

            ReportOrStatCollection selected = null;
            if (lvReports.SelectedItem != null)
                selected = (ReportOrStatCollection)lvReports.SelectedItem;

            // Everything is disabled first, so no selection, or a selection that matches no branch
            // below, leaves all of these off.
            btnDeleteReport.IsEnabled = false;
            btnCopyReport.IsEnabled = false;
            btnModifyReport.IsEnabled = false;
            btnCreateReport.IsEnabled = false;
            cbFavorite.IsEnabled = false;
           
            // standard report is selected
            if (selected != null && selected.IsStandardReport())
            {
                // Standard reports can only be marked as favourites; copy, modify and delete stay
                // disabled.
                cbFavorite.IsEnabled = true;
            }
            // tailored report is selected
            else if (selected != null && selected.IsTailoredReport())
            {
                // A tailored report that is not Global is personal.
                bool isPersonal = !selected.GetTailoredReport().Global;
                bool isBuiltin = selected.GetTailoredReport().Builtin;
                // Asks DbCache.AccessFunctions for the own right on the "statReport" function.
                bool hasStatReportRights = DbCache.AccessFunctions.HasAccessFunction(
                    AccessRight.own,
                    "statReport");

                // no delete/modify rights
                if (((!isPersonal) && (!hasStatReportRights)) || isBuiltin)
                {
                    // Example: a global, non-builtin report with a user lacking the right ends
                    // here; a personal non-builtin report is editable without it; a builtin report
                    // is never editable.
                    btnDeleteReport.IsEnabled = false;
                    btnModifyReport.IsEnabled = false;
                }
                else
                {
                    btnDeleteReport.IsEnabled = true;
                    btnModifyReport.IsEnabled = true;
                }

                

                // Copying is allowed for any tailored report, builtin ones included.
                btnCopyReport.IsEnabled = true;
                btnCreateReport.IsEnabled = false;
                cbFavorite.IsEnabled = true;
            }
            // statistics collection is selected
            else if (selected != null && selected.IsStatCollection())
            {
                btnDeleteReport.IsEnabled = false;
                btnCopyReport.IsEnabled = false;
                btnModifyReport.IsEnabled = false;
                // A collection only lets a new report be created from it.
                btnCreateReport.IsEnabled = true;
                cbFavorite.IsEnabled = false;
            }


            // toplevel menu is enabled if user is currently working on a tailored report
            if (selected != null && selected.IsTailoredReport())
                mainWindow.menuItemExport.IsEnabled = true;
            else
                mainWindow.menuItemExport.IsEnabled = false;
        }

        /// <summary>
        /// Order: the main window drops its selection, the buttons are updated from the list
        /// selection, and SetCurrentReport(null) raises CustomSelectChanged only if a report was
        /// current.
        /// </summary>
        public void DeselectReport()
        {
            mainWindow.DeselectReport();
            UpdateButtons();
            SetCurrentReport(null);
        }

        private bool SelectReport(ReportOrStatCollection rptStatColl)
        {
            // With unsaved workspace changes the user must confirm; a "no" returns false, and
            // lvReports_SelectionChanged then puts the old selection back.
            if (mainWindow.HasWorkspaceChanged() && !GuiTools.ShowYesNoDialog(ReportLanguage.CONFIRM_SKIP_CHANGED_REPORT_DIALOG_TEXT))
            {
                return false;
            }

            // Preview and filter panels follow the new item before the workspace is cleared.
            mainWindow.SelectReportInPreview(rptStatColl);
            mainWindow.SelectReportInFilter(rptStatColl);

            // The schedule workspace keeps its own report selection.
            if (!mainWindow.IsScheduleWorkspaceSelected())
            {
                mainWindow.DeselectReportInWorkspace();
            }
            
            UpdateButtons();
            // GetReport can return null (checked below), which clears currentReport.
            SetCurrentReport(rptStatColl.GetReport());

            if (rptStatColl.GetReport() != null)
            {
                // currentReport must be set first: changing IsChecked fires cbFavorite_Checked or
                // _Unchecked, which write the same state back to FavoriteReports for
                // currentReport.
                cbFavorite.IsChecked = DbCache.FavoriteReports.IsFavoriteReport(currentReport);
            }
            else
            {
                cbFavorite.IsChecked = false;
            }

            return true;
        }

        private bool SelectReportInPicker(ReportItem rptItem)
        {
            // Items holds only the filtered view, so a hidden item is missing here and the filters
            // are reset to reveal it.
            if (!lvReports.Items.Contains(rptItem))
            {
                if (!rptItem.Item.Published)
                {
                    chkShowUnpublished.IsChecked = true;
                }
                
                // Each combo moves to its first entry; every change fires its SelectionChanged
                // handler, which refreshes the list again.
                cbAreaType.SelectedIndex = 0;
                cbPerspective.SelectedIndex = 0;
                cbMedia.SelectedIndex = 0;
                cbReportType.SelectedIndex = 0;
                rbStandardShortcut.IsChecked = true;
                UpdateReports();
            }

            // Checked again because the filters may still hide the item, in which case nothing is
            // selected and false is returned.
            if (lvReports.Items.Contains(rptItem))
            {
                // Setting SelectedItem raises lvReports_SelectionChanged, which runs SelectReport
                // for this item.
                lvReports.SelectedItem = rptItem;
                lvReports.ScrollIntoView(lvReports.SelectedItem);
                return true;
            }
            return false;
             
        }

        /// <summary>
        /// Matches by Id rather than by reference, so a different Report object with the same Id
        /// still finds its list entry; only ReportItems are compared and the first match wins.
        /// </summary>
        private bool SelectReportInPicker(Report report)
        {
            foreach (ReportOrStatCollection rptColl in currentReportList)
            {
                if (rptColl is ReportItem && (rptColl as ReportItem).Item.Id == report.Id)
                {
                    return SelectReportInPicker(rptColl as ReportItem);
                }
            }
            return false;
        }

        /////////////////////////////////////////////
        ///////////         BUTTONS       ///////////
        /////////////////////////////////////////////

        private void DoModifyReport(ReportOrStatCollection rptStatColl)
        {
            // The workspace is switched before the item is pushed into preview, filter and
            // workspace.
            this.mainWindow.SelectModifyWorkspace();
            this.mainWindow.SelectReportInPreview(rptStatColl);
            this.mainWindow.SelectReportInFilter(rptStatColl);
            this.mainWindow.SelectReportInWorkspace(rptStatColl);

            // Recorded in the latest list that the latest shortcut reads.
            DbCache.LatestReports.Add(rptStatColl.GetReport());
            UpdateButtons();
        }


        private void DoCreateReport(ReportOrStatCollection rptStatColl)
        {
            // Only collections can seed a new report; other items are ignored.
            if (rptStatColl.IsStatCollection())
            {
                StatCollection collection = rptStatColl.GetStatCollection();
                DialogCreateReport createReport = new DialogCreateReport(mainWindow, collection, mainWindow);

                // ShowDialog returns bool?, so a cancelled or null result skips creating the
                // report.
                if (createReport.ShowDialog() == true)
                {
                    // Passing true adds the report and selects it in the list (resetting filters
                    // if needed), then DoModifyReport opens it for editing.
                    ReportItem newItem = AddReport(createReport.Report, true);
                    DbCache.LatestReports.Add(createReport.Report);
                    DoModifyReport(newItem);
                }
            }
        }

        private void DoCopyReport(ReportOrStatCollection rptStatColl)
        {
            if (rptStatColl.IsTailoredReport())
            {
                TailoredReport rptToCopy = rptStatColl.GetTailoredReport();
                DialogCreateReport createReport = new DialogCreateReport(mainWindow, rptToCopy, true, mainWindow);
                // The main window is dimmed while the dialog is open and restored afterwards
                // whatever the result.
                mainWindow.Opacity = GuiTools.DialogOpacityOff;

                if (createReport.ShowDialog() == true)
                {
                    ReportItem newItem = AddReport(createReport.Report, true);
                    DbCache.LatestReports.Add(createReport.Report);
                    DoModifyReport(newItem);
                }

                mainWindow.Opacity = GuiTools.DialogOpacityOn;
            }
        }

        private void DoDeleteReport(ReportOrStatCollection rptStatColl)
        {
            TailoredReport tlReport = rptStatColl.GetTailoredReport();

            if (!rptStatColl.IsTailoredReport())
                return;

            // The confirmation text includes the report's GuiName; a "no" leaves everything as it
            // is.
            if (!GuiTools.ShowYesNoDialog(string.Format(ReportLanguage.CONFIRM_DELETE_REPORT_DIALOG_FMT, tlReport.GuiName)))
                return;

            try
            {
                // Deleted in storage first; only if that succeeds are the selection, the list
                // entry and its favourites/latest entries removed.
                tlReport.DeleteAndSave(null);
                DeselectReport();
                RemoveFromReports(rptStatColl as ReportItem);
                DbCache.LatestReports.Remove(tlReport);
                DbCache.FavoriteReports.Remove(tlReport);
                UpdateReports();
            }
            catch (StoredProcedureException spEx)
            {
                // A StoredProcedureException is mapped to readable text and shown, leaving the
                // list unchanged; other exceptions propagate.
                string msg = string.Format(ReportLanguage.ERROR_DELETING_REPORT_FMT, StoredProcedureReturnStatusText.MapToText(spEx));
                MessageBox.Show(msg, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Wraps the report, inserts it sorted and refreshes, without selecting it.
        /// </summary>
        private ReportItem AddReport(Report report)
        {
            ReportItem repItem = new ReportItem(report);
            AddToReports(repItem);
            return repItem;
        }

        private ReportItem AddReport(Report report, bool doSelectReport)
        {
            ReportItem repItem = AddReport(report);

            // Selecting can reset filters if the new item would otherwise be hidden (see
            // SelectReportInPicker).
            if (doSelectReport)
                SelectReportInPicker(repItem);
            return repItem;
        }

        /// <summary>
        /// Import path: add the report, select it (revealing it if needed), then open it in the
        /// modify workspace.
        /// </summary>
        public void HandleImportedReport(Report report)
        {
            ReportItem repItem = AddReport(report);
            SelectReportInPicker(repItem);
            DoModifyReport(repItem);
        }

        private void HandleChanged()
        {
            CustomSelectChanged(this, new EventArgs());
        }

        private void SetCurrentReport(Report report)
        {
            // Reference equality guard: setting the same report again neither reselects nor raises
            // the event, which also ends the loop of picker selection, SelectReport and
            // SetCurrentReport.
            if (currentReport == report)
                return;

            currentReport = report;

            // Keeps the list selection in step; a null report leaves the list selection as it is.
            if (report != null)
                SelectReportInPicker(report);

            HandleChanged();
        }

        /// <summary>
        /// Both values are stored before the single refresh, so the media check never sees a mixed
        /// pair.
        /// </summary>
        private void SetCurrentMedia(Nullable<Media> media, Nullable<Direction> dir)
        {
            currentMedia = media;
            currentDirection = dir;
            UpdateReports();
        }

        /// <summary>
        /// Stores the type and refreshes; the shortcut and collection controls are updated by
        /// EvaluateContent inside UpdateReports.
        /// </summary>
        private void SetCurrentReportType(GuiTools.ReportType type)
        {
            currentReportType = type;
            UpdateReports();
        }

        private void CropTextInListViewToFitControl()
        {
            // Horizontal space taken by the two panels' margins, which text cannot use.
            double listViewWidthWithoutText = lvReportsDockPanel.Margin.Left + lvReportsDockPanel.Margin.Right
                + dockPanel.Margin.Left + dockPanel.Margin.Right;
            int itemWidthCorrection = 2;
            // MaxWidth is normally set by CustomSelect_SizeChanged; the larger of MaxWidth and
            // MinWidth is used so a small MaxWidth cannot shrink the space below MinWidth.
            double controlWidth = dockPanel.MaxWidth > dockPanel.MinWidth ? dockPanel.MaxWidth : dockPanel.MinWidth;

            // Example: control width 272, margins 10 and correction 2 give 260; with
            // fontCorrection 35 a name must measure under 225 pixels.
            double avaliableWidth = controlWidth - listViewWidthWithoutText - itemWidthCorrection;

            // set croppable strings
            if (lvReports.DataContext != null)
            {
                for (int i = 0; i < lvReports.Items.Count; i++)
                {
                    string currentName = ((ReportOrStatCollection)lvReports.Items[i]).GuiName;
                    int fontCorrection = 35;

                    ((ReportOrStatCollection)lvReports.Items[i]).UpdateCroppableStringSize(text =>
                    {
                        // Predicate given to UpdateCroppableStringSize: true when the text,
                        // measured in the list's current font, fits the available width.
                        return GuiTools.MeasureTextSizeInPixels(
                        text,
                        lvReports.FontFamily,
                        lvReports.FontStyle,
                        lvReports.FontWeight,
                        lvReports.FontStretch,
                        lvReports.FontSize).Width < avaliableWidth - fontCorrection;
                    });

                    // The list is refreshed only when cropping actually changed an item's
                    // displayed name.
                    if (((ReportOrStatCollection)lvReports.Items[i]).GuiName != currentName)
                    {
                        lvReports.Items.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Example: 0 gives the "no matching" text, 1 the singular text, 7 the plural format filled
        /// with "7".
        /// </summary>
        private string CreateItemCountString(int n)
        {
            if (n < 1)
                return ReportLanguage.NO_MATCHING_REPORTS_TEXT;
            if (n == 1)
                return ReportLanguage.MATCHING_REPORT_ONE_TEXT;
            
            return string.Format(ReportLanguage.MATCHING_REPORT_MANY_FMT, n.ToString());
        }

        private void VisualiseNoReportsToShow()
        {
        }

        private void cbFavorite_Checked(object sender, RoutedEventArgs e)
        {
            // Adds currentReport; UpdateButtons enables cbFavorite only while a report is
            // selected.
            BriraTor.ReportLib.DbPort.DbCache.FavoriteReports.Add(currentReport);
            FocusSelectedReport();
        }

        private void cbFavorite_Unchecked(object sender, RoutedEventArgs e)
        {
            // Removes currentReport from the favourites; the favorites shortcut then hides it on
            // the next refresh.
            BriraTor.ReportLib.DbPort.DbCache.FavoriteReports.Remove(currentReport);
            FocusSelectedReport();
        }



        /// <summary>
        /// Builds the tooltip when it opens, from the content of the hovered ListViewItem.
        /// </summary>
        private void HandleReportToolTip(object sender, ToolTipEventArgs e)
        {
            string text = "";
            if (e.Source is ListViewItem)
            {
                ListViewItem listViewItem = (e.Source as ListViewItem);
                if (listViewItem.Content is StatCollectionItem)
                {
                    text = (listViewItem.Content as StatCollectionItem).Item.GuiName;
                }
                else if (listViewItem.Content is ReportItem)
                {
                    Report report = (listViewItem.Content as ReportItem).Item;
               
                    if (report is StandardReport)
                    {
                        text = report.GuiName;
                    }

                    if (report is TailoredReport)
                    {
                        // Incomplete tailored reports get the hint format around their name
                        // instead of the plain name.
                        if (!(report as TailoredReport).Complete)
                        {
                            text = string.Format(ReportLanguage.REPORT_NOT_COMPLETE_HINT_FMT, report.GuiName);
                        }
                        else
                        {
                            if ((report as TailoredReport).Global)
                            {
                                text = report.GuiName;
                            }
                            else
                            {
                                text = report.GuiName;
                            }
                        }
                    }
                }
                // Assigned only when the source is a ListViewItem; content that is neither item
                // type gets an empty tooltip.
                listViewItem.ToolTip = text;
            }
        }

        private void CustomSelect_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Adds up the heights of every dockPanel child except the list panel, to find what the
            // list may use.
            double maxHeight = 0;
            foreach (FrameworkElement child in dockPanel.Children)
            {
                if (child.Name != "lvReportsDockPanel")
                {
                    maxHeight += child.RenderSize.Height;
                }
            }
            
            // take all available space
            double minHeight = btnDeleteReport.RenderSize.Height + 33;
            int marginSpace = 32;
            // Example: control height 600 with 200 taken by other children gives 600 − (200 + 32)
            // = 368, but never less than the button height plus 33.
            double listViewMaxHeight = this.RenderSize.Height - (maxHeight + marginSpace);
            lvReportsDockPanel.MaxHeight = listViewMaxHeight < minHeight ? minHeight : listViewMaxHeight;
            
            
            // flex width
            // reduce width minus margin on scrollbar (if any)
            int horizontalSpace = 28;
            // Example: width 300 gives 272; width 40 gives 12, which is raised to the floor of 20.
            double width = this.RenderSize.Width - horizontalSpace;
            width = width < 20 ? 20 : width;

            dockPanel.MaxWidth = width;


            // Runs after MaxWidth is set, since cropping reads dockPanel.MaxWidth.
            CropTextInListViewToFitControl();
        }

        #region custom_selection

        /// <summary>
        /// Each shortcut handler acts only when the state really changes, so re-checking the same
        /// button does not refresh.
        /// </summary>
        private void rbStandardShortcut_Checked(object sender, RoutedEventArgs e)
        {
            GuiTools.ReportShortCut newState = GuiTools.ReportShortCut.standard;
            if (currentShortcut != newState)
            {
                currentShortcut = newState;
                UpdateReports();
            }
        }

        private void rbFavoritesShortcut_Checked(object sender, RoutedEventArgs e)
        {
            GuiTools.ReportShortCut newState = GuiTools.ReportShortCut.favorites;
            if (currentShortcut != newState)
            {
                currentShortcut = newState;
                UpdateReports();
            }
        }

        private void rbLatestShortcut_Checked(object sender, RoutedEventArgs e)
        {
            GuiTools.ReportShortCut newState = GuiTools.ReportShortCut.latest;
            if (currentShortcut != newState)
            {
                currentShortcut = newState;
                UpdateReports();
            }
        }

        /// <summary>
        /// Handles selection of statistics perspective.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbPerspective_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Events with nothing deselected, such as the first selection while the control loads,
            // are ignored so the initial filter fields are kept.
            if (e.RemovedItems.Count < 1)
                return;

            ComboBoxItem selctedItem = (ComboBoxItem)cbPerspective.SelectedItem;
            // The Tag string picks the perspective; any unknown tag clears the perspective filter.
            string type = (string)selctedItem.Tag;

            if (type == "agent")
            {
                currentPerspective = StatisticsPerspective.agent;
            }
            else if (type == "campaign")
            {
                currentPerspective = StatisticsPerspective.campaign;
            }
            else if (type == "outcome")
            {
                currentPerspective = StatisticsPerspective.outcome;
            }
            else if (type == "queue")
            {
                currentPerspective = StatisticsPerspective.queue;
            }
            else if (type == "system")
            {
                currentPerspective = StatisticsPerspective.system;
            }
            else if (type == "task")
            {
                currentPerspective = StatisticsPerspective.task;
            }
            else if (type == "online")
            {
                currentPerspective = StatisticsPerspective.online;
            }
            else if (type == "ivr")
            {
                currentPerspective = StatisticsPerspective.ivr;
            }
            else
            {
                currentPerspective = null;
            }

            UpdateReports();
            return;
        }

        /// <summary>
        /// Handles selection of area type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAreaType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores events with no previous selection, as in the perspective handler.
            if (e.RemovedItems.Count < 1)
                return;

            ComboBoxItem selctedItem = (ComboBoxItem)cbAreaType.SelectedItem;
            string type = (string)selctedItem.Tag;

            if (type == "orgarea")
            {
                currentArea = AreaType.orgArea;
            }
            else if (type == "subarea")
            {
                currentArea = AreaType.subArea;
            }
            else
            {
                // Any other tag means no area filter.
                currentArea = null;
            }

            UpdateReports();
        }



        /// <summary>
        /// Handles selection of media and direction
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbMedia_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores events with no previous selection, as in the perspective handler.
            if (e.RemovedItems.Count < 1)
                return;

            ComboBoxItem selctedItem = (ComboBoxItem)cbMedia.SelectedItem;
            string type = (string)selctedItem.Tag;

            // Unknown tags leave the media filter unchanged and skip the refresh, unlike the area
            // and perspective handlers.
            if (type == "all")
            {
                SetCurrentMedia(null, null);
            }
            else if (type == "call_inc")
            {
                SetCurrentMedia(Media.call, Direction.incoming);
            }
            else if (type == "call_out")
            {
                SetCurrentMedia(Media.call, Direction.outgoing);
            }
            else if (type == "call_camp")
            {
                SetCurrentMedia(Media.call, Direction.campaign);
            }
            else if (type == "email_inc")
            {
                SetCurrentMedia(Media.email, Direction.incoming);
            }
            else if (type == "chat_inc")
            {
                SetCurrentMedia(Media.chat, Direction.incoming);
            }
        }


        /// <summary>
        /// handles report type selection (standard, tailored global, tailored personal) combo box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbReportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores events with no previous selection, as in the perspective handler.
            if (e.RemovedItems.Count < 1)
                return;

            ComboBoxItem selctedItem = (ComboBoxItem)cbReportType.SelectedItem;
            string type = (string)selctedItem.Tag;

            // As with media, unknown tags change nothing; choosing stat_collection swaps the
            // listed reports for collections.
            if (type == "all_reports")
            {
                SetCurrentReportType(GuiTools.ReportType.report);
            }
            else if (type == "standard")
            {
                SetCurrentReportType(GuiTools.ReportType.standardReport);
            }
            else if (type == "tailored_personal")
            {
                SetCurrentReportType(GuiTools.ReportType.tailoredPersonalReport);
            }
            else if (type == "tailored_global")
            {
                SetCurrentReportType(GuiTools.ReportType.tailoredGlobalReport);
            }
            else if (type == "stat_collection")
            {
                SetCurrentReportType(GuiTools.ReportType.statCollection);
            }
        }

        /// <summary>
        /// Handles report selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // reset possible change in selection triggered by this event.
            if (skipNextSelectionChangedEvent)
            {
                // Clears the flag so only the one event caused by the revert is skipped.
                skipNextSelectionChangedEvent = false;
                return;
            }

            // A null selection, for example after a refresh filtered the selected item out, is
            // treated as a deselection.
            if (lvReports == null || lvReports.SelectedItem == null)
            {
                DeselectReport();
                return;
            }
            else
            {
                if (!SelectReport((ReportOrStatCollection)lvReports.SelectedItem))
                {
                    // The flag is set before assigning, because assigning SelectedItem raises
                    // SelectionChanged again at once; RemovedItems[0] is the item that was
                    // selected before.
                    skipNextSelectionChangedEvent = true;
                    lvReports.SelectedItem = e.RemovedItems[0];   
                    return;
                }
            }

            // put selection focus on seleted view item
            FocusSelectedReport();
        }

        /// <summary>
        /// Sets focus to a selected report in custom select list view
        /// </summary>
        private void FocusSelectedReport()
        {
            if (lvReports == null)
                return;

            // ContainerFromItem gives null when no container has been generated for the item, for
            // example when it is scrolled out of a virtualized list, so focus is set only if one
            // exists.
            ListViewItem item = lvReports.ItemContainerGenerator.ContainerFromItem(lvReports.SelectedItem) as ListViewItem;
            if (item != null)
                item.Focus();
        }

        #endregion

        /////////////////////////////////////////////
        ///////////      BUTTONS OLD      ///////////
        /////////////////////////////////////////////

        private void btnCreateReport_Click(object sender, RoutedEventArgs e)
        {
            // The buttons act on the list's selected item, not on currentReport.
            if (lvReports.SelectedItem == null)
                return;
            DoCreateReport((ReportOrStatCollection)lvReports.SelectedItem);
        }

        private void btnDeleteReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem == null)
                return;
            DoDeleteReport((ReportOrStatCollection)lvReports.SelectedItem);
        }

        private void btnModifyReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem == null)
                return;
            DoModifyReport((ReportOrStatCollection)lvReports.SelectedItem);
        }

        private void btnCopyReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem == null)
                return;
            DoCopyReport((ReportOrStatCollection)lvReports.SelectedItem);
        }

        /// <summary>
        /// Both states refresh, since CheckSelectionPublished reads the checkbox directly on each
        /// filter pass.
        /// </summary>
        private void chkShowUnpublished_Checked(object sender, RoutedEventArgs e)
        {
            UpdateReports();
        }

        private void chkShowUnpublished_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateReports();
        }







        /////////////////////////////////////////////
        ///////////          END          ///////////
        /////////////////////////////////////////////
    }
}
