/*
 * Edits one tailored report in a WPF user control. SelectReport clones a report from a collection
 * entry into the static currentReport, and SelectCurrentReport copies its settings into the
 * controls. Each event handler writes a change back to that clone and calls EvaluateSave, which
 * enables the save button only while the report is changed and complete. Formulas and groupings
 * live both in the report's lists and in bound ObservableCollections, and each add, remove or move
 * updates both. Simple formulas are reparsed on each edit and can be expanded into complex ones,
 * which are checked through a CrystalControl created on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.IO;
using BriraTor.CGCommon;
using BriraTor.ReportLib;
using static BriraTor.ReportLib.DbPort;
using BriraTor.ReportEngine;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriraTor.ReportGui.GuiControls
{
    /// <summary>
    /// Interaction logic for WorkspaceCreate.xaml
    /// </summary>
    public partial class WorkspaceCreate : UserControl
    {
        /// <summary>
        /// Cast taken when the control is constructed, so the main window must already exist and be
        /// a MainWindow, or the cast throws. It is the only route to the sibling select and filter
        /// panels and to the default workspace.
        /// </summary>
        MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;

        //---------------------------------------------
        //---------------------------------------------
        // STATIC FIELDS
        //---------------------------------------------
        //---------------------------------------------
        private static TailoredReport currentReport = null;
        /// <summary>
        /// Formula shown in the detail tabs; null means none is selected, and
        /// UpdateFormulaDetailsGUI then disables both tabs. Like the other fields in this block it
        /// is static, so all instances of this control share it.
        /// </summary>
        private static TailoredReportFormula formulaBeingChanged = null;
        /// <summary>
        /// Built by InitVerifyFormulaControl on the first complex-formula check and set back to
        /// null by SelectReport and DeselectReport. While set it may own files on disk, and
        /// DeselectReport deletes its FileName and SchemaFileName files.
        /// </summary>
        private static CrystalControl verifyFormulaControl = null;
        /// <summary>
        /// Collection entry the current report came from. buttonChange_Click writes the saved name
        /// and the Complete flag back to it, so lists showing the entry match the database without
        /// a reload.
        /// </summary>
        private static ReportOrStatCollection currentRptStatColl = null;

        //---------------------------------------------
        //---------------------------------------------
        // CUSTOM INITIALIZATION
        //---------------------------------------------
        //---------------------------------------------
        public WorkspaceCreate()
        {
            // Must run first: it creates the named controls that InitWindow and every handler
            // below use.
            this.InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(WorkspaceCreate_SizeChanged);
            // The workspace starts dimmed and stays so until SelectCurrentReport loads a report
            // and raises the opacity.
            InitWindow();
        }


        /// <summary>
        /// Limits the workspace panel to the rendered width minus 20. For example, an 820-wide
        /// control gives the panel a MaxWidth of 800, so its content is not drawn under the
        /// scrollbar.
        /// </summary>
        private void WorkspaceCreate_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int providedWidth = 20; // To compensate for scrollbar width and bad window second anchor point positioning i MainWindow
            double maxWidth = this.RenderSize.Width - providedWidth;
            spReportWorkspace.MaxWidth = maxWidth;
        }

        private void InitWindow()
        {
            this.Opacity = GuiTools.WindowOpacityOff;
        }


        //---------------------------------------------
        //---------------------------------------------
        // PUBLIC METHODS
        //---------------------------------------------
        //---------------------------------------------

        public Boolean CompleteAndSaved()
        {
            // True only when a report is loaded, it reports itself complete, and the save button
            // is disabled. EvaluateSaveInternal disables that button when nothing is unsaved, so a
            // complete report with the button off has no pending edits. Example: right after
            // buttonChange_Click succeeds this returns true; after one more keystroke it returns
            // false.
            if (currentReport != null && currentReport.Complete && !buttonChange.IsEnabled)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the workspace to its empty state. It dims the control, drops the report, and
        /// deletes the verification control's two files when that control exists with a non-empty
        /// FileName. It then re-enables the modify button, lets scheduling follow the show button's
        /// state, and has the main window switch back to its default workspace.
        /// </summary>
        public void DeselectReport()
        {
            this.Opacity = GuiTools.WindowOpacityOff;
            currentReport = null;
            if (verifyFormulaControl != null && verifyFormulaControl.FileName != "")
            {
                File.Delete(verifyFormulaControl.FileName);
                File.Delete(verifyFormulaControl.SchemaFileName);
            }
            verifyFormulaControl = null;
            mainWindow.myCustomSelect.btnModifyReport.IsEnabled = true;
            mainWindow.myCustomFilter.btnScheduleReport.IsEnabled = mainWindow.myCustomFilter.btnShowReport.IsEnabled;
            mainWindow.SelectDefaultWorkspace();
        }

        /// <summary>
        /// A null entry behaves like deselecting. Otherwise the previous report and its verify
        /// control are dropped first. Only entries that are reports get loaded; for any other entry
        /// currentReport stays null and the form is not refreshed. Scheduling in the filter panel
        /// is switched off for every non-null entry.
        /// </summary>
        public void SelectReport(ReportOrStatCollection rptStatColl)
        {
            if (rptStatColl == null)
            {
                DeselectReport();
                return;
            }
            currentReport = null;
            // With the old control dropped, InitVerifyFormulaControl builds a new one bound to the
            // newly loaded report instead of reusing one bound to the previous report.
            verifyFormulaControl = null;
            currentRptStatColl = rptStatColl;

            if (rptStatColl.IsReport())
            {
                TailoredReport report = rptStatColl.GetTailoredReport();
                // The workspace edits the object returned by Clone, not the report held by the
                // entry; buttonChange_Click saves that working object.
                currentReport = report.Clone();
                SelectCurrentReport();
            }
            mainWindow.myCustomFilter.btnScheduleReport.IsEnabled = false;
        }

        /// <summary>
        /// Loads every control from currentReport and resets the formula and grouping editing
        /// state. Setting Text, IsChecked and SelectedItem raises WPF change events, so any
        /// handlers attached to them run during loading and may write the same values back and call
        /// EvaluateSave. currentReport must therefore be set before this runs. At the end the
        /// filter panel is asked to refresh its show-report button.
        /// </summary>
        private void SelectCurrentReport()
        {
            if (currentReport == null)
            {
                DeselectReport();
                return;
            }

            this.Opacity = GuiTools.WindowOpacityOn;
            // The collection label comes from the report's own statistic collection, not from the
            // entry passed to SelectReport.
            labelCollection.Content = GuiTools.ContentQuoteUnderscore(currentReport.StatCollection.GuiName);
            textBoxGuiName.Text = currentReport.GuiName;
            // The name field is marked complete and its background reset to the system window
            // brush, so no marking from the previously loaded report remains.
            GuiTools.SetContentState(textBoxGuiName, GuiTools.ContentState.Complete);
            textBoxGuiName.SetResourceReference(Control.BackgroundProperty, SystemColors.WindowBrushKey);
            // Global reports show the global icon and can be published; personal reports show the
            // personal icon and the publish button is disabled.
            if (currentReport.Global)
            {
                imagePersonal.Visibility = Visibility.Hidden;
                imageGlobal.Visibility = Visibility.Visible;
                buttonPublish.IsEnabled = true;
            }
            else
            {
                imagePersonal.Visibility = Visibility.Visible;
                imageGlobal.Visibility = Visibility.Hidden;
                buttonPublish.IsEnabled = false;
            }

            textBoxInfo.Text = currentReport.InfoText;

            // Media:
            cbCallIncoming.IsEnabled = (currentReport.StatCollection.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.incoming)) != null);
            // Each media checkbox is enabled only when the statistic collection offers that media
            // and direction pair, and is checked when the report's own Media list contains it. A
            // pair held by the report but not offered by the collection therefore shows checked
            // and disabled.
            cbCallOutgoing.IsEnabled = (currentReport.StatCollection.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.outgoing)) != null);
            cbCallCampaign.IsEnabled = (currentReport.StatCollection.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.campaign)) != null);
            cbEmailIncoming.IsEnabled = (currentReport.StatCollection.Media.Find(m => (m.Media == Media.email && m.Direction == Direction.incoming)) != null);
            cbChatIncoming.IsEnabled = (currentReport.StatCollection.Media.Find(m => (m.Media == Media.chat && m.Direction == Direction.incoming)) != null);
            // Checking a box can raise its Checked handler. Those handlers add a pair only when
            // Find returns null, so loading does not put the same pair into the list twice.
            cbCallIncoming.IsChecked = !(currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.incoming)) == null);
            cbCallOutgoing.IsChecked = !(currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.outgoing)) == null);
            cbCallCampaign.IsChecked = !(currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.campaign)) == null);
            cbEmailIncoming.IsChecked = !(currentReport.Media.Find(m => (m.Media == Media.email && m.Direction == Direction.incoming)) == null);
            cbChatIncoming.IsChecked = !(currentReport.Media.Find(m => (m.Media == Media.chat && m.Direction == Direction.incoming)) == null);

            // Layout, Grouping and Flags
            comboBoxLayout.ItemsSource = DbCache.AllTailoredLayouts;
            // The layout list comes from the cache. ComboBox matches SelectedItem by equality, so
            // a report layout that is not in that list leaves no item selected.
            comboBoxLayout.SelectedItem = currentReport.Layout;

            chkDisablePageHeader.IsChecked = currentReport.DisablePageHeader;
            chkEnableWideColumns.IsEnabled = true;
            chkEnableWideColumns.IsChecked = currentReport.WideColumns;
            chkDisableDrillDown.IsChecked = currentReport.DisableDrillDown;
            chkDisableGroupFooter.IsChecked = currentReport.DisableGroupFooter;
            chkDisableGroupHeader.IsChecked = currentReport.DisableGroupHeader;
            chkEnableGroupPageBreak.IsChecked = currentReport.EnableGroupPageBreak;
            chkDisableGroupSeparator.IsChecked = currentReport.DisableGroupSeparator;
            chkDisableTotaling.IsChecked = currentReport.DisableTotaling;
            // Only the time units of the collection's units are offered. Picking one runs
            // comboBoxTimeUnit_SelectionChanged, which may refuse it and switch back.
            comboBoxTimeUnit.ItemsSource = currentReport.StatCollection.Units.Select(u => u.TimeUnit);
            comboBoxTimeUnit.SelectedItem = currentReport.TimeUnit;

            // Formulas
            formulaBeingChanged = null;
            // The editor is cleared while formulaBeingChanged is null, so
            // textBoxFormulaName_TextChanged returns early and writes no name into any formula.
            textBoxFormulaName.Text = "";
            // This bound collection is a separate list built from the report's formulas. Adds and
            // removes change both lists; moves rebuild the report's list from this one.
            ObservableCollection<TailoredReportFormula> mFollCollForm = new ObservableCollection<TailoredReportFormula>(currentReport.Formulas);
            listBoxFormulas.ItemsSource = mFollCollForm;
            // An empty formula list is flagged as missing and a non-empty one as complete, so the
            // user sees that a report needs at least one formula.
            if (mFollCollForm.Count() == 0)
            {
                GuiTools.SetContentState(listBoxFormulas, GuiTools.ContentState.Missing);
            }
            else
            {
                GuiTools.SetContentState(listBoxFormulas, GuiTools.ContentState.Complete);
            }
            GuiTools.SetContentState(textBoxFormulaName, GuiTools.ContentState.Complete);

            // Grouping
            ObservableCollection<Term> mFollCollGroup = new ObservableCollection<Term>(currentReport.Groupings);
            // Groupings follow the same pattern as formulas: a bound copy of the report's list,
            // flagged missing when empty.
            listBoxGroupBy.ItemsSource = mFollCollGroup;
            if (mFollCollGroup.Count() == 0)
            {
                GuiTools.SetContentState(listBoxGroupBy, GuiTools.ContentState.Missing);
            }
            else
            {
                GuiTools.SetContentState(listBoxGroupBy, GuiTools.ContentState.Complete);
            }

            // GroupByTerm selection
            if (checkBoxAllGroupByTerms.IsChecked.Value)
            {
                // With "all terms" checked, the grouping candidates are terms with no time-unit
                // restriction or restricted to the report's unit. Otherwise only the dimensional
                // terms among them are offered.
                comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);
            }
            else
            {
                comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.DimensionalTerm && (t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit));
            }
            // The selection handler is called directly because assigning SelectedIndex 0 raises no
            // event when the index was already 0. This way the add-grouping button always reflects
            // the freshly bound list.
            comboBoxGroupByTerm.SelectedIndex = 0;
            comboBoxGroupByTerm_SelectionChanged(null, null);

            // FormulaTerm selection
            // Filter for layout change not needed because
            // one term restricted to a time unit cannot be mixed with another restricted to another timeunit 
            comboBoxFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);
            // The formula term pickers and the popup term list share one rule: unrestricted terms
            // plus those restricted to the report's time unit. Index 0 preselects the first
            // candidate.
            comboBoxFormulaTerm.SelectedIndex = 0;

            // TermList
            // Filter for layout change not needed because
            // one term restricted to a time unit cannot be mixed with another restricted to another timeunit 
            listBoxFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);

            // ComplexFormulaTerm selection
            // Filter for layout change not needed because
            // one term restricted to a time unit cannot be mixed with another restricted to another timeunit 
            comboBoxComplexFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);
            // Preselecting the first term lets the three complex-formula insert buttons be used at
            // once when the list is not empty.
            comboBoxComplexFormulaTerm.SelectedIndex = 0;

            // The filter panel is refreshed last, after every control holds the new report's
            // values.
            mainWindow.myCustomFilter.UpdateShowReportButton();
        }

        /// <summary>
        /// Reads the report's own DbSaveStatus. With no report loaded it returns false, so
        /// buttonClose_Click closes without asking.
        /// </summary>
        public bool HasWorkspaceChanged()
        {
            if (currentReport != null && currentReport.DbSaveStatus == SaveStatus.Changed)
                return true;
            return false;
        }
        //---------------------------------------------
        //---------------------------------------------
        // PRIVATE METHODS
        //---------------------------------------------
        //---------------------------------------------

        private void UpdateFormulasButtons()
        {
            // Sets remove, up and down from the selection's position. Nothing selected disables
            // all three; a sole item can be removed but not moved; the first of several can only
            // move down; the last can only move up; any other can move both ways. Example: with 3
            // formulas and index 2 selected, up is on and down is off. Add is always on.
            ObservableCollection<TailoredReportFormula> mFollCollForm = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
            buttonAddFormula.IsEnabled = true;

            if (listBoxFormulas.SelectedItem == null)
            {
                buttonRemoveFormula.IsEnabled = false;
                buttonFormulaUp.IsEnabled = false;
                buttonFormulaDown.IsEnabled = false;
                return;
            }

            if (listBoxFormulas.SelectedIndex == 0 && mFollCollForm.Count() == 1)
            {
                buttonRemoveFormula.IsEnabled = true;
                buttonFormulaUp.IsEnabled = false;
                buttonFormulaDown.IsEnabled = false;
                return;
            }

            if (listBoxFormulas.SelectedIndex == 0 && mFollCollForm.Count() > 1)
            {
                buttonRemoveFormula.IsEnabled = true;
                buttonFormulaUp.IsEnabled = false;
                buttonFormulaDown.IsEnabled = true;
                return;
            }

            if (listBoxFormulas.SelectedIndex == mFollCollForm.Count() - 1)
            {
                buttonRemoveFormula.IsEnabled = true;
                buttonFormulaUp.IsEnabled = true;
                buttonFormulaDown.IsEnabled = false;
                return;
            }

            buttonRemoveFormula.IsEnabled = true;
            buttonFormulaUp.IsEnabled = true;
            buttonFormulaDown.IsEnabled = true;
        }

        /// <summary>
        /// Shows the tab that matches the formula's type: tab 0 with the simple grid for a simple
        /// formula, and tab 1 with the complex grid for any other non-null formula, which is cast
        /// as complex. With nothing selected both tabs are disabled and hidden and tab 0 is shown.
        /// Filling the text boxes can raise their TextChanged events, which write the text back to
        /// the same formula.
        /// </summary>
        private void UpdateFormulaDetailsGUI()
        {
            if (formulaBeingChanged == null)
            {
                (tabControlFormula.Items[0] as TabItem).IsEnabled = false;
                gridSimple.Visibility = Visibility.Hidden;
                (tabControlFormula.Items[1] as TabItem).IsEnabled = false;
                gridComplex.Visibility = Visibility.Hidden;
                tabControlFormula.SelectedIndex = 0;
            }
            else if (formulaBeingChanged is TailoredReportSimpleFormula)
            {
                (tabControlFormula.Items[0] as TabItem).IsEnabled = true;
                gridSimple.Visibility = Visibility.Visible;
                (tabControlFormula.Items[1] as TabItem).IsEnabled = false;
                gridComplex.Visibility = Visibility.Hidden;
                tabControlFormula.SelectedIndex = 0;
                textBoxFormulaName.Text = formulaBeingChanged.GuiDescription;
                TailoredReportSimpleFormula formulaBeingChangedSimple = formulaBeingChanged as TailoredReportSimpleFormula;
                // The box shows the parser's external representation, the form the user edits, and
                // textBoxSimple_TextChanged parses it back through the same property.
                textBoxSimple.Text = formulaBeingChangedSimple.SimpleFormulaParser.ExternalRepresentation;
                // The format list is rebound for each simple formula before that formula's own
                // format is selected in it.
                comboBoxFormat.ItemsSource = DbCache.AllFormulaFormats;
                comboBoxFormat.SelectedItem = formulaBeingChangedSimple.FormulaFormat;
            }
            else
            {
                (tabControlFormula.Items[0] as TabItem).IsEnabled = false;
                gridSimple.Visibility = Visibility.Hidden;
                (tabControlFormula.Items[1] as TabItem).IsEnabled = true;
                gridComplex.Visibility = Visibility.Visible;
                tabControlFormula.SelectedIndex = 1;
                textBoxFormulaName.Text = formulaBeingChanged.GuiDescription;
                TailoredReportComplexFormula formulaBeingChangedComplex = formulaBeingChanged as TailoredReportComplexFormula;
                textBoxFormulaDetails.Text = formulaBeingChangedComplex.ExternalDataFormula;
                textBoxFormulaGrouping.Text = formulaBeingChangedComplex.ExternalGroupFormula;
                textBoxFormulaTotaling.Text = formulaBeingChangedComplex.ExternalTotalingFormula;
                // The check button stays available until the complex formula has passed
                // validation, and it is disabled once it has.
                buttonCheckFormula.IsEnabled = !formulaBeingChangedComplex.ValidatedOk;
                // Each of the three parts is marked error or complete from the flags set by the
                // last check, so earlier failures show again when the formula is reselected.
                if (!formulaBeingChangedComplex.DataFormulaCorrect)
                    GuiTools.SetContentState(textBoxFormulaDetails, GuiTools.ContentState.Error);
                else
                    GuiTools.SetContentState(textBoxFormulaDetails, GuiTools.ContentState.Complete);

                if (!formulaBeingChangedComplex.GroupFormulaCorrect)
                    GuiTools.SetContentState(textBoxFormulaGrouping, GuiTools.ContentState.Error);
                else
                    GuiTools.SetContentState(textBoxFormulaGrouping, GuiTools.ContentState.Complete);

                if (!formulaBeingChangedComplex.TotalingFormulaCorrect)
                    GuiTools.SetContentState(textBoxFormulaTotaling, GuiTools.ContentState.Error);
                else
                    GuiTools.SetContentState(textBoxFormulaTotaling, GuiTools.ContentState.Complete);
            }
        }

        /// <summary>
        /// Up and down follow the same position rules as UpdateFormulasButtons. Remove is on
        /// whenever an item is selected in a non-empty list, and all three are off with no
        /// selection.
        /// </summary>
        private void UpdateGroupByButtons()
        {
            ObservableCollection<Term> mFollCollGroup = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;

            if (listBoxGroupBy.SelectedItem == null)
            {
                buttonGroupByTermRemove.IsEnabled = false;
                buttonGroupByTermUp.IsEnabled = false;
                buttonGroupByTermDown.IsEnabled = false;
                return;
            }

            if (listBoxGroupBy.SelectedIndex == 0 && mFollCollGroup.Count() == 1)
            {
                buttonGroupByTermUp.IsEnabled = false;
                buttonGroupByTermDown.IsEnabled = false;
            }
            else if (listBoxGroupBy.SelectedIndex == 0 && mFollCollGroup.Count() > 1)
            {
                buttonGroupByTermUp.IsEnabled = false;
                buttonGroupByTermDown.IsEnabled = true;
            }
            else if (listBoxGroupBy.SelectedIndex == mFollCollGroup.Count() - 1)
            {
                buttonGroupByTermUp.IsEnabled = true;
                buttonGroupByTermDown.IsEnabled = false;
            }
            else
            {
                buttonGroupByTermUp.IsEnabled = true;
                buttonGroupByTermDown.IsEnabled = true;
            }
            if (mFollCollGroup.Count() < 1)
            {
                buttonGroupByTermRemove.IsEnabled = false;
            }
            else
            {
                buttonGroupByTermRemove.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs after every edit: it first sets the save button, then lets the filter panel refresh
        /// its show-report button against the new state.
        /// </summary>
        private void EvaluateSave()
        {
            EvaluateSaveInternal();
            mainWindow.myCustomFilter.UpdateShowReportButton();
        }

        /// <summary>
        /// Save is enabled only when the report has unsaved changes and is complete. Changed but
        /// incomplete, or unchanged, leaves it off. CompleteAndSaved reads this button's state
        /// back, so the button is part of how saved status is reported.
        /// </summary>
        private void EvaluateSaveInternal()
        {
            chkEnableWideColumns.IsEnabled = true;

            if (currentReport.DbSaveStatus == SaveStatus.Changed)
            {
                if (!currentReport.Complete)
                {
                    buttonChange.IsEnabled = false;
                }
                else
                {
                    buttonChange.IsEnabled = true;
                }
            }
            else
            {
                buttonChange.IsEnabled = false;
            }
        }

        /// <summary>
        /// Replaces the current selection in the simple formula box with the term written as
        /// {GuiName}, then reparses the whole text. Any exception from the parser marks the box as
        /// error, disables expansion and marks the formula not validated. A formula still carrying
        /// the default new-formula name takes the term's name and default format. A null term, such
        /// as Enter with nothing picked, is ignored.
        /// </summary>
        private void InsertTerm(Term t)
        {
            if (t == null)
                return;
            textBoxSimple.SelectedText = "{" + t.GuiName + "}";
            // Moves the caret to the end of the inserted text with no selection. Example: a caret
            // at 4 and the term {Calls} (7 characters) leave the caret at 11.
            textBoxSimple.SelectionStart = textBoxSimple.SelectionStart + textBoxSimple.SelectionLength;
            textBoxSimple.SelectionLength = 0;
            TailoredReportSimpleFormula formulaBeingChangedSimple = formulaBeingChanged as TailoredReportSimpleFormula;
            try
            {
                formulaBeingChangedSimple.SimpleFormulaParser.ExternalRepresentation = textBoxSimple.Text;
                // Only the first term inserted into a freshly added formula renames it; once the
                // name differs from the default, later inserts keep it.
                if (textBoxFormulaName.Text == Properties.ReportLanguage.NEW_FORMULA_DEFAULT_NAME_TEXT)
                {
                    textBoxFormulaName.Text = t.GuiName;
                    comboBoxFormat.SelectedItem = t.DefaultFormulaFormat;
                }
                GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Complete);
                buttonExpandToComplex.IsEnabled = true;
                formulaBeingChangedSimple.ValidatedOk = true;
            }
            catch
            {
                GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Error);
                buttonExpandToComplex.IsEnabled = false;
                formulaBeingChangedSimple.ValidatedOk = false;
            }

            EvaluateSave();
        }

        /// <summary>
        /// Widens a selection in the simple formula box so it covers whole parser tokens. If the
        /// caret sits strictly inside the selection, nothing changes. Otherwise the start snaps to
        /// the start of the token found at the selection start. The end extends to the token found
        /// at the selection end; EndPos is inclusive, hence the +1. Example: an empty selection at
        /// 5 inside a token spanning 3 to 8 becomes start 3, length 6.
        /// </summary>
        private void SelectWholeWords()
        {
            TailoredReportSimpleFormula formulaBeingChangedSimple = formulaBeingChanged as TailoredReportSimpleFormula;
            if (formulaBeingChangedSimple == null)
                return;
            if (textBoxSimple.CaretIndex > textBoxSimple.SelectionStart && textBoxSimple.CaretIndex < textBoxSimple.SelectionStart + textBoxSimple.SelectionLength)
                return;

            FormulaParser.Parser parser = formulaBeingChangedSimple.SimpleFormulaParser;
            int posFrom = textBoxSimple.SelectionStart;
            int posTo = posFrom + textBoxSimple.SelectionLength;

            // A null token leaves the matching end of the selection as it was, so positions
            // outside any token are not moved.
            FormulaParser.Token tokenFrom = parser.GetToken(posFrom);
            if (tokenFrom != null)
            {
                textBoxSimple.SelectionStart = tokenFrom.StartPos;
                textBoxSimple.SelectionLength = posTo - tokenFrom.StartPos;
            }

            FormulaParser.Token tokenTo = parser.GetToken(posTo);
            if (tokenTo != null)
            {
                textBoxSimple.SelectionLength = tokenTo.EndPos + 1 - textBoxSimple.SelectionStart;
            }
        }

        /// <summary>
        /// Case-insensitive substring match on the term's GUI name, and non-Term items never pass.
        /// Example: the filter "call" keeps a term named "Incoming Calls".
        /// </summary>
        private Boolean termFilter(Object o, String filter)
        {
            Term t = o as Term;
            if (t == null)
                return false;
            return t.GuiName.ToLower().Contains(filter.ToLower());
        }

        /// <summary>
        /// Opens the publish dialog modally for the working copy. SelectCurrentReport enables this
        /// button only for global reports.
        /// </summary>
        private void buttonPublish_Click(object sender, RoutedEventArgs e)
        {
            PublishWindow w = new PublishWindow(mainWindow, currentReport);
            w.ShowDialog();
        }

        /// <summary>
        /// Writes the working copy to the database, then copies its name into both name fields of
        /// the collection entry and marks the entry complete. On a stored-procedure error the
        /// mapped status text is shown and the button stays enabled so the save can be retried.
        /// This handler catches no other exception type.
        /// </summary>
        private void buttonChange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                currentReport.SaveToDb(null);
                // The chained assignment gives FullGuiName and GuiName the same report name.
                currentRptStatColl.GuiName = currentRptStatColl.FullGuiName = currentReport.GuiName;
                currentRptStatColl.Complete = true;
                buttonChange.IsEnabled = false;
                mainWindow.myCustomFilter.UpdateShowReportButton();
            }
            catch (StoredProcedureException ex)
            {
                String m = String.Format(Properties.ReportLanguage.ERROR_SAVING_REPORT_FMT, StoredProcedureReturnStatusText.MapToText(ex));
                MessageBox.Show(m, "", MessageBoxButton.OK, MessageBoxImage.Error);
                buttonChange.IsEnabled = true;
            }
        }

        /// <summary>
        /// Every keystroke goes straight into the report's name. A blank or whitespace-only name
        /// marks the field missing, which the report's Complete flag can then reflect when
        /// EvaluateSave runs.
        /// </summary>
        private void textBoxGuiName_TextChanged(object sender, TextChangedEventArgs e)
        {
            currentReport.GuiName = textBoxGuiName.Text;

            if (String.IsNullOrWhiteSpace(currentReport.GuiName))
                GuiTools.SetContentState(textBoxGuiName, GuiTools.ContentState.Missing);
            else
                GuiTools.SetContentState(textBoxGuiName, GuiTools.ContentState.Complete);

            EvaluateSave();
        }

        /// <summary>
        /// Only a real change of layout is applied. Formulas beyond the new layout's limit are
        /// kept, and the user only gets a warning. Example: switching to a layout with MaxFormulas
        /// 4 while 6 formulas exist shows the warning with 4, and all 6 stay in the report.
        /// </summary>
        private void comboBoxLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxLayout.SelectedItem == null)
                return;
            TailoredReportLayout l = comboBoxLayout.SelectedItem as TailoredReportLayout;
            if (currentReport.Layout != l)
            {
                currentReport.Layout = l;

                ObservableCollection<TailoredReportFormula> mFollCollForm = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;

                // On the first load the layout is bound before the formula list has an
                // ItemsSource. The layout is then stored, but the count check and EvaluateSave are
                // skipped.
                if (mFollCollForm == null) return;

                if (currentReport.Layout.MaxFormulas < mFollCollForm.Count())
                {
                    String m = String.Format(Properties.ReportLanguage.WSCREATE_LAYOUT_MAX_COLUMNS_WARNING_FMT, currentReport.Layout.MaxFormulas);
                    MessageBox.Show(m, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                EvaluateSave();
            }
        }

        /// <summary>
        /// The tooltip text is rebuilt each time it opens, so it always shows the limit of the
        /// layout selected at that moment.
        /// </summary>
        private void comboBoxLayout_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (comboBoxLayout.SelectedItem == null)
                return;
            TailoredReportLayout l = comboBoxLayout.SelectedItem as TailoredReportLayout;
            comboBoxLayout.ToolTip = String.Format(Properties.ReportLanguage.WSCREATE_LAYOUT_TOOLTIP_FMT, l.MaxFormulas);
        }

        /// <summary>
        /// Refuses a time unit that would leave terms in use out of range: a grouping restricted to
        /// another unit, or a simple formula whose parser contains such a term. On refusal a
        /// message is shown and the combo box goes back to the report's current unit, which raises
        /// this handler again for that unit. On acceptance the unit is stored and all four term
        /// pickers are filtered again for it.
        /// </summary>
        private void comboBoxTimeUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxTimeUnit.SelectedItem == null)
                return;

            TimeUnit tu = comboBoxTimeUnit.SelectedItem as TimeUnit;

            // Check to terms having timeunitrestriction <> tu can be removed from grouping
            Boolean timeUnitOk = true;
            if (currentReport.Groupings.Where(t => t.TimeUnitRestriction != null && t.TimeUnitRestriction != tu).Count() > 0)
            {
                timeUnitOk = false;
            }
            // Terms that the candidate unit rules out. Example: with unit A chosen, a term
            // restricted to unit B is listed, while unrestricted terms and terms restricted to A
            // are not.
            List<Term> termsNotCompatibleWithTimeUnit = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction != null && t.TimeUnitRestriction != tu).ToList();
            foreach (TailoredReportFormula f in currentReport.Formulas)
            {
                if (f is TailoredReportSimpleFormula)
                {
                    TailoredReportSimpleFormula sf = f as TailoredReportSimpleFormula;
                    foreach (Term t in termsNotCompatibleWithTimeUnit)
                    {
                        if (sf.SimpleFormulaParser.ContainsTerm(t))
                        {
                            timeUnitOk = false;
                            break;
                        }
                    }
                }
                // Stops scanning the remaining formulas as soon as one conflict is found.
                if (!timeUnitOk)
                    break;
            }
            if (!timeUnitOk)
            {
                MessageBox.Show(Properties.ReportLanguage.WSCREATE_CANNOT_CHANGE_UNIT_TEXT);
                comboBoxTimeUnit.SelectedItem = currentReport.TimeUnit;
                return;
            }
            // Stored only after both checks pass, because the filters below read
            // currentReport.TimeUnit.
            currentReport.TimeUnit = tu;

            // GroupByTerm selection
            // Check for different timeunit not needed because tests earlier in this methohd
            if (checkBoxAllGroupByTerms.IsChecked.Value)
            {
                comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);
            }
            else
            {
                comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.DimensionalTerm && (t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit));
            }
            // Each picker is reset to its first candidate, so no term from the previous filter
            // stays selected.
            comboBoxGroupByTerm.SelectedIndex = 0;

            // FormulaTerm selection
            // Check for different timeunit not needed because tests earlier in this methohd
            comboBoxFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);
            comboBoxFormulaTerm.SelectedIndex = 0;

            // TermList
            // Check for different timeunit not needed because tests earlier in this methohd
            listBoxFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);

            // ComplexFormulaTerm selection
            // Check for different timeunit not needed because tests earlier in this methohd
            comboBoxComplexFormulaTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);
            comboBoxComplexFormulaTerm.SelectedIndex = 0;

            EvaluateSave();
        }

        /// <summary>
        /// The free info text has no required state; each edit is stored and the save state
        /// updated.
        /// </summary>
        private void textBoxInfo_TextChanged(object sender, TextChangedEventArgs e)
        {
            currentReport.InfoText = textBoxInfo.Text;
            EvaluateSave();
        }

        // Media
        private void cbCallIncoming_Checked(object sender, RoutedEventArgs e)
        {
            // Checked handlers add the media and direction pair only when it is missing, so a
            // repeated Checked event adds no duplicate. Unchecked handlers remove the pair if
            // present. The four other pairs below follow the same pattern.
            if (currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.incoming)) == null)
            {
                currentReport.Media.Add(new ReportMedia(Media.call, Direction.incoming));
            }
            EvaluateSave();
        }

        private void cbCallIncoming_Unchecked(object sender, RoutedEventArgs e)
        {
            // Find returns the first match; since Checked never adds a pair twice, removing that
            // one clears the pair.
            ReportMedia toRemove = currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.incoming));
            if (toRemove != null)
                currentReport.Media.Remove(toRemove);
            EvaluateSave();
        }

        private void cbCallOutgoing_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern for outgoing calls.
            if (currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.outgoing)) == null)
            {
                currentReport.Media.Add(new ReportMedia(Media.call, Direction.outgoing));
            }
            EvaluateSave();
        }

        private void cbCallOutgoing_Unchecked(object sender, RoutedEventArgs e)
        {
            ReportMedia toRemove = currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.outgoing));
            if (toRemove != null)
                currentReport.Media.Remove(toRemove);
            EvaluateSave();
        }

        private void cbCallCampaign_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern for campaign calls.
            if (currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.campaign)) == null)
            {
                currentReport.Media.Add(new ReportMedia(Media.call, Direction.campaign));
            }
            EvaluateSave();
        }

        private void cbCallCampaign_Unchecked(object sender, RoutedEventArgs e)
        {
            ReportMedia toRemove = currentReport.Media.Find(m => (m.Media == Media.call && m.Direction == Direction.campaign));
            if (toRemove != null)
                currentReport.Media.Remove(toRemove);
            EvaluateSave();
        }

        private void cbEmailIncoming_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern for incoming email.
            if (currentReport.Media.Find(m => (m.Media == Media.email && m.Direction == Direction.incoming)) == null)
            {
                currentReport.Media.Add(new ReportMedia(Media.email, Direction.incoming));
            }
            EvaluateSave();
        }

        private void cbEmailIncoming_Unchecked(object sender, RoutedEventArgs e)
        {
            ReportMedia toRemove = currentReport.Media.Find(m => (m.Media == Media.email && m.Direction == Direction.incoming));
            if (toRemove != null)
                currentReport.Media.Remove(toRemove);
            EvaluateSave();
        }

        private void cbChatIncoming_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern for incoming chat.
            if (currentReport.Media.Find(m => (m.Media == Media.chat && m.Direction == Direction.incoming)) == null)
            {
                currentReport.Media.Add(new ReportMedia(Media.chat, Direction.incoming));
            }
            EvaluateSave();
        }

        private void cbChatIncoming_Unchecked(object sender, RoutedEventArgs e)
        {
            ReportMedia toRemove = currentReport.Media.Find(m => (m.Media == Media.chat && m.Direction == Direction.incoming));
            if (toRemove != null)
                currentReport.Media.Remove(toRemove);
            EvaluateSave();
        }

        /// <summary>
        /// One handler serves all eight report-flag checkboxes and chooses by the sender's Name
        /// string. A checkbox whose Name is not listed changes no flag but still triggers
        /// EvaluateSave. The sender must be a CheckBox, or the cast throws.
        /// </summary>
        private void chkDisableCheckBoxes_Checked(object sender, RoutedEventArgs e)
        {
            switch (((CheckBox)sender).Name)
            {
                case "chkDisablePageHeader":
                    currentReport.DisablePageHeader = true;
                    break;

                case "chkDisableGroupHeader":
                    currentReport.DisableGroupHeader = true;
                    break;

                case "chkEnableWideColumns":
                    currentReport.WideColumns = true;
                    break;

                case "chkDisableDrillDown":
                    currentReport.DisableDrillDown = true;
                    break;

                case "chkDisableGroupFooter":
                    currentReport.DisableGroupFooter = true;
                    break;

                case "chkDisableGroupSeparator":
                    currentReport.DisableGroupSeparator = true;
                    break;

                case "chkEnableGroupPageBreak":
                    currentReport.EnableGroupPageBreak = true;
                    break;

                case "chkDisableTotaling":
                    currentReport.DisableTotaling = true;
                    break;
            }

            EvaluateSave();
        }

        /// <summary>
        /// Mirrors the Checked handler and sets the same flags to false, so both switches must list
        /// the same names.
        /// </summary>
        private void chkDisableCheckBoxes_Unchecked(object sender, RoutedEventArgs e)
        {
            switch (((CheckBox)sender).Name)
            {
                case "chkDisablePageHeader":
                    currentReport.DisablePageHeader = false;
                    break;

                case "chkDisableGroupHeader":
                    currentReport.DisableGroupHeader = false;
                    break;

                case "chkEnableWideColumns":
                    currentReport.WideColumns = false;
                    break;

                case "chkDisableDrillDown":
                    currentReport.DisableDrillDown = false;
                    break;

                case "chkDisableGroupFooter":
                    currentReport.DisableGroupFooter = false;
                    break;

                case "chkDisableGroupSeparator":
                    currentReport.DisableGroupSeparator = false;
                    break;

                case "chkEnableGroupPageBreak":
                    currentReport.EnableGroupPageBreak = false;
                    break;

                case "chkDisableTotaling":
                    currentReport.DisableTotaling = false;
                    break;
            }

            EvaluateSave();
        }

        /// <summary>
        /// Takes the selected item as the formula being edited: a simple formula by its type, and
        /// anything else cast as complex, which gives null for no selection or another type. Then
        /// the detail tabs and the move and remove buttons are refreshed.
        /// </summary>
        private void listBoxFormulas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxFormulas.SelectedItem == null)
            {
                formulaBeingChanged = null;
            }
            if (listBoxFormulas.SelectedItem is TailoredReportSimpleFormula)
            {
                formulaBeingChanged = listBoxFormulas.SelectedItem as TailoredReportSimpleFormula;
            }
            else
            {
                formulaBeingChanged = listBoxFormulas.SelectedItem as TailoredReportComplexFormula;
            }
            UpdateFormulaDetailsGUI();
            UpdateFormulasButtons();
        }

        /// <summary>
        /// Inserts a new simple formula right after the selected one, or at the end when nothing is
        /// selected. Example: with 3 formulas and index 1 selected, it goes to index 2. It starts
        /// with the default name and the format whose DbName is "none", marked not validated. It is
        /// inserted at the same index in both lists so they stay aligned.
        /// </summary>
        private void buttonAddFormula_Click(object sender, RoutedEventArgs e)
        {
            int insertIndex;
            if (listBoxFormulas.SelectedIndex >= 0)
                insertIndex = listBoxFormulas.SelectedIndex + 1;
            else
                insertIndex = currentReport.Formulas.Count();
            formulaBeingChanged = new TailoredReportSimpleFormula(Properties.ReportLanguage.NEW_FORMULA_DEFAULT_NAME_TEXT,
                                                                        currentReport.StatCollection,
                                                                        DbCache.AllFormulaFormats.Find(ff => { return ff.DbName == "none"; })); // Format none
            formulaBeingChanged.ValidatedOk = false;
            ObservableCollection<TailoredReportFormula> mFollCollFo = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
            mFollCollFo.Insert(insertIndex, formulaBeingChanged);
            currentReport.Formulas.Insert(insertIndex, formulaBeingChanged);
            // Selecting the new formula raises listBoxFormulas_SelectionChanged, which points
            // formulaBeingChanged at the same object and refreshes the editor.
            listBoxFormulas.SelectedItem = formulaBeingChanged;
            listBoxFormulas.ScrollIntoView(listBoxFormulas.SelectedItem);
            GuiTools.SetContentState(listBoxFormulas, GuiTools.ContentState.Complete);
            // The new formula has no text yet, so the formula box is flagged missing and expansion
            // to complex stays off until the text parses.
            GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Missing);
            buttonExpandToComplex.IsEnabled = false;

            // Above the layout's limit the formula is still added; the warning is shown instead of
            // moving focus to the formula box.
            if (currentReport.Layout.MaxFormulas < mFollCollFo.Count())
            {
                String m = String.Format(Properties.ReportLanguage.WSCREATE_LAYOUT_MAX_COLUMNS_WARNING_FMT, currentReport.Layout.MaxFormulas);
                MessageBox.Show(m, "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                textBoxSimple.Focus();
            }
            UpdateFormulaDetailsGUI();
            UpdateFormulasButtons();
            EvaluateSave();
        }

        /// <summary>
        /// Returns early when no formula is selected, for example when SelectCurrentReport clears
        /// the name box.
        /// </summary>
        private void textBoxFormulaName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (formulaBeingChanged == null)
                return;
            formulaBeingChanged.GuiDescription = textBoxFormulaName.Text;

            if (String.IsNullOrWhiteSpace(formulaBeingChanged.GuiDescription))
                GuiTools.SetContentState(textBoxFormulaName, GuiTools.ContentState.Missing);
            else
                GuiTools.SetContentState(textBoxFormulaName, GuiTools.ContentState.Complete);
            EvaluateSave();
        }

        /// <summary>
        /// After confirmation, removes the formula from both lists and selects its predecessor, or
        /// the new first item when the first was removed. Example: removing index 2 of 4 selects
        /// the new index 1, and removing index 0 selects the new index 0. An empty list clears the
        /// editor and is flagged missing.
        /// </summary>
        private void buttonRemoveFormula_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxFormulas.SelectedItem == null)
                return;
            TailoredReportFormula f = listBoxFormulas.SelectedItem as TailoredReportFormula;
            if (!GuiTools.ShowYesNoDialog(String.Format(Properties.ReportLanguage.CONFIRM_DELETE_FORMULA_FMT, f.GuiDescription)))
                return;
            int index = listBoxFormulas.SelectedIndex;
            ObservableCollection<TailoredReportFormula> mFollCollFo = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
            mFollCollFo.Remove(f);
            currentReport.Formulas.Remove(f);
            if (currentReport.Formulas.Count() == 0)
            {
                formulaBeingChanged = null;
                GuiTools.SetContentState(listBoxFormulas, GuiTools.ContentState.Missing);
            }
            else if (index == 0)
            {
                formulaBeingChanged = mFollCollFo.ElementAt(0);
                listBoxFormulas.SelectedItem = formulaBeingChanged;
            }
            else
            {
                formulaBeingChanged = mFollCollFo.ElementAt(index - 1);
                listBoxFormulas.SelectedItem = formulaBeingChanged;
            }
            UpdateFormulaDetailsGUI();
            UpdateFormulasButtons();
            EvaluateSave();
        }

        /// <summary>
        /// Moves the item within the bound collection, then replaces the report's list with a copy
        /// of it, so the report's order always comes from the binding. The first item cannot move
        /// up.
        /// </summary>
        private void buttonFormulaUp_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxFormulas.SelectedItem == null)
                return;
            int index = listBoxFormulas.SelectedIndex;
            if (index == 0)
                return;
            ObservableCollection<TailoredReportFormula> mFollCollFo = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
            mFollCollFo.Move(index, index - 1);
            listBoxFormulas.ScrollIntoView(listBoxFormulas.SelectedItem);
            currentReport.Formulas = mFollCollFo.ToList();
            UpdateFormulasButtons();
            EvaluateSave();
        }

        /// <summary>
        /// Mirror of moving up; the last item cannot move down.
        /// </summary>
        private void buttonFormulaDown_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxFormulas.SelectedItem == null)
                return;
            int index = listBoxFormulas.SelectedIndex;
            ObservableCollection<TailoredReportFormula> mFollCollFo = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
            if (index == mFollCollFo.Count() - 1)
                return;
            mFollCollFo.Move(index, index + 1);
            listBoxFormulas.ScrollIntoView(listBoxFormulas.SelectedItem);
            currentReport.Formulas = mFollCollFo.ToList();
            UpdateFormulasButtons();
            EvaluateSave();
        }

        /// <summary>
        /// Inserts the term picked in the combo box and returns focus to the formula box so typing
        /// can continue.
        /// </summary>
        private void buttonInsertFormula_Click(object sender, RoutedEventArgs e)
        {
            InsertTerm(comboBoxFormulaTerm.SelectedItem as Term);
            textBoxSimple.Focus();
        }

        /// <summary>
        /// Reparses the whole text on every change. Any exception from the parser setter counts as
        /// invalid text: the box is marked as error, expansion is turned off and the formula is
        /// flagged not validated.
        /// </summary>
        private void textBoxSimple_TextChanged(object sender, TextChangedEventArgs e)
        {
            TailoredReportSimpleFormula formulaBeingChangedSimple = formulaBeingChanged as TailoredReportSimpleFormula;
            try
            {
                formulaBeingChangedSimple.SimpleFormulaParser.ExternalRepresentation = textBoxSimple.Text;
                GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Complete);
                buttonExpandToComplex.IsEnabled = true;
                formulaBeingChangedSimple.ValidatedOk = true;
            }
            catch
            {
                GuiTools.SetContentState(textBoxSimple, GuiTools.ContentState.Error);
                buttonExpandToComplex.IsEnabled = false;
                formulaBeingChangedSimple.ValidatedOk = false;
            }

            EvaluateSave();
        }

        /// <summary>
        /// Runs on every caret or selection move, so selections in the formula box keep growing to
        /// whole tokens.
        /// </summary>
        private void textBoxSimple_SelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectWholeWords();
        }

        /// <summary>
        /// Characters for which IsOutOfTermChars returns true reach the box as usual. Any other
        /// character is swallowed and opens the term popup seeded with it, so terms are picked from
        /// the list rather than typed into the formula.
        /// </summary>
        private void textBoxSimple_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (FormulaParser.FormulaTokenizer.IsOutOfTermChars(e.Text))
                return;
            e.Handled = true;
            OpenTermSelector(e.Text);
        }

        /// <summary>
        /// Seeds the filter box and puts its caret at the end. It resets the popup to automatic
        /// size, because NaN lets WPF size it to its content, and anchors it at the caret's
        /// character rectangle in the formula box. Then it opens the popup and focuses the filter
        /// box so further typing narrows the list.
        /// </summary>
        private void OpenTermSelector(string startString)
        {
            textBoxTerm.Text = startString;
            textBoxTerm.CaretIndex = textBoxTerm.Text.Length;
            popTermSelect.Height = Double.NaN;
            popTermSelect.Width = Double.NaN;
            Rect placementRect = textBoxSimple.GetRectFromCharacterIndex(textBoxSimple.CaretIndex, true);
            popTermSelect.PlacementRectangle = placementRect;
            popTermSelect.IsOpen = true;
            textBoxTerm.Focus();
        }

        /// <summary>
        /// Refilters the list on every change. The filter reads textBoxTerm.Text each time it runs,
        /// so it always uses the current text.
        /// </summary>
        private void textBoxTerm_TextChanged(object sender, TextChangedEventArgs e)
        {
            listBoxFormulaTerm.Items.Filter = o => termFilter(o, textBoxTerm.Text);
        }

        /// <summary>
        /// Escape or Cancel closes the popup. Navigation keys move focus to the term list so they
        /// act there. Enter, Select or Execute inserts the selected term and closes the popup. All
        /// other keys, listed or not, stay with the filter box.
        /// </summary>
        private void textBoxTerm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                case Key.Cancel:
                    popTermSelect.IsOpen = false;
                    break;
                case Key.Up:
                case Key.Down:
                case Key.PageUp:
                case Key.PageDown:
                case Key.Home:
                case Key.End:
                case Key.Scroll:
                    Keyboard.Focus(listBoxFormulaTerm);
                    break;
                case Key.Enter:
                case Key.Select:
                case Key.Execute:
                    InsertTerm(listBoxFormulaTerm.SelectedItem as Term);
                    popTermSelect.IsOpen = false;
                    break;
                case Key.Left:
                case Key.Right:
                case Key.Space:
                case Key.ImeModeChange:
                case Key.ImeAccept:
                case Key.ImeConvert:
                case Key.ImeNonConvert:
                case Key.Print:
                    break;
            }
        }

        /// <summary>
        /// Focus returns to the formula box whenever the popup closes, whichever key or click
        /// closed it.
        /// </summary>
        private void popTermSelect_Closed(object sender, EventArgs e)
        {
            textBoxSimple.Focus();
        }

        /// <summary>
        /// Keys that reach KeyDown on the list send focus back to the filter box, so typing goes on
        /// into the filter.
        /// </summary>
        private void listBoxFormulaTerm_KeyDown(object sender, KeyEventArgs e)
        {
            Keyboard.Focus(textBoxTerm);
        }

        private void listBoxFormulaTerm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                case Key.Cancel:
                    popTermSelect.IsOpen = false;
                    // Marking the key handled stops the list box from also acting on it.
                    e.Handled = true;
                    break;
                case Key.Enter:
                case Key.Select:
                case Key.Execute:
                    InsertTerm(listBoxFormulaTerm.SelectedItem as Term);
                    popTermSelect.IsOpen = false;
                    e.Handled = true;
                    break;
                case Key.Print:
                    break;
            }
        }

        /// <summary>
        /// A double click inserts the clicked term just as Enter does.
        /// </summary>
        private void listBoxFormulaTerm_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            InsertTerm(listBoxFormulaTerm.SelectedItem as Term);
            popTermSelect.IsOpen = false;
        }

        /// <summary>
        /// Writes the chosen format to the simple formula; a null selection is ignored.
        /// </summary>
        private void comboBoxFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TailoredReportSimpleFormula formulaBeingChangedSimple = formulaBeingChanged as TailoredReportSimpleFormula;
            if (comboBoxFormat.SelectedItem == null)
                return;
            FormulaFormat ff = comboBoxFormat.SelectedItem as FormulaFormat;
            formulaBeingChangedSimple.FormulaFormat = ff;
            EvaluateSave();
        }

        /// <summary>
        /// Insert is possible only with a term selected.
        /// </summary>
        private void comboBoxFormulaTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxFormulaTerm.SelectedItem == null)
            {
                buttonInsertFormula.IsEnabled = false;
            }
            else
            {
                buttonInsertFormula.IsEnabled = true;
            }
        }

        /// <summary>
        /// After confirmation, turns the selected simple formula into a complex one. A
        /// CodeGenerator built from the formula and the report's groupings produces detail,
        /// grouping and summary code, and the new formula replaces the simple one at the same
        /// index. The report's list is rebuilt from the binding and the editor switches to the
        /// complex tab; the simple form is not kept.
        /// </summary>
        private void buttonExpandToComplex_Click(object sender, RoutedEventArgs e)
        {
            if (!GuiTools.ShowYesNoDialog(Properties.ReportLanguage.WSCREATE_EXPAND_TO_ADVANCED_WARNING_TEXT))
                return;
            int index = listBoxFormulas.SelectedIndex;
            TailoredReportSimpleFormula formulaBeingChangedSimple = formulaBeingChanged as TailoredReportSimpleFormula;
            ObservableCollection<TailoredReportFormula> mFollCollFo = listBoxFormulas.ItemsSource as ObservableCollection<TailoredReportFormula>;
            FormulaParser.CodeGenerator generator = new FormulaParser.CodeGenerator(formulaBeingChangedSimple, currentReport.Groupings);
            TailoredReportComplexFormula fComplex = new TailoredReportComplexFormula(formulaBeingChangedSimple.GuiDescription,
                                                                                    generator.GenerateInternalDetailCode(),
                                                                                    generator.GenerateInternalGroupingCode(),
                                                                                    generator.GenerateInternalSummaryCode(),
                                                                                    currentReport.StatCollection);
            mFollCollFo.Remove(formulaBeingChangedSimple);
            mFollCollFo.Insert(index, fComplex);
            // Selecting the index again makes the list point at the new complex object instead of
            // the removed simple one.
            listBoxFormulas.SelectedIndex = index;
            currentReport.Formulas = mFollCollFo.ToList();
            formulaBeingChanged = fComplex;
            UpdateFormulaDetailsGUI();
            EvaluateSave();
        }

        /// <summary>
        /// Editing any of the three parts re-enables the check button, because the last check no
        /// longer covers the current text.
        /// </summary>
        private void textBoxFormulaDetails_TextChanged(object sender, TextChangedEventArgs e)
        {
            TailoredReportComplexFormula complexFormula = formulaBeingChanged as TailoredReportComplexFormula;
            complexFormula.ExternalDataFormula = textBoxFormulaDetails.Text;
            buttonCheckFormula.IsEnabled = true;
            EvaluateSave();
        }

        /// <summary>
        /// Same as the data part, for the grouping formula.
        /// </summary>
        private void textBoxFormulaGrouping_TextChanged(object sender, TextChangedEventArgs e)
        {
            TailoredReportComplexFormula complexFormula = formulaBeingChanged as TailoredReportComplexFormula;
            complexFormula.ExternalGroupFormula = textBoxFormulaGrouping.Text;
            buttonCheckFormula.IsEnabled = true;
            EvaluateSave();
        }

        /// <summary>
        /// Same as the data part, for the totaling formula.
        /// </summary>
        private void textBoxFormulaTotaling_TextChanged(object sender, TextChangedEventArgs e)
        {
            TailoredReportComplexFormula complexFormula = formulaBeingChanged as TailoredReportComplexFormula;
            complexFormula.ExternalTotalingFormula = textBoxFormulaTotaling.Text;
            buttonCheckFormula.IsEnabled = true;
            EvaluateSave();
        }

        /// <summary>
        /// The three complex insert buttons share one term picker, so they are enabled together.
        /// </summary>
        private void comboBoxComplexFormulaTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxComplexFormulaTerm.SelectedItem == null)
            {
                buttonInsertDataTerm.IsEnabled = false;
                buttonInsertGroupingTerm.IsEnabled = false;
                buttonInsertTotalingTerm.IsEnabled = false;
            }
            else
            {
                buttonInsertDataTerm.IsEnabled = true;
                buttonInsertGroupingTerm.IsEnabled = true;
                buttonInsertTotalingTerm.IsEnabled = true;
            }
        }

        /// <summary>
        /// Inserts a space and then {GuiName} at the caret. Example: caret 4 and the term Calls
        /// insert " {Calls}" (8 characters) and put the caret at 12. The caret is set explicitly
        /// after Text is assigned, then the part is stored and must be checked again.
        /// </summary>
        private void buttonInsertDataTerm_Click(object sender, RoutedEventArgs e)
        {
            TailoredReportComplexFormula complexFormula = formulaBeingChanged as TailoredReportComplexFormula;
            if (comboBoxComplexFormulaTerm.SelectedItem == null)
                return;
            Term t = comboBoxComplexFormulaTerm.SelectedItem as Term;
            int pos = textBoxFormulaDetails.CaretIndex;
            string insertText = " {" + t.GuiName + "}";
            textBoxFormulaDetails.Text = textBoxFormulaDetails.Text.Insert(pos, insertText);
            textBoxFormulaDetails.Focus();
            textBoxFormulaDetails.CaretIndex = pos + insertText.Length;
            complexFormula.ExternalDataFormula = textBoxFormulaDetails.Text;
            buttonCheckFormula.IsEnabled = true;
            EvaluateSave();
        }

        /// <summary>
        /// Same insertion for the grouping part.
        /// </summary>
        private void buttonInsertGroupingTerm_Click(object sender, RoutedEventArgs e)
        {
            TailoredReportComplexFormula complexFormula = formulaBeingChanged as TailoredReportComplexFormula;
            if (comboBoxComplexFormulaTerm.SelectedItem == null)
                return;
            Term t = comboBoxComplexFormulaTerm.SelectedItem as Term;
            int pos = textBoxFormulaGrouping.CaretIndex;
            string insertText = " {" + t.GuiName + "}";
            textBoxFormulaGrouping.Text = textBoxFormulaGrouping.Text.Insert(pos, insertText);
            textBoxFormulaGrouping.Focus();
            textBoxFormulaGrouping.CaretIndex = pos + insertText.Length;
            complexFormula.ExternalGroupFormula = textBoxFormulaGrouping.Text;
            buttonCheckFormula.IsEnabled = true;
            EvaluateSave();
        }

        /// <summary>
        /// Same insertion for the totaling part.
        /// </summary>
        private void buttonInsertTotalingTerm_Click(object sender, RoutedEventArgs e)
        {
            TailoredReportComplexFormula complexFormula = formulaBeingChanged as TailoredReportComplexFormula;
            if (comboBoxComplexFormulaTerm.SelectedItem == null)
                return;
            Term t = comboBoxComplexFormulaTerm.SelectedItem as Term;
            int pos = textBoxFormulaTotaling.CaretIndex;
            string insertText = " {" + t.GuiName + "}";
            textBoxFormulaTotaling.Text = textBoxFormulaTotaling.Text.Insert(pos, insertText);
            textBoxFormulaTotaling.Focus();
            textBoxFormulaTotaling.CaretIndex = pos + insertText.Length;
            complexFormula.ExternalTotalingFormula = textBoxFormulaTotaling.Text;
            buttonCheckFormula.IsEnabled = true;
            EvaluateSave();
        }

        /// <summary>
        /// Validates the three parts of a complex formula in turn. A part containing an invalid
        /// term fails without further checks. The data part also fails when it is blank or has the
        /// same term twice in a row. Otherwise the verify control checks the part with its formula
        /// type. ValidatedOk is true only when all three pass, which also disables this button.
        /// </summary>
        private void buttonCheckFormula_Click(object sender, RoutedEventArgs e)
        {
            bool termsDetailsOk = true;
            bool termsGroupOk = true;
            bool termsTotalOk = true;
            TailoredReportComplexFormula complexFormula = formulaBeingChanged as TailoredReportComplexFormula;
            if (complexFormula.tokenizedDataFormula.HasInvalidTerm)
            {
                termsDetailsOk = false;
                complexFormula.DataFormulaCorrect = false;
            }
            else if (String.IsNullOrWhiteSpace(complexFormula.DataFormula) || complexFormula.tokenizedDataFormula.SameTermTwiceAdjacent())
            {
                complexFormula.DataFormulaCorrect = false;
            }
            else
            {
                // The verify control is created on the first part that needs it and reused for the
                // later parts and later checks.
                InitVerifyFormulaControl();
                complexFormula.DataFormulaCorrect = verifyFormulaControl.CheckFormula(complexFormula.DataFormula, FormulaParser.FormulaType.Detail); 
            }
            if (complexFormula.tokenizedGroupFormula.HasInvalidTerm)
            {
                termsGroupOk = false;
                complexFormula.GroupFormulaCorrect = false;
            }
            else
            {
                InitVerifyFormulaControl();
                complexFormula.GroupFormulaCorrect = verifyFormulaControl.CheckFormula(complexFormula.GroupFormula, FormulaParser.FormulaType.Grouping);
            }
            if (complexFormula.tokenizedTotalingFormula.HasInvalidTerm)
            {
                termsTotalOk = false;
                complexFormula.TotalingFormulaCorrect = false;
            }
            else
            {
                InitVerifyFormulaControl();
                complexFormula.TotalingFormulaCorrect = verifyFormulaControl.CheckFormula(complexFormula.TotalingFormula, FormulaParser.FormulaType.Summary);
            }
            // One failed part is enough to leave the whole formula not validated and the check
            // button enabled.
            if (!complexFormula.DataFormulaCorrect || !complexFormula.GroupFormulaCorrect || !complexFormula.TotalingFormulaCorrect)
            {
                complexFormula.ValidatedOk = false;
            }
            else
            {
                complexFormula.ValidatedOk = true;
                buttonCheckFormula.IsEnabled = false;
            }
            if (!complexFormula.DataFormulaCorrect)
                GuiTools.SetContentState(textBoxFormulaDetails, GuiTools.ContentState.Error);
            else
                GuiTools.SetContentState(textBoxFormulaDetails, GuiTools.ContentState.Complete);

            if (!complexFormula.GroupFormulaCorrect)
                GuiTools.SetContentState(textBoxFormulaGrouping, GuiTools.ContentState.Error);
            else
                GuiTools.SetContentState(textBoxFormulaGrouping, GuiTools.ContentState.Complete);

            if (!complexFormula.TotalingFormulaCorrect)
                GuiTools.SetContentState(textBoxFormulaTotaling, GuiTools.ContentState.Error);
            else
                GuiTools.SetContentState(textBoxFormulaTotaling, GuiTools.ContentState.Complete);

            // Each failing part adds one line, which says whether a term or the formula itself
            // failed. All lines are shown in a single message box.
            StringBuilder sb = new StringBuilder();
            if (!termsDetailsOk)
            {
                sb.AppendLine(String.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_TERM_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_DETAILS_TEXT));
            }
            else if (!complexFormula.DataFormulaCorrect)
            {
                sb.AppendLine(String.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_DETAILS_TEXT));
            }
            if (!termsGroupOk)
            {
                sb.AppendLine(String.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_TERM_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_GROUPING_TEXT));
            }
            else if (!complexFormula.GroupFormulaCorrect)
            {
                sb.AppendLine(String.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_GROUPING_TEXT));
            }
            if (!termsTotalOk)
            {
                sb.AppendLine(String.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_TERM_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_TOTALING_TEXT));
            }
            else if (!complexFormula.TotalingFormulaCorrect)
            {
                sb.AppendLine(String.Format(Properties.ReportLanguage.WSCREATE_VALIDATE_FORMULA_ERROR_FMT, Properties.ReportLanguage.FORMULA_ADVANCED_TOTALING_TEXT));
            }

            if (sb.Length > 0)
            {
                MessageBox.Show(sb.ToString(), "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            EvaluateSave();
        }

        /// <summary>
        /// Creates the verification control once, bound to whichever report is current at that
        /// moment, and shows a wait cursor while it is created and initialised. SelectReport and
        /// DeselectReport reset it, so the next report gets its own control.
        /// </summary>
        private static void InitVerifyFormulaControl()
        {
            if (verifyFormulaControl == null)
            {
                using (new WaitCursor())
                {
                    verifyFormulaControl = new CrystalControl();
                    verifyFormulaControl.Report = currentReport;
                    verifyFormulaControl.CheckFormulaInit();
                }
            }
        }

        /// <summary>
        /// The guards skip the call when the combo box does not exist yet or no report is loaded.
        /// Otherwise the candidates become all unrestricted terms and those matching the report's
        /// unit.
        /// </summary>
        private void checkBoxAllGroupByTerms_Checked(object sender, RoutedEventArgs e)
        {
            if (comboBoxGroupByTerm == null || currentReport == null)
                return;
            comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit);
            comboBoxGroupByTerm.SelectedIndex = 0;
        }

        /// <summary>
        /// With the box cleared, only dimensional terms pass the same time-unit rule.
        /// </summary>
        private void checkBoxAllGroupByTerms_Unchecked(object sender, RoutedEventArgs e)
        {
            if (comboBoxGroupByTerm == null || currentReport == null)
                return;
            comboBoxGroupByTerm.ItemsSource = currentReport.StatCollection.Terms.Where(t => t.DimensionalTerm && (t.TimeUnitRestriction == null || t.TimeUnitRestriction == currentReport.TimeUnit));
            comboBoxGroupByTerm.SelectedIndex = 0;
        }

        /// <summary>
        /// Inserts the chosen term after the selected grouping, or at the end, in both lists, then
        /// selects it. The add button goes off because the term is now present.
        /// </summary>
        private void buttonGroupByTermAdd_Click(object sender, RoutedEventArgs e)
        {
            if (comboBoxGroupByTerm.SelectedItem == null)
                return;
            Term t = comboBoxGroupByTerm.SelectedItem as Term;
            int insertIndex;
            if (listBoxGroupBy.SelectedIndex >= 0)
                insertIndex = listBoxGroupBy.SelectedIndex + 1;
            else
                insertIndex = currentReport.Groupings.Count();
            ObservableCollection<Term> mFollCollGr = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
            mFollCollGr.Insert(insertIndex, t);
            currentReport.Groupings.Insert(insertIndex, t);
            listBoxGroupBy.SelectedItem = t;
            buttonGroupByTermAdd.IsEnabled = false;
            GuiTools.SetContentState(listBoxGroupBy, GuiTools.ContentState.Complete);
            EvaluateSave();
        }

        /// <summary>
        /// Add is allowed only when a term is chosen, the grouping list is bound, the term is not
        /// already grouped, and fewer than five groupings exist. Example: with four groupings and a
        /// new term, add is on; with five it stays off. Other methods call this handler directly
        /// with null arguments.
        /// </summary>
        private void comboBoxGroupByTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxGroupByTerm.SelectedItem == null)
            {
                buttonGroupByTermAdd.IsEnabled = false;
                return;
            }
            ObservableCollection<Term> mFollCollGr = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
            if (mFollCollGr == null || mFollCollGr.Contains<object>(comboBoxGroupByTerm.SelectedItem) || currentReport.Groupings.Count() >= 5)
            {
                buttonGroupByTermAdd.IsEnabled = false;
            }
            else
            {
                buttonGroupByTermAdd.IsEnabled = true;
            }
        }

        private void listBoxGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateGroupByButtons();
        }

        /// <summary>
        /// Removes the grouping from both lists without confirmation and selects its predecessor or
        /// the new first item, as formula removal does. It then reevaluates the add button, since
        /// the removed term can be added again.
        /// </summary>
        private void buttonGroupByTermRemove_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxGroupBy.SelectedItem == null)
                return;
            int index = listBoxGroupBy.SelectedIndex;
            Term t = listBoxGroupBy.SelectedItem as Term;
            ObservableCollection<Term> mFollCollGr = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
            mFollCollGr.Remove(t);
            currentReport.Groupings.Remove(t);
            if (currentReport.Groupings.Count() == 0)
            {
                GuiTools.SetContentState(listBoxGroupBy, GuiTools.ContentState.Missing);
                UpdateGroupByButtons();
            }
            else if (index == 0)
            {
                listBoxGroupBy.SelectedItem = mFollCollGr.ElementAt(0);
                UpdateGroupByButtons();
            }
            else
            {
                listBoxGroupBy.SelectedItem = mFollCollGr.ElementAt(index - 1);
                UpdateGroupByButtons();
            }
            comboBoxGroupByTerm_SelectionChanged(null, null);
            EvaluateSave();
        }

        /// <summary>
        /// Moves within the bound collection and rebuilds the report's groupings from it, so the
        /// grouping order follows the list.
        /// </summary>
        private void buttonGroupByTermUp_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxGroupBy.SelectedItem == null)
                return;
            int index = listBoxGroupBy.SelectedIndex;
            if (index == 0)
                return;
            ObservableCollection<Term> mFollCollGr = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
            mFollCollGr.Move(index, index - 1);
            currentReport.Groupings = mFollCollGr.ToList();
            UpdateGroupByButtons();
            EvaluateSave();
        }

        /// <summary>
        /// Mirror of moving up; the last grouping cannot move down.
        /// </summary>
        private void buttonGroupByTermDown_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxGroupBy.SelectedItem == null)
                return;
            int index = listBoxGroupBy.SelectedIndex;
            ObservableCollection<Term> mFollCollGr = listBoxGroupBy.ItemsSource as ObservableCollection<Term>;
            if (index == mFollCollGr.Count() - 1)
                return;
            mFollCollGr.Move(index, index + 1);
            currentReport.Groupings = mFollCollGr.ToList();
            UpdateGroupByButtons();
            EvaluateSave();
        }

        /// <summary>
        /// Unsaved changes must be confirmed before the working copy is discarded. Closing
        /// re-enables the selection panel that UserControl_Loaded disabled and refreshes the filter
        /// panel's buttons.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (HasWorkspaceChanged() && !GuiTools.ShowYesNoDialog(Properties.ReportLanguage.CONFIRM_SKIP_CHANGED_REPORT_DIALOG_TEXT))
                return;
            DeselectReport();
            mainWindow.myCustomSelect.IsEnabled = true;
            mainWindow.myCustomFilter.UpdateButtons();
        }

        /// <summary>
        /// While this workspace is shown, the report selection panel is disabled, so no other
        /// report can be picked mid-edit.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mainWindow.myCustomSelect.IsEnabled = false;
        }

    }
}
