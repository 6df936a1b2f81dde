/*
 * Drives the report filter panel: selecting a report fills it with the report's terms as filter
 * parameters, its time units, time period, comment, layout and saved named filters. The panel then
 * shows the report or hands it to scheduling. SelectReport and DeselectReport first store the
 * current choices in the last* fields, so the next report can reuse them. Each edit handler
 * changes a FilterParam or the time period. UpdateContent then re-enables the controls in stages,
 * and HandleChangedData marks the selected named filter as changed and raises CustomFilterChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using BriraTor.CGCommon;
using BriraTor.ReportLib;
using BriraTor.ReportEngine;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
    /// <summary>
    /// Interaction logic for CustomFilter.xaml
    /// </summary>
    public partial class CustomFilter : UserControl 
    {
        /// <summary>
        /// Static, so a subscriber hears every instance. HandleChangedData raises it after each
        /// user edit, with this control as sender.
        /// </summary>
        public static event EventHandler<EventArgs> CustomFilterChanged;
        /// <summary>
        /// A field initializer, so it runs before the constructor body and casts whatever window is
        /// the application's main window at the moment this control is created.
        /// </summary>
        MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        /// <summary>
        /// Backing field for EnableSaveFilter. The panel never reads it back; only the checkbox
        /// mirrors it.
        /// </summary>
        private bool enableSaveFilter = false;
        public bool EnableSaveFilter
        {
            get { return enableSaveFilter; }
            // Keeps the checkbox in step with the field, so setting the property in code also
            // updates the visible box.
            set { enableSaveFilter = value; chkEnableSaveFilter.IsChecked = value; }
        }

        /// <summary>
        /// Null while no report is selected. Most methods test this before touching report data.
        /// </summary>
        private Report currentReport;
        /// <summary>
        /// The one list behind both collection views. Each FilterParam's ViewType and IsEnabled
        /// decide which view, if any, shows it. Clearing or adding here only shows after a Refresh
        /// of the views.
        /// </summary>
        public List<FilterParam> currentAllFilterParams = new List<FilterParam>();
        private List<Term> currentAllTerms = new List<Term>();
        public TimePeriodControl currentTimePeriod;
        /// <summary>
        /// Copied from the report's stat collection on selection. It flips the rules for areas: on
        /// org-area reports the org area value is optional and the sub area row is hidden.
        /// </summary>
        private bool currentIsOrgAreaReport = false;
        /// <summary>
        /// Set only by UpdateTimePeriod. IsFilterSettingsComplete and UpdateContent read it instead
        /// of revalidating.
        /// </summary>
        private bool currentTimePeriodIsValid = false;
        /// <summary>
        /// Points into currentAllFilterParams at the parameter built for the org area term, or
        /// stays null when the report has no such term.
        /// </summary>
        private FilterParam currentOrgAreas = null;
        private FilterParam currentSubAreas = null;

        /// <summary>
        /// Shows the parameters in the main grid: those whose ViewType is mainParam and that are
        /// enabled.
        /// </summary>
        private ListCollectionView viewMainFilterParams;
        /// <summary>
        /// Shows the parameters offered in the add combo box: enabled ones whose ViewType is still
        /// subParam.
        /// </summary>
        private ListCollectionView viewSubFilterParams;

        public delegate void AddReportToTabDelegate(CrystalControl crystalControl);
        /// <summary>
        /// Starts as an empty lambda, so ShowReport can call it before a host assigns a real
        /// handler.
        /// </summary>
        public AddReportToTabDelegate AddReportToTab = (BriraTor.ReportEngine.CrystalControl u) => { };

        /// <summary>
        /// Saved settings
        /// </summary>
        private Report lastReport = null;
        /// <summary>
        /// Written by UpdateTimePeriod only when the period is valid. It decides whether
        /// SetupTimePeriodDefaultData may restore lastTimePeriodDate.
        /// </summary>
        private TimeUnit lastTimeUnit = null;
        private GuiTools.TimePeriodType lastTimePeriodType = GuiTools.TimePeriodType.previous;
        private string lastTimePeriodDate = "";
        private FilterParam lastOrgAreas = null;
        private FilterParam lastSubAreas = null;
        /// <summary>
        /// The org area parameter that was current when lastSubAreas was saved. Sub areas are
        /// restored only under the same org area short value.
        /// </summary>
        private FilterParam lastOrgAreasForSubAreaRpt = null;
        private LayoutType? lastLayoutType = null;
        private string lastComment = "";

        /// <summary>
        /// Localized texts are set first. The two views are then built over the same list with
        /// different predicates, and the panel ends cleared, disabled and dimmed until a report is
        /// selected.
        /// </summary>
        public CustomFilter()
        {
            InitializeComponent();

            txtTimePeriod.Text = ReportLanguage.TIME_PERIOD_TEXT;
            btnEditTimePeriod.ToolTip = ReportLanguage.WSFILTER_CALENDAR_TOOLTIP_TEXT;
            btnDeleteFilter.Content = ReportLanguage.WSFILTER_DELETE_FILTER_TEXT;
            btnDeleteFilter.ToolTip = ReportLanguage.WSFILTER_DELETE_FILTER_TOOLTIP_TEXT;
            txtOrgAreas.Content = ReportLanguage.ORGAREAS_SHORT_TEXT;
            txtSubAreas.Content = ReportLanguage.SUBAREAS_TEXT;
            txtComment.Content = ReportLanguage.COMMENT_TEXT;
            txtLayoutType.Content = ReportLanguage.LAYOUT_TEXT;
            btnResetFilter.Content = ReportLanguage.WSFILTER_RESET_FILTER_TEXT;
            btnResetFilter.ToolTip = ReportLanguage.WSFILTER_CLEAR_FILTER_HINT;
            btnScheduleReport.Content = ReportLanguage.WSFILTER_SCHEDULE_REPORT_TEXT;
            btnScheduleReport.ToolTip = ReportLanguage.WSFILTER_SCHEDULE_HINT;
            btnShowReport.Content = ReportLanguage.WSFILTER_SHOW_REPORT_TEXT;
            btnShowReport.ToolTip = ReportLanguage.WSFILTER_SHOW_REPORT_HINT;
            btnAddSubFilterParam.Content = ReportLanguage.ADD_TEXT;
            btnAddSubFilterParam.ToolTip = ReportLanguage.WSFILTER_ADD_TERM_HINT;
            btnSaveFilterAs.Content = ReportLanguage.WSFILTER_SAVE_FILTER_AS_TEXT;
            btnSaveFilterAs.ToolTip = ReportLanguage.WSFILTER_SAVE_FILTER_AS_HINT;
            btnSaveFilter.Content = ReportLanguage.WSFILTER_SAVE_FILTER_TEXT;
            btnSaveFilter.ToolTip = ReportLanguage.WSFILTER_SAVE_FILTER_HINT;

            this.SizeChanged += new SizeChangedEventHandler(CustomFilter_SizeChanged);
            this.Loaded += new RoutedEventHandler(CustomFilter_Loaded);

            // The view has to exist before its Refresh is called below. UpdateMainFilterParamsCtrl
            // and UpdateSubFilterParamsCtrl both return quietly while their view is still null.
            viewMainFilterParams = new ListCollectionView(currentAllFilterParams);
            viewMainFilterParams.Filter = new Predicate<object>(IsActiveMainParam);
            dgMainFilterParams.DataContext = viewMainFilterParams;
            dgMainFilterParams.TargetUpdated += new EventHandler<System.Windows.Data.DataTransferEventArgs>(dgMainFilterParams_TargetUpdated);
            dgMainFilterParams.SizeChanged += new SizeChangedEventHandler(dgMainFilterParams_SizeChanged);
            // Stays collapsed while the three blank rows of previewDataGrid fill the space.
            // SelectReport and dgMainFilterParams_TargetUpdated make it visible.
            dgMainFilterParams.Visibility = Visibility.Collapsed;

            previewDataGrid.ItemsSource = new List<string>() { string.Empty, string.Empty, string.Empty };

            UpdateMainFilterParamsCtrl();

            viewSubFilterParams = new ListCollectionView(currentAllFilterParams);
            viewSubFilterParams.Filter = new Predicate<object>(IsActiveSubParam);
            cbSubFilterParams.DataContext = viewSubFilterParams;
            UpdateSubFilterParamsCtrl();

            ClearContent();
            DisableContent();
            this.Opacity = GuiTools.WindowOpacityOff;
            EnableSaveFilter = false;

            tbTimePeriod.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Saves the choices before currentReport is cleared, so SaveCurrentSettings still sees the
        /// old report's parameters.
        /// </summary>
        public void DeselectReport()
        {
            SaveCurrentSettings();
            currentReport = null;
            ClearContent();
            DisableContent();
            this.Opacity = GuiTools.WindowOpacityOff;
        }

        public void SelectReport(ReportOrStatCollection rptStatColl)
        {
            // Only report items carry a Report. Any other kind of entry clears the panel as if
            // nothing were chosen.
            if (rptStatColl.IsReport())
                SelectReport((rptStatColl as ReportItem).Item);
            else
                DeselectReport();
        }

        /// <summary>
        /// The order matters. The time unit must be chosen before the time period and filter list
        /// are set up, since both read cbTimeUnit.SelectedItem. UpdateContent runs last, once every
        /// control holds data. A null report behaves like DeselectReport.
        /// </summary>
        public void SelectReport(Report report)
        {
            if (report == null) 
            {
                DeselectReport();
                return;
            }
            // Runs before currentReport and the parameter list are replaced, so the last* fields
            // describe the report being left.
            SaveCurrentSettings();
            previewDataGrid.Visibility = Visibility.Collapsed;
            dgMainFilterParams.Visibility = System.Windows.Visibility.Visible;
            currentReport = report;
            currentIsOrgAreaReport = report.StatCollection.OrgAreaCollection;
            ClearContent();
            EnableContent();
            tbReportName.Text = report.GuiName;
            SetupAllFilterParams();
            SetupTimeUnit();
            SetupTimePeriod();
            SetupComment();
            SetupLayout();
            SetupFilterList();
            this.Opacity = GuiTools.WindowOpacityOn;
            UpdateContent();
        }

        #region Filter

        /// <summary>
        /// Builds ReportParameters from the selected time unit, the period, the comment and one
        /// FilterTerm per parameter that is enabled and has a value. A columns layout becomes a
        /// CrystalControl handed to AddReportToTab. Any other layout on a StandardReport opens in
        /// Excel. Other report types get nothing.
        /// </summary>
        public void ShowReport()
        {
            ReportParameters rpParam = new ReportParameters();
            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            TimePeriod timePeriod = currentTimePeriod.MakeTimePeriod(timeUnit);

            rpParam.TimeUnit = timeUnit;
            rpParam.TimePeriod = timePeriod;
            rpParam.Comment = tbComment.Text;

            rpParam.FilterSettings = new NamedFilter();
            // Disabled parameters, such as those tied to another time unit, are left out even when
            // they still hold a value.
            foreach (FilterParam fp in currentAllFilterParams)
            {
                if (fp.IsEnabled && fp.HasValue)
                {
                    FilterTerm fterm = fp.MakeFilterTerm();
                    rpParam.FilterSettings.FilterTerms.Add(fterm);
                }
            }

            if (currentReport.GetLayoutType() == LayoutType.columns)
            {
                var c = new CrystalControl();
                c.Report = currentReport;
                c.ReportParameters = rpParam;

                AddReportToTab(c);
            }
            else if (currentReport is StandardReport)
            {
                var r = currentReport as StandardReport;
                try
                {
                    BriraTor.ReportLib.ReportExcel.CreateAndShowExcelReport(r, rpParam);
                }
                catch (ReportExcelException ex)
                {
                    // Each known Excel error code maps to its own localized text, with the code
                    // formatted in. Unknown codes show the raw exception message.
                    switch (ex.ErrorCode)
                    {
                        case ReportExcelException.ERROR_NUM_excelNotInstalled:
                            MessageBox.Show(BriraTor.CGCommon.CGException.Format(BriraTor.ReportGui.Properties.ReportLanguage.WSFILTER_EXCEL_NOT_INSTALLED_TEXT, ex.ErrorCode));
                            break;
                        case ReportExcelException.ERROR_NUM_excelDisplayError:
                            MessageBox.Show(BriraTor.ReportGui.Properties.ReportLanguage.WSFILTER_EXCEL_DISPLAY_ERROR + ex.Message);
                            break;
                        case ReportExcelException.ERROR_NUM_excelCreateOnDiskError:
                            MessageBox.Show(BriraTor.CGCommon.CGException.Format(BriraTor.ReportGui.Properties.ReportLanguage.WSFILTER_EXCEL_CREATE_ON_DISK_ERROR, ex.ErrorCode));
                            break;
                        case ReportExcelException.ERROR_NUM_excelNoDataToDisplay:
                            MessageBox.Show(BriraTor.CGCommon.CGException.Format(BriraTor.ReportGui.Properties.ReportLanguage.OPEN_REPORT_ReportHasNoRecords_TEXT, ex.ErrorCode));
                            break;
                        default:
                            MessageBox.Show(ex.Message);
                            break;
                    }
                }
                catch (LoginException ex)
                {
                    switch (ex.ErrorCode)
                    {
                        case LoginException.ERROR_NUM_verifyStatDatabaseOtherError:
                            MessageBox.Show(BriraTor.CGCommon.CGException.Format(BriraTor.ReportGui.Properties.ReportLanguage.LOGIN_STATDBOTHERERROR, ex.ErrorCode));
                            break;
                        case LoginException.ERROR_NUM_verifyStatDatabaseTooOld:
                            MessageBox.Show(BriraTor.CGCommon.CGException.Format(BriraTor.ReportGui.Properties.ReportLanguage.LOGIN_STATDBTOOOLD, ex.ErrorCode));
                            break;
                        default:
                            MessageBox.Show(ex.Message);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.LogError(this, "ShowReport", "Unknown error [message, exception]", ex.Message, ex);
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Loads a scheduled job's settings into the open report and does nothing when no report is
        /// open. A NamedFilter is put into the list (unless one with the same DbName is already
        /// there) and then selected by GuiName. Any other filter is loaded term by term, without a
        /// list entry.
        /// </summary>
        public void LoadReportJob(ReportJob reportJob)
        {
            if (currentReport == null) return;

            LoadTimePeriod(reportJob.TimeUnit, reportJob.TimePeriod);
            if (reportJob.Filter is NamedFilter)
            {
                AddFilterToFilterList(reportJob.Filter);
                SelectFilter(reportJob.Filter);
            } 
            else 
                LoadFilter(reportJob.Filter);
            SetupComment(reportJob.Comment);
            // The schedule workspace re-checks whether its show button may be enabled now that the
            // filter has changed.
            mainWindow.myScheduleWorkspace.EvaluateShowReport();
        }

        public void UpdateShowReportButton()
        {
            btnShowReport.IsEnabled = IsReportShowable();
        }

        public void UpdateScheduleReportButton()
        {
            // Scheduling from the modify or schedule workspace is blocked whatever state the
            // filter is in.
            if (mainWindow.IsModifyWorkspaceSelected() || mainWindow.IsScheduleWorkspaceSelected())
            {
                btnScheduleReport.IsEnabled = false;
            }
            else
            {
                btnScheduleReport.IsEnabled = IsReportShowable();
            }
        }

        /// <summary>
        /// Both checks must pass: the settings check needs no workspace, while the report check may
        /// ask the modify workspace.
        /// </summary>
        public bool IsReportShowable()
        {
            if (!IsFilterSettingsComplete()) return false;
            if (!IsReportComplete()) return false;

            return true;
        }

        /// <summary>
        /// Returns false when no report or time unit is chosen, or when the period is invalid for
        /// any unit other than Current. On a report that is not an org-area report, it also needs
        /// an org area parameter with a value. Org-area reports skip that last test.
        /// </summary>
        private bool IsFilterSettingsComplete()
        {
            if (currentReport == null) return false;

            if (cbTimeUnit.SelectedItem == null) return false;

            bool isValidTimePeriod = false;
            bool isValidOrgAreas = false;

            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            if (timeUnit == DatabaseCache.TimeUnits.Current)
            {
                isValidTimePeriod = true;
            }
            else
            {
                isValidTimePeriod = currentTimePeriodIsValid;
            }

            if (!isValidTimePeriod) return false;

            // True here means this is not an org-area report, so an org area selection is
            // required.
            isValidOrgAreas = !currentIsOrgAreaReport;
            if (isValidOrgAreas && (currentOrgAreas == null || currentOrgAreas.HasValue == false)) return false;

            return true;
        }

        /// <summary>
        /// While the modify workspace is open, the report counts as complete only once that
        /// workspace reports it complete and saved.
        /// </summary>
        private bool IsReportComplete()
        {
            if (mainWindow.IsModifyWorkspaceSelected())
            {
                return mainWindow.myModifyWorkspace.CompleteAndSaved();
            }

            return currentReport.Complete;
        }

        private List<string> GetCurrentSubAreas()
        {
            if (currentSubAreas != null)
                return currentSubAreas.SubAreaNames;
            else
                return null;
        }

        private List<OrgArea> GetCurrentOrgAreas()
        {
            if (currentOrgAreas != null)
                return currentOrgAreas.OrgAreas;
            else
                return null;
        }

        /// <summary>
        /// Passes the current time period, org areas and sub areas to the parameter's own editor.
        /// On success, the sub area selection is reset and both area displays are refreshed.
        /// Non-area parameters are reset when the new selection has exactly one org area and the
        /// old one had at least one (for example 3 → 1 or 1 → 1, but not 1 → 3). Returns the
        /// editor's result.
        /// </summary>
        private bool EditOrgAreas()
        {
            if (currentOrgAreas == null) return false;
            int currentOrgAreasCount1 = GetCurrentOrgAreas().Count();
            bool res = currentOrgAreas.Edit(MakeTimePeriod(), GetCurrentOrgAreas(), GetCurrentSubAreas());
            if (res)
            {
                UpdateOrgAreasCtrl();
                if (currentSubAreas != null)
                {
                    currentSubAreas.Reset();
                    UpdateSubAreasCtrl();
                }

                int currentOrgAreasCount2 = GetCurrentOrgAreas().Count();
                bool orgAreasHasChanged = ((currentOrgAreasCount1 == 1 && currentOrgAreasCount2 == 1) || (currentOrgAreasCount1 > 1 && currentOrgAreasCount2 == 1));
                if (orgAreasHasChanged)
                {
                    ResetFilterParamsTiedToAreas();
                }
                UpdateContent();
            }
            return res;
        }

        /// <summary>
        /// Mirrors EditOrgAreas for sub areas: non-area parameters are reset when the new sub area
        /// selection has exactly one entry and the old one had at least one.
        /// </summary>
        private bool EditSubAreas()
        {
            int currentSubAreasCount1 = GetCurrentSubAreas().Count();
            bool res = currentSubAreas.Edit(MakeTimePeriod(), GetCurrentOrgAreas(), GetCurrentSubAreas());
            if (res)
            {
                UpdateSubAreasCtrl();

                int currentSubAreasCount2 = GetCurrentSubAreas().Count();
                bool subAreasHasChanged = ((currentSubAreasCount1 == 1 && currentSubAreasCount2 == 1) || (currentSubAreasCount1 > 1 && currentSubAreasCount2 == 1));
                if (subAreasHasChanged)
                {
                    ResetFilterParamsTiedToAreas();
                }
                UpdateContent();
            }
            return res;
        }

        private void UpdateOrgAreasCtrl()
        {
            if (currentOrgAreas != null)
            {
                tbOrgAreas.Text = currentOrgAreas.ShortValue;
                tbOrgAreas.ToolTip = currentOrgAreas.TooltipValue;
            }
        }

        private void UpdateSubAreasCtrl()
        {
            if (currentSubAreas != null)
            {
                tbSubAreas.Text = currentSubAreas.ShortValue;
                tbSubAreas.ToolTip = currentSubAreas.TooltipValue;
            }
        }

        #region selection from Areas and SubAreas

        /// <summary>
        /// The same two term DbNames that SetupAllFilterParams uses to pick out the org area and
        /// sub area parameters. ResetFilterParamsTiedToAreas uses this to spare those two.
        /// </summary>
        bool IsAreaTerm(Term term)
        {
            if (term.DbName == "org_gui_description")
                return true;
            else if (term.DbName == "subarea_gui_description")
                return true;
            else
                return false;
        }

        private void ShowSubArea()
        {
            SetSubAreaVisibility(Visibility.Visible);
        }

        private void HideSubArea()
        {
            SetSubAreaVisibility(Visibility.Collapsed);
        }        
        
        /// <summary>
        /// The label, text box and edit button always change visibility together.
        /// </summary>
        private void SetSubAreaVisibility(Visibility visibility)
        {
            txtSubAreas.Visibility = visibility;
            tbSubAreas.Visibility = visibility;
            btnEditSubAreas.Visibility = visibility;
        }

        #endregion

        /// <summary>
        /// Returns null until a TimePeriodControl exists. Otherwise it asks that control to build a
        /// period for the selected unit, which may also be null.
        /// </summary>
        private TimePeriod MakeTimePeriod()
        {
            if (currentTimePeriod == null) return null;
            if (cbTimeUnit == null) return null;

            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            TimePeriod timePeriod = currentTimePeriod.MakeTimePeriod(timeUnit);
            return timePeriod;
        }


        #endregion

        #region FilterParams
        /// <summary>
        /// Rebuilds the parameter list from the report's terms. Each term gets a kind: the org area
        /// and sub area terms by DbName, dimensional terms shown in the main grid, and the rest
        /// offered in the add combo box. Saved org and sub area values from the previous report are
        /// then carried over where the rules allow, and both views are refreshed.
        /// </summary>
        private void SetupAllFilterParams()
        {
            // The list is cleared in place rather than replaced, because both collection views
            // were built over this exact instance.
            currentAllFilterParams.Clear();
            currentAllTerms.Clear();
            if (currentReport != null)
            {
                if (currentReport is StandardReport)
                {
                    currentAllTerms = new List<Term>((currentReport as StandardReport).StatCollection.Terms);
                }
                else if (currentReport is TailoredReport)
                {
                    currentAllTerms = new List<Term>((currentReport as TailoredReport).StatCollection.Terms);
                }
                else
                {
                    currentAllTerms = null;
                }
            }
            else
            {
                currentAllTerms = null;
            }
            // Org and sub areas are cleared so a report without such a term keeps none from the
            // previous report.
            currentOrgAreas = null;
            currentSubAreas = null;

            foreach (Term term in currentAllTerms)
            {
                FilterParam.ParamType pType;
                if (term.DbName == "org_gui_description")
                    pType = FilterParam.ParamType.orgAreaParam;
                else if (term.DbName == "subarea_gui_description")
                    pType = FilterParam.ParamType.subAreaParam;
                else if (term.DimensionalTerm)
                    pType = FilterParam.ParamType.mainParam;
                else
                    pType = FilterParam.ParamType.subParam;

                FilterParam p = new FilterParam(term, pType, currentIsOrgAreaReport, mainWindow);
                if      (term.DbName == "org_gui_description")     currentOrgAreas = p;
                else if (term.DbName == "subarea_gui_description") currentSubAreas = p;
                currentAllFilterParams.Add(p);
            }

            if (currentOrgAreas != null)
            {
                if (lastOrgAreas != null)
                {
                    currentOrgAreas.FilterValuesTerm = lastOrgAreas.FilterValuesTerm;
                    // A report that is not an org-area report keeps a carried-over org area only
                    // if it is a single value. A saved selection of two or more is emptied.
                    if (!currentIsOrgAreaReport && currentOrgAreas.FilterValuesTerm.FilterValues.Count > 1)
                    {
                        currentOrgAreas.FilterValuesTerm.FilterValues.Clear();
                    }

                    currentOrgAreas.Update();
                }
                UpdateOrgAreasCtrl();
            }

            if (currentSubAreas != null)
            {
                if (lastSubAreas != null)
                {
                    // Sub areas carry over only to a report that is not an org-area report, and
                    // only when the org area display text matches the one saved with them. For
                    // example, org area X with sub area A carries over when the new report also
                    // shows X, but not when it shows Y.
                    if (!currentIsOrgAreaReport && lastOrgAreasForSubAreaRpt != null && currentOrgAreas != null && lastOrgAreasForSubAreaRpt.ShortValue == currentOrgAreas.ShortValue)
                    {
                        currentSubAreas.FilterValuesTerm = lastSubAreas.FilterValuesTerm;
                        currentSubAreas.Update();
                    }
                }
                UpdateSubAreasCtrl();
            }

            // The views must be refreshed after the list is refilled, or the grid and combo box
            // keep showing the previous report's items.
            UpdateMainFilterParamsCtrl();
            UpdateSubFilterParamsCtrl();
            SetupMainFilterParams();
            SetupSubFilterParams();
        }

        private void SetupMainFilterParams()
        {
        }

        /// <summary>
        /// Preselects the first parameter offered for adding, if there is one.
        /// </summary>
        private void SetupSubFilterParams()
        {
            cbSubFilterParams.SelectedIndex = 0;
        }

        /// <summary>
        /// A parameter restricted to a time unit is enabled only while that unit is selected;
        /// parameters with no restriction keep their state. Both views are then refreshed, so
        /// disabled parameters drop out of them.
        /// </summary>
        private void UpdateFilterParams()
        {
            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            foreach (FilterParam fp in currentAllFilterParams)
            {
                if (fp.Term.TimeUnitRestriction != null)
                {
                    if (fp.Term.TimeUnitRestriction != timeUnit)
                    {
                        fp.IsEnabled = false;
                    }
                    else
                    {
                        fp.IsEnabled = true;
                    }
                }
            }
            UpdateFilterParamsCtrl();
        }

        private void UpdateFilterParamsCtrl()
        {
            UpdateMainFilterParamsCtrl();
            UpdateSubFilterParamsCtrl();
            UpdateOrgAreasCtrl();
            UpdateSubAreasCtrl();
        }

        private void UpdateMainFilterParamsCtrl()
        {
            if (viewMainFilterParams != null)
                viewMainFilterParams.Refresh(); 
        }

        private void UpdateSubFilterParamsCtrl()
        {
            if (viewSubFilterParams != null)
                viewSubFilterParams.Refresh();		
        }

        private bool EditFilterParam()
        {
            FilterParam p = (FilterParam)dgMainFilterParams.SelectedItem;
            if (p == null) return false;
            return EditFilterParam(p);
        }

        /// <summary>
        /// Disabled parameters cannot be edited. The editor gets the current period, org areas and
        /// sub area names, so it can limit the values it offers to them.
        /// </summary>
        private bool EditFilterParam(FilterParam fp)
        {
            if (fp.IsEnabled == false) return false;
            List<string> subAreaNames = null;
            if (currentSubAreas != null)
                subAreaNames = currentSubAreas.SubAreaNames;
            bool res = fp.Edit(MakeTimePeriod(), GetCurrentOrgAreas(), subAreaNames);
            if (res)
            {
                UpdateMainFilterParamsCtrl();
                UpdateFilterButtons();
            }
            return res;
        }

        /// <summary>
        /// Moves the chosen parameter from the add combo box into the main grid by turning it into
        /// a mainParam. It refreshes the views so that both lists update, then selects the row and
        /// opens its editor at once.
        /// </summary>
        private bool AddSubFilterParam()
        {
            if (cbSubFilterParams.SelectedItem == null) return false;

            FilterParam fp = (FilterParam)cbSubFilterParams.SelectedItem;
            fp.Update(FilterParam.ParamType.mainParam);

            UpdateFilterParamsCtrl();
            dgMainFilterParams.SelectedItem = fp; // This is slow, but the update notify on "yellow rows" doesn't properly perform because of FilterParam-object is rebuilt inside IsEnabled...(?)
            return EditFilterParam(fp);
        }

        /// <summary>
        /// Clears every parameter that has a value, area parameters included, then refreshes all
        /// parameter displays.
        /// </summary>
        private void ResetFilterParams()
        {
            int filterParamsCount = 0;
            foreach (FilterParam fp in currentAllFilterParams)
            {
                if (fp.HasValue)
                {
                    fp.Reset();
                    filterParamsCount++;
                }
            }
            UpdateFilterParamsCtrl();
        }

        /// <summary>
        /// Same as ResetFilterParams but leaves the org area and sub area parameters alone, so a
        /// narrowed area choice keeps its own value.
        /// </summary>
        private void ResetFilterParamsTiedToAreas()
        {
            int filterParamsCount = 0;
            foreach (FilterParam fp in currentAllFilterParams)
            {
                if (!IsAreaTerm(fp.Term))
                {
                    if (fp.HasValue)
                    {
                        fp.Reset();
                        filterParamsCount++;
                    }
                }
            }
            UpdateFilterParamsCtrl();
        }

        /// <summary>
        /// Filter predicate for viewMainFilterParams. It is evaluated again for each item on every
        /// Refresh.
        /// </summary>
        private bool IsActiveMainParam(object o)
        {
            FilterParam p = (FilterParam)o;
            return p.ViewType == FilterParam.ParamType.mainParam && p.IsEnabled;
        }

        private bool IsActiveSubParam(object o)
        {
            FilterParam p = (FilterParam)o;
            return p.ViewType == FilterParam.ParamType.subParam && p.IsEnabled;
        }

        private bool IsActiveOrgAreaParam(object o)
        {
            FilterParam p = (FilterParam)o;
            return p.ViewType == FilterParam.ParamType.orgAreaParam && p.IsEnabled;
        }

        private bool IsActiveSubAreaParam(object o)
        {
            FilterParam p = (FilterParam)o;
            return p.ViewType == FilterParam.ParamType.subAreaParam && p.IsEnabled;
        }

        #endregion

        #region FilterList

        /// <summary>
        /// The header item has a null Filter, so selecting it loads nothing here.
        /// </summary>
        private void LoadFilter(FilterListItem item)
        {
            if (item.Filter != null) LoadFilter(item.Filter as NamedFilter);
        }

        /// <summary>
        /// Resets all parameters first, so values from the previously loaded filter do not survive.
        /// Terms whose DbName matches no parameter of this report are skipped.
        /// </summary>
        private void LoadFilter(Filter filter)
        {
            ResetFilterParams();
            if (filter != null)
            {
                foreach (FilterTerm fterm in filter.FilterTerms)
                {
                    if (IsTermValidInReport(fterm.Term))
                    {
                        AddFilterTerm(fterm);
                    }
                }
            }
            UpdateFilterParamsCtrl();
            UpdateContent();
        }

        private void ResetFilter()
        {
            ResetFilter(true);
        }

        /// <summary>
        /// With flSetupFilter set, the filter list is rebuilt and the header item at index 0 is
        /// selected, dropping any named filter selection.
        /// </summary>
        private void ResetFilter(bool flSetupFilter)
        {
            ResetFilterParams();
            UpdateFilterParamsCtrl();
            UpdateContent();
            if(flSetupFilter)
                SetupFilterList();
        }

        /// <summary>
        /// Asks for confirmation with the filter's GuiName. On a successful delete, it clears the
        /// parameters and rebuilds the list, so the deleted filter disappears.
        /// </summary>
        private void DeleteFilter()
        {
            Filter item = GetSelectedFilter();
            if (item == null) return;

            if (!GuiTools.ShowYesNoDialog(string.Format(BriraTor.ReportGui.Properties.ReportLanguage.CONFIRM_DELETE_FILTER_DIALOG_FMT, item.GuiName))) return;

            if (DeleteFilter(item as NamedFilter))
            {
                ResetFilter();
            }
        }

        /// <summary>
        /// Only stored procedure errors are turned into a message and a false result. Other
        /// exceptions propagate to the caller.
        /// </summary>
        private bool DeleteFilter(NamedFilter filter)
        {
            try
            {
                filter.DeleteAndSave(null);
                return true;
            }
            catch (ReportLib.StoredProcedureException ex)
            {
                string msg = StoredProcedureReturnStatusText.MapToText(ex);
                string txt = string.Format(BriraTor.ReportGui.Properties.ReportLanguage.ERROR_DELETING_FILTER_FMT, msg);
                MessageBox.Show(txt);
                return false;
            }
        }

        /// <summary>
        /// Saves over the selected named filter. The dialog's CheckForHiddenParams can stop the
        /// save before the dialog opens. After a save, the list is rebuilt and the filter is
        /// reselected by its GuiName.
        /// </summary>
        private void SaveFilter()
        {
            Filter filter = GetSelectedFilter();
            DialogSaveFilter f = new DialogSaveFilter(currentAllFilterParams, filter as NamedFilter, mainWindow);
            if (!f.CheckForHiddenParams()) return;

            f.Owner = mainWindow;
            bool? res = f.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true counts as saved.
            if (res == true && res != null)
            {
                SetupFilterList();
                SelectFilter(f.Filter.GuiName);
            }
        }

        private void SaveFilterAs()
        {
            DialogSaveFilter f = new DialogSaveFilter(currentAllFilterParams, mainWindow);
            f.Owner = mainWindow;
            bool? res = f.ShowDialog();
            if (res == true && res != null)
            {
                SetupFilterList();
                SelectFilter(f.Filter.GuiName);
            }
        }

        /// <summary>
        /// Needs a selected time unit, since the valid filters depend on it. It selects index 0,
        /// which drops any earlier selection.
        /// </summary>
        private void SetupFilterList()
        {
            if (cbTimeUnit.SelectedItem == null) return;
            cbFilters.ItemsSource = CreateFilterList((TimeUnit)cbTimeUnit.SelectedItem);
            SelectFilter(0);   
        }                    
        
        private List<FilterListItem> CreateFilterList()
        {
            return CreateFilterList((TimeUnit)cbTimeUnit.SelectedItem);
        }

        private List<FilterListItem> CreateFilterList(TimeUnit tu)
        {
            return CreateFilterList(tu, null);
        }


        /// <summary>
        /// Collects the report's filters that are valid for the unit, plus filterToAdd if given. It
        /// always adds one header item with a null filter, whose text is empty unless no filters
        /// exist. The list is sorted before it is returned.
        /// </summary>
        private List<FilterListItem> CreateFilterList(TimeUnit tu, Filter filterToAdd)
        {
            GuiTools.Operation op = mainWindow.GetOperation();
            List<FilterListItem> flItems = new List<FilterListItem>();
            List<NamedFilter> srcFilters = new List<NamedFilter>();
            if (tu != null && currentReport != null)
            {
                srcFilters = currentReport.GetValidFilters(tu);
            }
            if (filterToAdd != null) srcFilters.Add(filterToAdd as NamedFilter);
            string headerText = srcFilters.Count > 0 ? "" : BriraTor.ReportGui.Properties.ReportLanguage.WSFILTER_NO_FILTERS_EXIST_TEXT;
            flItems.Add(new FilterListItem(op, null, true , headerText));
            foreach (NamedFilter nf in srcFilters)
            {
                flItems.Add(new FilterListItem(op, nf.Clone(), false, ""));
            }
            flItems.Sort();
            return flItems;
        }

        /// <summary>
        /// Used for a scheduled job's filter, which may not be among the report's valid filters for
        /// this unit. It does nothing if a filter with the same DbName is already listed.
        /// </summary>
        private void AddFilterToFilterList(Filter filter)
        {
            if (FilterExists(filter)) return;
            cbFilters.ItemsSource = CreateFilterList((TimeUnit)cbTimeUnit.SelectedItem, filter);
        }

        private bool FilterExists(Filter filter)
        {
            // Matches on DbName, while SelectFilter(string) matches on GuiName.
            foreach (FilterListItem fi in cbFilters.Items) if (fi.Filter != null && fi.Filter.DbName == filter.DbName) return true;
            return false;
        }

        private bool SelectFilter(int selectedIndex)
        {
            cbFilters.SelectedIndex = selectedIndex;
            UpdateFilterButtons();
            return true;
        }

        private bool SelectFilter(Filter filter)
        {
            if (filter != null) return SelectFilter(filter.GuiName);
            else return false;
        }

        /// <summary>
        /// Picks the first item whose GuiName matches. With no match, it falls back to index 0 and
        /// returns false. The filter buttons are updated either way.
        /// </summary>
        private bool SelectFilter(string filterName)
        {
            foreach (FilterListItem fi in cbFilters.Items)
            {
                if (fi.GuiName == filterName)
                {
                    cbFilters.SelectedItem = fi;
                    UpdateFilterButtons();
                    return true;
                }
            }
            cbFilters.SelectedIndex = 0;
            UpdateFilterButtons();
            return false;
        }

        private Filter GetSelectedFilter()
        {
            FilterListItem selectedItem = GetSelectedFilterListItem();
            if (selectedItem == null) return null;
            else return selectedItem.Filter;
        } 

        private FilterListItem GetSelectedFilterListItem()
        {
            if (cbFilters == null || cbFilters.SelectedItem == null) return null;
            else return cbFilters.SelectedItem as FilterListItem;
        }

        /// <summary>
        /// Returns null for the header item and for a named filter with unsaved edits, so callers
        /// only get a filter whose stored terms match the panel.
        /// </summary>
        public NamedFilter GetActiveFilter()
        {
            FilterListItem i = GetSelectedFilterListItem();
            if (i == null || i.Filter == null || i.IsChanged) return null;
            else return i.Filter as NamedFilter;
        }

        private void ResetFilterListItem()
        {
            ResetFilterListItem(GetSelectedFilterListItem());
        }  
        
        /// <summary>
        /// Clears the item's changed mark and refreshes the combo box so its display updates.
        /// </summary>
        private void ResetFilterListItem(FilterListItem f)
        {
            if (f == null) return;
            f.Reset();
            cbFilters.Refresh();
        } 
        
        private void HandleChangedFilterData()
        {
            HandleChangedFilterData(GetSelectedFilterListItem());
        }                                             
        
        /// <summary>
        /// Called after every parameter edit. In the Schedule operation, the combo box switches to
        /// the header item instead of marking the named filter as changed.
        /// </summary>
        private void HandleChangedFilterData(FilterListItem f)
        {
            if (f == null || f.Filter == null) return;
            if (mainWindow.GetOperation() == BriraTor.ReportGui.GuiTools.Operation.Schedule)
            {
                skipNextFilterSelectionChangedEvent = true; // keep the edited values: choosing the placeholder by hand would clear them
                SelectFilter(0);
            }
            else
            {
                // Refreshes both the combo box and its item list so the changed mark shows on the
                // selected entry.
                f.IsChanged = true;
                cbFilters.Refresh();
                cbFilters.Items.Refresh();
            }
        }                                             
        
        /// <summary>
        /// A one-shot flag. The next cbFilters_SelectionChanged call consumes it and returns
        /// without loading anything, so a selection made in code does not reload or reset the
        /// parameters.
        /// </summary>
        private bool skipNextFilterSelectionChangedEvent = false;
        /// <summary>
        /// When the user leaves a filter with unsaved edits, a refusal in the confirm dialog puts
        /// the old selection back. Otherwise the old item's changed mark is cleared. Choosing the
        /// header item clears the parameters and rebuilds the list. Choosing a named filter loads
        /// its terms. Either way, CustomFilterChanged is raised, without marking the filter as
        /// changed.
        /// </summary>
        private void cbFilters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (skipNextFilterSelectionChangedEvent) { skipNextFilterSelectionChangedEvent = false; return; }
            if (cbFilters == null || cbFilters.SelectedItem == null) return;

            FilterListItem fli = cbFilters.SelectedItem as FilterListItem;
            // RemovedItems holds the previously selected item only when one filter replaces
            // another, not on the first selection.
            if (e.RemovedItems.Count == 1)
            {
                FilterListItem removedItem = e.RemovedItems[0] as FilterListItem;
                if (removedItem.IsChanged)
                {
                    if (!SkipUnsavedChanges())
                    {   // Backdate selection
                        skipNextFilterSelectionChangedEvent = true;
                        cbFilters.SelectedItem = removedItem;
                        return;
                    }
                }
                ResetFilterListItem(removedItem);
                if (fli.Filter == null)
                {
                    ResetFilter();
                }
            }
            LoadFilter(fli);
            HandleChangedData(false);
        }

        /// <summary>
        /// Cancels the tooltip when nothing or the header item is selected. Otherwise the tooltip
        /// text is built from the filter's terms.
        /// </summary>
        private void cbFilters_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (cbFilters.SelectedItem == null)
            {
                e.Handled = true;
                return;
            }

            FilterListItem fli = (FilterListItem)cbFilters.SelectedItem;
            if (fli.Filter == null)
            {
                e.Handled = true;
                return;
            }

            cbFiltersTooltip1.Text = GuiTools.FilterToTooltipString(fli.Filter as NamedFilter);
        }

        /// <summary>
        /// A term counts as valid when some parameter of the current report has the same DbName.
        /// </summary>
        private bool IsTermValidInReport(Term term)
        {
            FilterParam res = currentAllFilterParams.Find(p => p.Term.DbName == term.DbName);
            if (res != null) return true;
            else return false;
        }

        private void AddFilterTerm(FilterTerm fterm)
        {
            FilterParam filterParam = currentAllFilterParams.Find(p => p.Term.DbName == fterm.Term.DbName);
            if (filterParam == null) return;
            // Loading a filter term also moves its parameter into the main grid, whatever view it
            // had before.
            filterParam.Update(fterm, FilterParam.ParamType.mainParam);
        }
        /// <summary>
        /// Counts the enabled parameters that have a value and notes the value counts of the org
        /// and sub area parameters. Reset needs at least one such parameter. Delete needs a named
        /// filter, and a global one also needs modify rights on statReport. Save As needs a value
        /// and must not be the simple area case. Save also needs a named filter with unsaved
        /// changes, under the same rights rule.
        /// </summary>
        private void UpdateFilterButtons()
        {
            bool isFilterSettingsComplete = false;
            bool isOrgAreaComplete = false;
            bool isSubAreaComplete = false;
            int filterParamsCount = 0;
            int orgAreaCount = 0;
            int subAreaCount = 0;
            bool hasWriteEditAccess = DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.modify, "statReport");
            foreach (FilterParam fp in currentAllFilterParams)
            {
                if (fp.IsEnabled && fp.HasValue)
                {
                    filterParamsCount ++;
                    isFilterSettingsComplete = true;
                    if (fp.IsOrgAreaFilter)
                    {
                        isOrgAreaComplete = true;
                        orgAreaCount = fp.FilterValuesTerm.FilterValues.Count;
                    }
                    if (fp.IsSubAreaFilter)
                    {
                        isSubAreaComplete = true;
                        subAreaCount = fp.FilterValuesTerm.FilterValues.Count;
                    }

                }
            }
            bool isSharedFilter = false;
            NamedFilter namedFilter = GetSelectedFilter() as NamedFilter;
            if (namedFilter != null)
            {   
                isSharedFilter = (namedFilter.FilterType == NamedFilterType.@global);
            }
            FilterListItem currentFilterItem = GetSelectedFilterListItem();
            bool oneOrgOneSubSelected = false;
            // The simple area case is either one org area and nothing else set, or an org area
            // plus exactly one sub area as the only two parameters set. In the second form, the
            // org area count is not checked. For example, 3 org areas plus 1 sub area still count,
            // which disables Save As and Save.
            if (isOrgAreaComplete && filterParamsCount == 1 && orgAreaCount == 1)
            {
                oneOrgOneSubSelected = true;
            }
            else if (isOrgAreaComplete)
            {
                if (isSubAreaComplete && filterParamsCount == 2 && subAreaCount == 1)
                {
                    oneOrgOneSubSelected = true;
                }
            }


            if (isFilterSettingsComplete)
            {
                btnResetFilter.IsEnabled = true;
            }
            else
            {
                btnResetFilter.IsEnabled = false;
            }

            if (namedFilter == null)
            {
                btnDeleteFilter.IsEnabled = false;
            }
            else
            {
                if (isSharedFilter && !hasWriteEditAccess)
                {
                    btnDeleteFilter.IsEnabled = false;
                }
                else
                {
                    btnDeleteFilter.IsEnabled = true;
                }
            }

            if (isFilterSettingsComplete && !oneOrgOneSubSelected)
            {
                btnSaveFilterAs.IsEnabled = true;
            }
            else
            {
                btnSaveFilterAs.IsEnabled = false;
            }

            if (namedFilter != null && currentFilterItem != null && currentFilterItem.IsChanged && !oneOrgOneSubSelected)
            {
                if (isSharedFilter && !hasWriteEditAccess)
                {
                    btnSaveFilter.IsEnabled = false;
                }
                else
                {
                    btnSaveFilter.IsEnabled = true;
                }
            }
            else
            {
                btnSaveFilter.IsEnabled = false;
            }


        }

        #endregion

        #region TimeUnit and TimePeriod

        private void SetupTimeUnit()
        {
            SetupTimeUnit(lastTimeUnit);
        }

        /// <summary>
        /// Lists the StandardReport's units in order, or the TailoredReport's single unit. It
        /// selects the requested unit when the list holds it; otherwise it selects the first.
        /// </summary>
        private void SetupTimeUnit(TimeUnit timeUnit)
        {
            List<TimeUnit> items = new List<TimeUnit>();
            if (currentReport != null)
            {

                if (currentReport is StandardReport)
                {
                    foreach (StandardReportUnit reportUnit in (currentReport as StandardReport).Units)
                    {
                        items.Add(reportUnit.TimeUnit);
                    }
                }
                else if (currentReport is TailoredReport)
                {
                    items.Add((currentReport as TailoredReport).TimeUnit);
                }
            }
            cbTimeUnit.ItemsSource = items;
            if (cbTimeUnit.Items.Contains(timeUnit))
                cbTimeUnit.SelectedItem = timeUnit;
            else
                cbTimeUnit.SelectedIndex = 0;
        }

        /// <summary>
        /// A new TimePeriodControl is built on each report selection, bound to the current unit,
        /// and is then filled from the saved defaults.
        /// </summary>
        private void SetupTimePeriod()
        {
            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            currentTimePeriod = new TimePeriodControl(txtTimePeriod, cbTimePeriod, tbTimePeriod, timeUnit);
            SetupTimePeriodDefaultData();
        }

        /// <summary>
        /// Restores a stored period: an absolute period writes its text into the box, while now and
        /// previous periods leave the box empty. The type is then selected and the period
        /// revalidated.
        /// </summary>
        private void SetupTimePeriod(TimePeriod timePeriod, TimeUnit timeUnit)
        {
            currentTimePeriod = new TimePeriodControl(txtTimePeriod, cbTimePeriod, tbTimePeriod, timeUnit);
            if (timePeriod is AbsoluteTimePeriod)
            {
                tbTimePeriod.Text = timePeriod.ToAbsoluteTimePeriod();
                currentTimePeriod.SelectByType(GuiTools.TimePeriodType.absolute);
            }
            else if (timePeriod is NowTimePeriod)
            {
                tbTimePeriod.Text = "";
                currentTimePeriod.SelectByType(GuiTools.TimePeriodType.now);
            }
            else if (timePeriod is PreviousTimePeriod)
            {
                tbTimePeriod.Text = "";
                currentTimePeriod.SelectByType(GuiTools.TimePeriodType.previous);
            }
            UpdateTimePeriod();
        }

        /// <summary>
        /// The saved date text is restored only when the unit is the one it was saved under;
        /// otherwise the box is emptied. The Current unit always uses the now type, and other units
        /// get the last type used.
        /// </summary>
        private void SetupTimePeriodDefaultData()
        {
            if (cbTimeUnit.SelectedItem == null) return;

            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            if (timeUnit == lastTimeUnit)
            {
                tbTimePeriod.Text = lastTimePeriodDate;

            }
            else
            {
                tbTimePeriod.Text = "";
            }
            if (timeUnit == DatabaseCache.TimeUnits.Current) currentTimePeriod.SelectByType(GuiTools.TimePeriodType.now);
            else currentTimePeriod.SelectByType(lastTimePeriodType);
            UpdateTimePeriod();
        }

        /// <summary>
        /// Sets the unit before building the period, because SetupTimePeriod builds its control for
        /// that unit.
        /// </summary>
        private void LoadTimePeriod(TimeUnit timeUnit, TimePeriod timePeriod)
        {
            SetupTimeUnit(timeUnit);
            SetupTimePeriod(timePeriod, timeUnit);
        }

        /// <summary>
        /// Opens the calendar as a modal dialog. An empty result means nothing was picked and the
        /// period is left unchanged. It returns true in both cases, so the caller raises the change
        /// event either way.
        /// </summary>
        private bool EditTimePeriod()
        {
            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            ReportCalendar customCalendar = new ReportCalendar(timeUnit, mainWindow);
            customCalendar.ShowDialog();
            if (customCalendar.TimePeriod != "")
            {
                currentTimePeriod.SetAbsoluteValue(customCalendar.TimePeriod);
                UpdateTimePeriod();
            }
            return true;
        }

        /// <summary>
        /// When the period is valid, it sets the validity flag, rewrites an absolute period in its
        /// normalized text, and records the date text, period type and unit as the new defaults.
        /// When it is invalid, only the flag is cleared. In both cases UpdateContent re-gates the
        /// controls.
        /// </summary>
        private void UpdateTimePeriod()
        {
            if (IsValidTimePeriod())
            {
                currentTimePeriodIsValid = true;
                TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
                TimePeriod timePeriod = currentTimePeriod.MakeTimePeriod(timeUnit);
                if (timePeriod is AbsoluteTimePeriod)
                    tbTimePeriod.Text = timePeriod.ToAbsoluteTimePeriod();
                lastTimePeriodDate = tbTimePeriod.Text;
                lastTimePeriodType = currentTimePeriod.GetPeriodType();
                lastTimeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            }
            else
            {
                currentTimePeriodIsValid = false;
            }
            UpdateContent();
        }

        /// <summary>
        /// The Current unit needs no period. Any other unit needs MakeTimePeriod to produce one.
        /// </summary>
        private bool IsValidTimePeriod()
        {
            if (currentTimePeriod == null) return false;
            if (cbTimeUnit == null) return false;
            if ((TimeUnit)cbTimeUnit.SelectedItem == DatabaseCache.TimeUnits.Current) return true;
            if (MakeTimePeriod() == null) return false;
            return true;
        }

        /// <summary>
        /// Now and previous get fixed hints. Any other type gets a hint built for the selected
        /// unit.
        /// </summary>
        private string MakeTimePeriodTooltip()
        {
            if (currentTimePeriod == null) return "";
            GuiTools.TimePeriodType periodType = currentTimePeriod.GetPeriodType();
            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            string ToolTip = "";
            switch (periodType)
            {
                case GuiTools.TimePeriodType.now:
                    ToolTip = BriraTor.ReportGui.Properties.ReportLanguage.TIME_PERIOD_CURRENT_HINT;
                    break;
                case GuiTools.TimePeriodType.previous:
                    ToolTip = BriraTor.ReportGui.Properties.ReportLanguage.TIME_PERIOD_PREVIOUS_HINT;
                    break;
                default:
                    ToolTip = GuiTools.MakeTimePeriodTooltip(timeUnit);
                    break;
            }
                   
            return ToolTip;
        }

        /// <summary>
        /// The period defaults must be applied before the filter list is rebuilt, because each
        /// depends on the newly selected unit.
        /// </summary>
        private void RefreshChangedTimeunit()
        {
            SetupTimePeriodDefaultData();
            if (currentTimePeriod != null)
            {
                currentTimePeriod.Update((TimeUnit)cbTimeUnit.SelectedItem);
            }
            SetupFilterList();
            UpdateContent();
        }

        #endregion

        #region Eventfunctions
        /// <summary>
        /// Reacts only to a Changed save of the same tailored report that is open, matched by
        /// DbName. The displayed name is refreshed. The unit list and period are rebuilt only when
        /// the saved report's unit differs from the selected one.
        /// </summary>
        public void HandleDbEvent(object sender, CGObjSavedEventArgs args)
        {
            if (args.Event != SaveEvent.Changed) return;
            if (!(sender is TailoredReport)) return;
            if (!(currentReport is TailoredReport)) return;

            TailoredReport sentReport = (sender as TailoredReport);
            TailoredReport currReport = (currentReport as TailoredReport);

            if (sentReport.DbName != currReport.DbName) return;


            tbReportName.Text = currReport.GuiName;
            if (cbTimeUnit.SelectedItem == null) return;

            if (sentReport.TimeUnit.DbName == ((TimeUnit)cbTimeUnit.SelectedItem).DbName) return;

            SetupTimeUnit();
            RefreshChangedTimeunit();
        }

        /// <summary>
        /// Filter edits first mark the selected named filter as changed and re-evaluate the filter
        /// buttons. Time, comment and filter-list changes skip that step. The event is raised in
        /// every case.
        /// </summary>
        private void HandleChangedData(bool IsFilterData) {
            if (IsFilterData)
            {
                HandleChangedFilterData();
                UpdateFilterButtons();
            }
            CustomFilterChanged(this, new EventArgs());
        }

        /// <summary>
        /// Enables the controls in stages and returns at the first stage that is incomplete.
        /// Without a time unit, only the sub area row is set. Without a valid period, only the time
        /// controls stay usable. On a report that is not an org-area report and has no org areas
        /// set, only the org area controls are enabled and shown as in error. Only when every stage
        /// passes are the buttons updated.
        /// </summary>
        private void UpdateContent()
        {
            if (currentReport == null) return;
            bool isValidTimePeriod = false;
            bool isValidOrgAreas = false;

            // Org-area reports, and reports without a sub area term, have no sub area row.
            if (currentIsOrgAreaReport || currentSubAreas == null) HideSubArea();
            else ShowSubArea();

            if (cbTimeUnit.SelectedItem == null) return;

            UpdateFilterParams();

            TimeUnit timeUnit = (TimeUnit)cbTimeUnit.SelectedItem;
            if (timeUnit == DatabaseCache.TimeUnits.Current)
            {
                // The Current unit has no period to choose, so the period controls are disabled
                // and the period counts as valid.
                currentTimePeriod.DisableControl();
                isValidTimePeriod = true;
            }
            else
            {
                currentTimePeriod.EnableControl();
                isValidTimePeriod = currentTimePeriodIsValid;
            }

            if (!isValidTimePeriod)
            {
                currentTimePeriod.RequireControl();
                DisableContentFromTimePeriod();
                DisableFilters();
                return;
            }
            else
            {
                currentTimePeriod.DisquireControl();
                EnableFilters();
            }

            isValidOrgAreas = !currentIsOrgAreaReport;
            if (isValidOrgAreas && (currentOrgAreas == null || currentOrgAreas.HasValue == false))
            {
                DisableContentFromTimePeriod();
                GuiTools.EnableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
                GuiTools.SetContentState(tbOrgAreas, GuiTools.ContentState.Error);
                return;
            }
            else if (isValidOrgAreas)
            {
                EnableContentFromTimePeriod();
                GuiTools.SetContentState(tbOrgAreas, GuiTools.ContentState.Complete);
            }
            else
            {
                EnableContentFromTimePeriod();
                GuiTools.SetContentState(tbOrgAreas, GuiTools.ContentState.Complete);
                GuiTools.DisableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            }

            UpdateButtons();
        }

        public void UpdateButtons()
        {
            UpdateShowReportButton();
            UpdateScheduleReportButton();
            UpdateFilterButtons();
        }

        /// <summary>
        /// Empties the displayed values only; it leaves the parameter list and the last* fields
        /// untouched.
        /// </summary>
        private void ClearContent()
        {
            tbReportName.Text = BriraTor.ReportGui.Properties.ReportLanguage.NO_REPORT_CHOSEN_TEXT;
            tbComment.Text = "";
            cbLayoutType.ItemsSource = null;
            tbOrgAreas.Text = "";
            tbOrgAreas.ToolTip = "";
            tbSubAreas.Text = "";
            tbSubAreas.ToolTip = "";
            tbTimePeriod.Text = "";
            cbTimePeriod.ItemsSource = null;
        }

        /// <summary>
        /// The layout combo box is not enabled here, so it stays as DisableContent left it.
        /// Scheduling is enabled only for users with the modify right, and only while neither the
        /// schedule nor the modify workspace is open.
        /// </summary>
        private void EnableContent()
        {
            GuiTools.EnableControl(tbReportName);
            GuiTools.EnableControl(cbTimeUnit);
            GuiTools.EnableControl(txtTimePeriod, tbTimePeriod, cbTimePeriod, btnEditTimePeriod);
            GuiTools.EnableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
            GuiTools.EnableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            GuiTools.EnableControl(txtComment, tbComment);
            if (mainWindow.hasModifyStatReport && 
                (mainWindow.myWorkspaceWindow.Content != mainWindow.myScheduleWorkspace) &&
                (mainWindow.myWorkspaceWindow.Content != mainWindow.myModifyWorkspace))
            {
                GuiTools.EnableControl(btnScheduleReport);
            }
            GuiTools.EnableControl(dgMainFilterParams);
            GuiTools.EnableControl(cbSubFilterParams);
            GuiTools.EnableControl(btnAddSubFilterParam);
        }

        private void DisableContent()
        {
            GuiTools.DisableControl(tbReportName);
            GuiTools.DisableControl(txtLayoutType, cbLayoutType);
            GuiTools.DisableControl(cbTimeUnit);
            GuiTools.DisableControl(txtTimePeriod, tbTimePeriod, cbTimePeriod, btnEditTimePeriod);
            GuiTools.DisableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
            GuiTools.DisableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            GuiTools.DisableControl(txtComment, tbComment);
            GuiTools.DisableControl(dgMainFilterParams);
            GuiTools.DisableControl(btnShowReport);
            GuiTools.DisableControl(btnScheduleReport);
            GuiTools.DisableControl(cbSubFilterParams);
            GuiTools.DisableControl(btnAddSubFilterParam);
            DisableFilters();
        }

        private void EnableContentFromTimePeriod()
        {
            GuiTools.EnableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
            GuiTools.EnableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            GuiTools.EnableControl(txtComment, tbComment);
            GuiTools.EnableControl(dgMainFilterParams);
            // Moves keyboard focus to the parameter grid once the time period is valid.
            dgMainFilterParams.Focus();
            GuiTools.EnableControl(cbSubFilterParams);
            GuiTools.EnableControl(btnAddSubFilterParam);
            if (mainWindow.hasModifyStatReport &&
                (mainWindow.myWorkspaceWindow.Content != mainWindow.myScheduleWorkspace) &&
                (mainWindow.myWorkspaceWindow.Content != mainWindow.myModifyWorkspace))
            {
                GuiTools.EnableControl(btnScheduleReport);
            }
        }

        private void DisableContentFromTimePeriod()
        {
            GuiTools.DisableControl(txtOrgAreas, tbOrgAreas, btnEditOrgAreas);
            GuiTools.DisableControl(txtSubAreas, tbSubAreas, btnEditSubAreas);
            GuiTools.DisableControl(txtComment, tbComment);
            GuiTools.DisableControl(dgMainFilterParams);
            GuiTools.DisableControl(cbSubFilterParams);
            GuiTools.DisableControl(btnAddSubFilterParam);
            GuiTools.DisableControl(btnShowReport);
            GuiTools.DisableControl(btnScheduleReport);
        }

        /// <summary>
        /// Enables all filter buttons, then UpdateFilterButtons narrows them down to what the
        /// current values allow.
        /// </summary>
        private void EnableFilters()
        {
            GuiTools.EnableControl(cbFilters);
            GuiTools.EnableControl(btnResetFilter);
            GuiTools.EnableControl(btnDeleteFilter);
            GuiTools.EnableControl(btnSaveFilterAs);
            GuiTools.EnableControl(btnSaveFilter);
            UpdateFilterButtons();
        }

        private void DisableFilters()
        {
            GuiTools.DisableControl(cbFilters);
            GuiTools.DisableControl(btnResetFilter);
            GuiTools.DisableControl(btnDeleteFilter);
            GuiTools.DisableControl(btnSaveFilterAs);
            GuiTools.DisableControl(btnSaveFilter);
        }

        private void CustomFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Aligns the placeholder grid's first column with the first column of the surrounding
            // layout grid, once actual widths are known.
            previewDataGrid.Columns[0].Width = filterSelectionGrid.ColumnDefinitions[0].ActualWidth;
            UpdateTimePeriodTextBoxWidth();
        }
        
        private void SetupComment()
        {
            SetupComment(lastComment);
        }

        private void SetupComment(string comment)
        {
            tbComment.Text = comment;
        }

        /// <summary>
        /// Offers only the report's own layout. The saved layout is selected if it is that one;
        /// otherwise the first entry is.
        /// </summary>
        private void SetupLayout()
        {
            if (currentReport == null) return;
            List<LayoutType> items = new List<LayoutType>();
            items.Add(currentReport.GetLayoutType());
            cbLayoutType.ItemsSource = items;
            SetupLayout(lastLayoutType);
        }

        private void SetupLayout(LayoutType? layout)
        {
            if (cbLayoutType.Items.Contains(layout))
                cbLayoutType.SelectedItem = layout;
            else
                cbLayoutType.SelectedIndex = 0;
        }

        /// <summary>
        /// Sub areas, and the org areas they belong to, are saved only from reports that are not
        /// org-area reports. Leaving an org-area report therefore keeps the earlier sub area state.
        /// The layout is saved only when one is selected.
        /// </summary>
        private void SaveCurrentSettings()
        {
            lastReport = currentReport;
            lastOrgAreas = currentOrgAreas;
            if (!currentIsOrgAreaReport)
            {
                lastSubAreas = currentSubAreas;
                lastOrgAreasForSubAreaRpt = currentOrgAreas;
            }
            lastComment = tbComment.Text;
            if (cbLayoutType.SelectedItem != null) lastLayoutType = (LayoutType)cbLayoutType.SelectedItem;
        }

        /// <summary>
        /// Limits the content width to the control width minus a 28 px margin, minus the scroll bar
        /// width when the scroll bar shows, with 20 px as the floor. Example: 300 wide with a 17 px
        /// scroll bar gives 255; a width of 40 with the scroll bar gives 20.
        /// </summary>
        void CustomFilter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int horizontalSpace = 28;
            double w = (this.RenderSize.Width - horizontalSpace);
            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                w -= SystemParameters.VerticalScrollBarWidth;
            w = (w < 20) ? 20 : w;
            dockPanel.MaxWidth = w;
        }

        #endregion

        #region Eventcontrol required functions

        private void cbTimeUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only when one item replaces another. A first selection, with nothing removed,
            // is ignored, so filling the list in code does not trigger a refresh.
            if ((e.AddedItems.Count + e.RemovedItems.Count) != 2) return;
            RefreshChangedTimeunit();
            HandleChangedData(false);
        }

        private void cbTimePeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((e.AddedItems.Count + e.RemovedItems.Count) != 2) return;
            if ((cbTimePeriod.SelectedItem == null) || currentTimePeriod == null) return;
            currentTimePeriod.Update();
            UpdateTimePeriod();
            HandleChangedData(false);
        }

        private void cbTimePeriod_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            cbTimePeriod.ToolTip = MakeTimePeriodTooltip();
        }

        private void tbOrgAreas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsValidTimePeriod()) return;
            if (EditOrgAreas())
            {
                HandleChangedData(true);
            }
        }

        private void tbOrgAreas_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Suppresses the tooltip while the org area text is empty.
            if ((string)tbOrgAreas.ToolTip == "")
                e.Handled = true;
        }

        private void tbSubAreas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsValidTimePeriod()) return;
            if (EditSubAreas())
            {
                HandleChangedData(true);
            }
        }

        private void tbSubAreas_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if ((string)tbSubAreas.ToolTip == "")
                e.Handled = true;
        }

        private void tbFilterParamValue_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (EditFilterParam())
            {
                HandleChangedData(true);
            }
        }

        private void tbFilterParamValue_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock tb = (TextBlock)e.Source;
            if (tb.Text == "")
                e.Handled = true;
        }

        private void tbTimePeriod_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateTimePeriod();
            HandleChangedData(false);
        }

        private void tbTimePeriod_ToolTipOpening_1(object sender, ToolTipEventArgs e)
        {
            tbTimePeriod.ToolTip = MakeTimePeriodTooltip();
        }

        private void tbComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            HandleChangedData(false);
        }

        #endregion

        #region Handling for Return in tbTimePeriod

        /// <summary>
        /// Return moves focus to the next control instead of staying in the box. The key is marked
        /// handled so nothing else processes it.
        /// </summary>
        private void tbTimePeriod_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                }
                e.Handled = true;
            }
        }

        #endregion

        #region DatagridmainFilterParams

        void dgMainFilterParams_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateTimePeriodTextBoxWidth();
            CropDataGridFieldsIfNecessary();
        }

        private void UpdateTimePeriodTextBoxWidth()
        {
            // A width of 0 means the combo box is not laid out yet; the box is then kept 17 px
            // narrower than it.
            if (cbTimePeriod.ActualWidth != 0)
                tbTimePeriod.Width = cbTimePeriod.ActualWidth - 17;
                
        }

        /// <summary>
        /// Makes the grid visible on its first binding update. Setting the second column to zero,
        /// laying out, then back to one star makes the grid recompute that column's width, after
        /// which labels and values are cropped to fit.
        /// </summary>
        private void dgMainFilterParams_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            if (dgMainFilterParams.Visibility != System.Windows.Visibility.Visible)
                dgMainFilterParams.Visibility = System.Windows.Visibility.Visible;

            dgMainFilterParams.Columns[1].Width = 0;
            dgMainFilterParams.UpdateLayout();
            dgMainFilterParams.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            UpdateTimePeriodTextBoxWidth();
            CropDataGridFieldsIfNecessary();
        }

        //this routine might need to be called out when the page is resized, but at the moment it is called out from the size changedrelated event handlers.
        private void CropDataGridFieldsIfNecessary()
        {

             
            string oldGuiName;
            string oldTextValue;
            bool cropChanged = false;
            if (dgMainFilterParams.DataContext != null)
            {
                // Each label is cropped to the maximum label width. Values are cropped only when
                // the value column, minus the edit time period button's width, leaves more than 20
                // px. Example: a column of 200 and a button of 24 leave 176, so values must
                // measure under 174 px.
                foreach (FilterParam fp in dgMainFilterParams.Items)
                {
                    oldGuiName = fp.CroppableGuiName;
                    oldTextValue = fp.CroppableShortValue;

                    //checks if the GuiName is too long for the visible space.
                    fp.UpdateCroppableString(text => GuiTools.MeasureTextSizeInPixels(text, dgMainFilterParams.FontFamily, dgMainFilterParams.FontStyle, dgMainFilterParams.FontWeight, dgMainFilterParams.FontStretch, dgMainFilterParams.FontSize).Width < Constants.MaxLabelSizeInPixels);
                    
                    if (dgMainFilterParams.Columns[1].ActualWidth - btnEditTimePeriod.ActualWidth > 20)
                        fp.UpdateCroppableValueString(text => GuiTools.MeasureTextSizeInPixels(text, dgMainFilterParams.FontFamily, dgMainFilterParams.FontStyle, dgMainFilterParams.FontWeight, dgMainFilterParams.FontStretch, dgMainFilterParams.FontSize).Width < (dgMainFilterParams.Columns[1].ActualWidth - btnEditTimePeriod.ActualWidth - 2));

                    // The grid is refreshed only when a cropped text actually changed, once after
                    // the loop, since a refresh during the enumeration ends it.
                    if ((fp.CroppableGuiName != oldGuiName) || (fp.CroppableShortValue != oldTextValue))
                        cropChanged = true;

                }
                if (cropChanged)
                    dgMainFilterParams.Items.Refresh();
            }
            
        }
        #endregion


        #region Handling for unsaved filters
        /// <summary>
        /// Reports whether the selected named filter has unsaved edits. It returns false when
        /// nothing is selected.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if (cbFilters == null) return false;
            FilterListItem fi = cbFilters.SelectedItem as FilterListItem;
            if (fi == null) return false;
            else return fi.IsChanged;
        }

        /// <summary>
        /// Answering yes means the edits may be dropped.
        /// </summary>
        public bool SkipUnsavedChanges()
        {
            if (!GuiTools.ShowYesNoDialog(BriraTor.ReportGui.Properties.ReportLanguage.CONFIRM_UNSAVED_CHANGES_IN_FILTER_TEXT, ""))
            {
                return false;
            }
            else return true;
        }

        #endregion

        #region Filter buttons
        /// <summary>
        /// The button is disabled while ShowReport runs and enabled again after it returns or
        /// fails. Errors that escape ShowReport are logged and shown as a generic report error.
        /// </summary>
        private void btnShowReport_Click(object sender, RoutedEventArgs e)
        {
            btnShowReport.IsEnabled = false;
            try
            {
                ShowReport();
            }
            catch (Exception ex)
            {
                LogHandler.LogError(this, "btnShowReport_Click", "Error when showing report [Message, Exception]", ex.Message, ex);
                MessageBox.Show(BriraTor.ReportGui.Properties.ReportLanguage.WSFILTER_UNEXPECTED_CRYSTAL_ERROR_TEXT, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            btnShowReport.IsEnabled = true;
        }

        private void btnEditFilterParam_Click(object sender, RoutedEventArgs e)
        {
            if (EditFilterParam())
                HandleChangedData(true);
        }

        private void btnEditOrgArea_Click(object sender, RoutedEventArgs e)
        {
            if (!IsValidTimePeriod()) return;
            if (EditOrgAreas())
            {
                HandleChangedData(true);
            }
        }

        private void btnEditSubArea_Click(object sender, RoutedEventArgs e)
        {
            if (!IsValidTimePeriod()) return;
            if (EditSubAreas())
            {
                HandleChangedData(true);
            }
        }

        private void btnEditTimePeriod_Click(object sender, RoutedEventArgs e)
        {
            if (EditTimePeriod())
                HandleChangedData(false);
        }

        private void btnAddSubFilterParam_Click(object sender, RoutedEventArgs e)
        {
            if (AddSubFilterParam())
                HandleChangedData(true);
        }

        /// <summary>
        /// Opens the schedule dialog for the current report. After a confirmed job, this panel is
        /// disabled while the schedule workspace opens that job for editing.
        /// </summary>
        private void btnScheduleReport_Click(object sender, RoutedEventArgs e)
        {
            DialogCreateSchedule f = new DialogCreateSchedule(mainWindow, currentReport);
            f.Owner = mainWindow;
            bool? res = f.ShowDialog();

            if (res == true && res != null)
            {
                IsEnabled = false; // Hindra användaren att modifiera filtret i DETTA fönstret medan användaren jobbar med en annan jobb
                mainWindow.myScheduleWorkspace.PrepareSelectAndModifyJob(f.ReportJob);
                mainWindow.SelectScheduleWorkspace();
            }

        }

        private void btnResetFilter_Click(object sender, RoutedEventArgs e)
        {
            ResetFilter();
        }

        private void btnDeleteFilter_Click(object sender, RoutedEventArgs e)
        {
            DeleteFilter();
        }

        private void btnSaveFilterAs_Click(object sender, RoutedEventArgs e)
        {
            SaveFilterAs();
        }

        private void btnSaveFilter_Click(object sender, RoutedEventArgs e)
        {
            SaveFilter();
        }

        #endregion

        /// <summary>
        /// Each time the panel becomes visible again, the period control and its validity are
        /// refreshed, since the period may depend on the moment it is built.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (currentTimePeriod != null && (bool)e.NewValue)
            {
                currentTimePeriod.Update();
                UpdateTimePeriod();
            }
        }


    }
}
