/*
 * Fills a read-only preview panel for the item chosen elsewhere, which may be a report or a
 * statistics collection, with its name, type and layout icons, time-unit and media icons, a
 * description, and a sorted list of its terms with tooltips. The public SelectReport stores the
 * item in currentRptStatColl, shows the shared widgets and hands off to a private overload for a
 * Report or a StatCollection. Each overload sets its own widgets, builds the description through
 * CreateFlowDocument and fills the term list through FillTermBox. DeselectReport returns
 * everything to an empty, dimmed state, and UpdateWindow re-runs the selection on the stored item.
 * The tooltip and checkbox handlers read that same stored item and the creator checkbox state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BriraTor.ReportLib;
using System.Windows.Markup;
using System.Security;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls {
    /// <summary>
    /// Interaction logic for CustomPreview.xaml
    /// </summary>
    public partial class CustomPreview : UserControl {
        /// <summary>
        /// One row of the term list: Name is the shown text and Tooltip its hover text. CompareTo
        /// lets List.Sort order rows by Name.
        /// </summary>
        public class TermBoxItem : IComparable { 
            public string Name { get; set; }
            public string Tooltip { get; set; }

            public TermBoxItem(string name, string value) {
                this.Name = name;
                this.Tooltip = value;
            }

            /// <summary>
            /// Uses string.CompareTo on Name, a culture-sensitive comparison, so any "* " prefix
            /// added for groupings takes part in the order. Comparing with any other type, null
            /// included, throws ArgumentException.
            /// </summary>
            public int CompareTo(object obj) {
                if(obj is TermBoxItem) {
                    TermBoxItem compareCompactTerm = (TermBoxItem)obj;
                    return Name.CompareTo(compareCompactTerm.Name);
                }
                throw new ArgumentException("Object is not a TermBoxItem.");
            }
        }

        /// <summary>
        /// Read when the control is constructed. A null main window passes the cast, but a main
        /// window of another type makes construction throw InvalidCastException.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
		/// <summary>
		/// Shared by every FillTermBox overload and reused between selections, so it is cleared
		/// before each fill rather than replaced.
		/// </summary>
		List<TermBoxItem> termBoxItems = new List<TermBoxItem>();
		/// <summary>
		/// The item passed to the public SelectReport, or null after DeselectReport. UpdateWindow
		/// and both tooltip handlers depend on it.
		/// </summary>
		ReportOrStatCollection currentRptStatColl;

        public CustomPreview() {
            this.InitializeComponent();
            tbTimeUnit.Text = ReportLanguage.TIME_UNITS_TEXT;
            tbMedia.Text = ReportLanguage.MEDIA_DIRECTIONS_TEXT;
            cbCreator.Content = ReportLanguage.WSPREVIEW_CHANGE_HISTORY_TEXT;
            gbCreator.Header = ReportLanguage.CREATED_BY_TEXT + " / " + ReportLanguage.CHANGED_BY_TEXT;
            txtReportContents.Text = ReportLanguage.WSPREVIEW_CONTENTS_TEXT;
            // The control starts in the deselected, dimmed state until a caller passes an item to
            // SelectReport.
            DeselectReport();
            this.SizeChanged += new SizeChangedEventHandler(CustomPreview_SizeChanged);
        }

        /// <summary>
        /// Caps the content width at the control width minus room for a scrollbar. For example, a
        /// width of 300 gives 272, while a width of 40 gives 12, which is raised to the floor of
        /// 20.
        /// </summary>
        void CustomPreview_SizeChanged(object sender, SizeChangedEventArgs e) {
            int scrollbarWidth = 28;
            double dockPanelWidth = this.RenderSize.Width - scrollbarWidth;
            dockPanelWidth = dockPanelWidth < 20 ? 20 : dockPanelWidth;
            dockPanel.MaxWidth = dockPanelWidth;
        }
			
        /// <summary>
        /// Hides or clears every part that SelectReport fills and drops the stored item, so stale
        /// icons, terms or creator data never show under the "no report chosen" text.
        /// </summary>
        public void DeselectReport() {
            spReportName.Visibility = Visibility.Visible;
            imgReport.Source = null;
            tbReportName.Text = ReportLanguage.NO_REPORT_CHOSEN_TEXT;
            imgStatCollection.Visibility = Visibility.Hidden;
            tbStatCollectionName.Text = "";
            spLayout.Visibility = Visibility.Hidden;
            tbTimeUnit.Visibility = Visibility.Hidden;
            spTimeUnits.Visibility = Visibility.Hidden;
            tbMedia.Visibility = Visibility.Hidden;
            spMedia.Visibility = Visibility.Hidden;
            cbCreator.Visibility = Visibility.Collapsed;
            gbCreator.Visibility = Visibility.Collapsed;
            // Gives the viewer an empty document rather than null, so it stays valid until the
            // next selection.
            tbReportDesc.Document = new FlowDocument(new Paragraph(new Run("")));
            txtReportContents.Visibility = Visibility.Hidden;
            lvTermBox.Visibility = Visibility.Hidden;
            lvTermBox.ItemsSource = null;
            this.currentRptStatColl = null;
            txtUnderNotes.Visibility = Visibility.Hidden;
            Opacity = GuiTools.WindowOpacityOff;
        }

        /// <summary>
        /// A null argument behaves like DeselectReport. Otherwise the widgets shared by both kinds
        /// are shown here, and the type-specific overload then sets the rest.
        /// </summary>
        public void SelectReport(ReportOrStatCollection rptStatColl) {
            if(rptStatColl == null) {
                DeselectReport();
                return;
            }
			
            // Stored before the overloads run, so a later UpdateWindow or tooltip opening sees the
            // same item.
            this.currentRptStatColl = rptStatColl;
            imgStatCollection.Source = Images.Image373_StatCollection;
            imgStatCollection.Visibility = Visibility.Visible;
            tbTimeUnit.Visibility = Visibility.Visible;
            spTimeUnits.Visibility = Visibility.Visible;
            tbMedia.Visibility = Visibility.Visible;
            spMedia.Visibility = Visibility.Visible;
            txtReportContents.Visibility = Visibility.Visible;
            lvTermBox.Visibility = Visibility.Visible;
            txtUnderNotes.Visibility = Visibility.Visible;
          
            // The cast fixes the static type of item.Item, and that type decides at compile time
            // which private SelectReport overload runs. An item that is neither a report nor a
            // collection gets only the shared widgets.
            if(rptStatColl.IsReport()) {
                ReportItem item = (ReportItem)rptStatColl;
                SelectReport(item.Item);
            }
            else if(rptStatColl.IsStatCollection()) {
                StatCollectionItem item = (StatCollectionItem)rptStatColl;
                SelectReport(item.Item);
            }
            // Full opacity is applied last, after the type-specific filling.
            Opacity = GuiTools.WindowOpacityOn;
        }

        /// <summary>
        /// Fills the panel for a standard or tailored report. Any report that is not a
        /// StandardReport is treated as a TailoredReport.
        /// </summary>
        private void SelectReport(Report report) {
            if(report == null) {
                DeselectReport();
                return;
            }
            spReportName.Visibility = Visibility.Visible;
            spLayout.Visibility = Visibility.Visible;
            // All four time icons start hidden so icons from the previous selection do not linger.
            // Only matching units turn them back on.
            imgDay.Visibility = Visibility.Hidden;
            imgWeek.Visibility = Visibility.Hidden;
            imgMonth.Visibility = Visibility.Hidden;
            imgCurrent.Visibility = Visibility.Hidden;
            string infoText;

            // A standard report shows a graph icon for any layout type other than columns, and
            // keeps the creator section hidden.
            if(report is StandardReport) {
                StandardReport stdReport = report as StandardReport;
                imgReport.Source = Images.Image086_StandardReport;
                if(stdReport.StdLayoutType.LayoutType == LayoutType.columns) {
                    imgLayoutType.Source = Images.Image093_Columns;
                }
                else {
                    imgLayoutType.Source = Images.Image092_Graph;
                }
                tbLayoutName.Text = stdReport.StdLayoutType.GuiName;
				
                // A standard report can hold several units, so several time icons can be visible
                // at once. The ifs are independent, not else-if.
                foreach(StandardReportUnit unit in stdReport.Units) {
                    if(unit.TimeUnit == DatabaseCache.TimeUnits.Day) {
                        imgDay.Visibility = Visibility.Visible;
                    }
                    if(unit.TimeUnit == DatabaseCache.TimeUnits.Week) {
                        imgWeek.Visibility = Visibility.Visible;
                    }
                    if(unit.TimeUnit == DatabaseCache.TimeUnits.Month) {
                        imgMonth.Visibility = Visibility.Visible;
                    }
                    if(unit.TimeUnit == DatabaseCache.TimeUnits.Current) {
                        imgCurrent.Visibility = Visibility.Visible;
                    }
                }
                cbCreator.Visibility = Visibility.Hidden;
                gbCreator.Visibility = Visibility.Collapsed;
                // Standard report text is passed on unescaped, so it may contain the tags that
                // CreateFlowDocument converts.
                infoText = report.InfoText;
            }
            else {
                // A tailored report has a single TimeUnit, so the else-if chain shows at most one
                // time icon.
                TailoredReport tailoredReport = report as TailoredReport;
                if(tailoredReport.Global) {
                    imgReport.Source = Images.Image085_TailoredReportGlobal;
                }
                else {
                    imgReport.Source = Images.Image084_TailoredReportPersonal;
                }
                imgLayoutType.Source = Images.Image093_Columns;
				
                tbLayoutName.Text = tailoredReport.Layout.GuiName;

                if(tailoredReport.TimeUnit == DatabaseCache.TimeUnits.Day) {
                    imgDay.Visibility = Visibility.Visible;
                }
                else if(tailoredReport.TimeUnit == DatabaseCache.TimeUnits.Week) {
                    imgWeek.Visibility = Visibility.Visible;
                }
                else if(tailoredReport.TimeUnit == DatabaseCache.TimeUnits.Month) {
                    imgMonth.Visibility = Visibility.Visible;
                }
                else if(tailoredReport.TimeUnit == DatabaseCache.TimeUnits.Current) {
                    imgCurrent.Visibility = Visibility.Visible;
                }
                    
                // The checkbox keeps its state between selections. Reading IsChecked here makes
                // the creator group match it for the newly shown report.
                cbCreator.Visibility = Visibility.Visible;
                cbCreator.IsEnabled = true;

                if(cbCreator.IsChecked.Value) {
                    gbCreator.Visibility = Visibility.Visible;
                }
                else {
                    gbCreator.Visibility = Visibility.Collapsed;
                }
              
                // Built-in tailored reports show "-" for both creation and last change. Others
                // show the GUI date followed by the agent name in parentheses.
                string formattedText = "-";
                if(!tailoredReport.Builtin) {
                    formattedText = CGDateTime.DateTimeToGuiDateTime(tailoredReport.CreateTime) +" (" + tailoredReport.CreatorAgentName +")";
                }
                tbCreator.Text = formattedText;

                formattedText = "-";
                if(!tailoredReport.Builtin) {
                    formattedText = CGDateTime.DateTimeToGuiDateTime(tailoredReport.LastChangedTime) +" (" + tailoredReport.LastChangingAgentName +")";
                }

                tbChangedBy.Text = formattedText;

                // Free text from a tailored report is XML-escaped before it is wrapped, so its own
                // characters cannot form tags. Each newline then becomes a line break. For
                // example, "A & B" becomes "<p>A &amp; B</p>", which the XAML parser shows as "A &
                // B". Empty text stays empty, so CreateFlowDocument puts in the
                // missing-description paragraph.
                if(report.InfoText != "") {
                    infoText = "<p>" + SecurityElement.Escape(report.InfoText).Replace(Environment.NewLine, "<br/>") + "</p>";
                }
                else {
                    infoText = report.InfoText;
                }
            }
            tbReportName.Text = report.GuiName;
			
            // When a report is shown, the collection name is a secondary line in normal weight.
            // The collection overload sets it to bold.
            tbStatCollectionName.SetValue(
		TextBlock.FontWeightProperty, FontWeights.Normal);
			
            tbStatCollectionName.Text = report.StatCollection.GuiName;
			
            // Each of the five media icons stands for one media/direction pair and is shown only
            // when Find returns a matching entry rather than null.
            if( report.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.call && 
                              m.Direction == BriraTor.ReportLib.Direction.incoming)) != null) {
                imgCallInc.Visibility = Visibility.Visible;
            }
            else {
                imgCallInc.Visibility = Visibility.Hidden;
            }

            if( report.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.call && 
                              m.Direction == BriraTor.ReportLib.Direction.outgoing)) != null) {
                imgCallOut.Visibility = Visibility.Visible;
            }
            else {
                imgCallOut.Visibility = Visibility.Hidden;
            }

            if( report.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.call && 
                              m.Direction == BriraTor.ReportLib.Direction.campaign)) != null) {
                imgCallCamp.Visibility = Visibility.Visible;
            }
            else {
                imgCallCamp.Visibility = Visibility.Hidden;
            }

            if( report.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.email && 
                              m.Direction == BriraTor.ReportLib.Direction.incoming)) != null) {
                imgEmailInc.Visibility = Visibility.Visible;
            }
            else {
                imgEmailInc.Visibility = Visibility.Hidden;
            }
			
            if( report.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.chat && 
                              m.Direction == BriraTor.ReportLib.Direction.incoming)) != null) {
                imgChatInc.Visibility = Visibility.Visible;
            }
            else {
                imgChatInc.Visibility = Visibility.Hidden;
            }

            // Passes the standard text unchanged or the escaped tailored text, then rebuilds the
            // term list from this report.
            tbReportDesc.Document = CreateFlowDocument(infoText);
            FillTermBox(report);
            txtUnderNotes.Content = ReportLanguage.WSPREVIEW_DIMENSIONAL_LEGEND_TEXT;
            
			
        }

        /// <summary>
        /// Fills the panel for a statistics collection. The report name and layout rows are
        /// collapsed because a collection has neither.
        /// </summary>
        private void SelectReport(StatCollection collection) {
            if(collection == null) {
                DeselectReport();
                return;
            }
            spReportName.Visibility = Visibility.Collapsed;
            spLayout.Visibility = Visibility.Collapsed;
            tbStatCollectionName.Text = collection.GuiName;

            tbStatCollectionName.SetValue(
		TextBlock.FontWeightProperty, FontWeights.Bold);
			
            imgDay.Visibility = Visibility.Hidden;
            imgWeek.Visibility = Visibility.Hidden;
            imgMonth.Visibility = Visibility.Hidden;
            imgCurrent.Visibility = Visibility.Hidden;
			
            // As with standard reports, each unit of the collection can switch on its own time
            // icon.
            foreach(StatCollectionUnit unit in collection.Units) {
                if(unit.TimeUnit == DatabaseCache.TimeUnits.Day) {
                    imgDay.Visibility = Visibility.Visible;
                }
                if(unit.TimeUnit == DatabaseCache.TimeUnits.Week) {
                    imgWeek.Visibility = Visibility.Visible;
                }
                if(unit.TimeUnit == DatabaseCache.TimeUnits.Month) {
                    imgMonth.Visibility = Visibility.Visible;
                }
                if(unit.TimeUnit == DatabaseCache.TimeUnits.Current) {
                    imgCurrent.Visibility = Visibility.Visible;
                }
            }
			
            if(collection.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.call && 
                              m.Direction == BriraTor.ReportLib.Direction.incoming)) != null) {
                imgCallInc.Visibility = Visibility.Visible;
            }
            else {
                imgCallInc.Visibility = Visibility.Hidden;
            }
			
            if(collection.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.call && 
                              m.Direction == BriraTor.ReportLib.Direction.outgoing)) != null) {
                imgCallOut.Visibility = Visibility.Visible;
            }
            else {
                imgCallOut.Visibility = Visibility.Hidden;
            }

            if(collection.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.call && 
                              m.Direction == BriraTor.ReportLib.Direction.campaign)) != null) {
                imgCallCamp.Visibility = Visibility.Visible;
            }
            else {
                imgCallCamp.Visibility = Visibility.Hidden;
            }
			
            if(collection.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.email && 
                              m.Direction == BriraTor.ReportLib.Direction.incoming)) != null) {
                imgEmailInc.Visibility = Visibility.Visible;
            }
            else {
                imgEmailInc.Visibility = Visibility.Hidden;
            }

            if(collection.Media.Find(
                        m => (m.Media == BriraTor.ReportLib.Media.chat && 
                              m.Direction == BriraTor.ReportLib.Direction.incoming)) != null) {
                imgChatInc.Visibility = Visibility.Visible;
            }
            else {
                imgChatInc.Visibility = Visibility.Hidden;
            }

            // Collections have no creator data, so both the checkbox and its group are collapsed.
            cbCreator.Visibility = Visibility.Collapsed;
            gbCreator.Visibility = Visibility.Collapsed;
          
            tbReportDesc.Document = CreateFlowDocument(collection.InfoText);
            FillTermBox(collection);
            txtUnderNotes.Content = ReportLanguage.WSPREVIEW_DIMENSIONAL_LEGEND_STAT_COLL_TEXT;
        }

        /// <summary>
        /// Turns the description's small tag set (&lt;p&gt;, &lt;b&gt;, &lt;br/&gt;) into
        /// FlowDocument XAML and parses it. For example, "&lt;p&gt;Hi&lt;br/&gt;x&lt;/p&gt;"
        /// becomes "&lt;Paragraph&gt;Hi&lt;LineBreak/&gt;x&lt;/Paragraph&gt;".
        /// </summary>
        public FlowDocument CreateFlowDocument(string s) {
            FlowDocument myFlowDocument = null;

            // An empty description becomes a single paragraph carrying the missing-description
            // text.
            if (s == "") {
                s = "<p>" + ReportLanguage.DESCRIPTION_MISSING_TEXT + "</p>";
            }
            string str = s
                    .Replace("<p>", "<Paragraph>")
                    .Replace("</p>", "</Paragraph>")
                    .Replace("<b>", "<Bold>")
                    .Replace("</b>", "</Bold>")
                    .Replace("<br/>", "<LineBreak/>");
            // The WPF presentation namespace on the wrapper lets Paragraph, Bold and LineBreak
            // resolve. Markup it cannot parse, such as an unclosed tag, throws XamlParseException.
            try {
                myFlowDocument = (FlowDocument)System.Windows.Markup.XamlReader.Parse(
                        string.Format("<FlowDocument"+
                                      "    xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\""+
                                      "    xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">"+
                                      "    {0}"+
                                      "</FlowDocument>", str));
            }
            catch(XamlParseException) {
                // On a parse failure, the fixed error paragraph is shown instead, so the preview
                // never ends up without a document.
                myFlowDocument = (FlowDocument)System.Windows.Markup.XamlReader.Parse(
                        string.Format("<FlowDocument" +
                                      "    xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
                                      "    xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">" +
                                      "    {0}" +
                                      "</FlowDocument>", "<Paragraph>*Syntax errror in description*</Paragraph>"));
            }
            return myFlowDocument;
        }

        /// <summary>
        /// Rebuilds the panel from the stored item, or deselects if none is stored.
        /// </summary>
        public void UpdateWindow() {
            SelectReport(currentRptStatColl);
        }
		
        /// <summary>
        /// Grouping (dimensional) terms get a "* " prefix and the grouping hint. Other terms get
        /// the built-in term hint.
        /// </summary>
        public void FillTermBox(StatCollection collection) {
            termBoxItems.Clear();
            // List<T> sends no change notifications, so the list is detached while it is refilled
            // and reattached afterwards to make the view read the new, sorted contents.
            lvTermBox.ItemsSource = null;
			
            foreach(Term term in collection.Terms) {
                if(term.DimensionalTerm) {
                    AddToTermBox("* "+term.GuiName, ReportLanguage.WSPREVIEW_GROUPING_STAT_COLL_HINT);
                }
                else {
                    AddToTermBox(term.GuiName, ReportLanguage.WSPREVIEW_BUILTIN_TERM_STAT_COLL_HINT);
                }
            }
            termBoxItems.Sort();
            lvTermBox.ItemsSource = termBoxItems;
        }
		
        /// <summary>
        /// Clears, fills through the overload for the report's runtime type, then sorts and
        /// reattaches. The two type-specific overloads only append, so calling them directly adds
        /// to whatever the list already holds.
        /// </summary>
        public void FillTermBox(Report report) {
            termBoxItems.Clear();
            lvTermBox.ItemsSource = null;
			
            if(report is StandardReport) {
                FillTermBox((StandardReport)report);
            }
            else if(report is TailoredReport) {
                FillTermBox((TailoredReport)report);
            }
            termBoxItems.Sort();
            lvTermBox.ItemsSource = termBoxItems;
        }
		
        /// <summary>
        /// Uses the same prefix rule as collections, but with the report-specific hint texts.
        /// </summary>
        public void FillTermBox(StandardReport report) {
            foreach(Term term in report.Terms) {
                if(term.DimensionalTerm) {
                    AddToTermBox("* "+term.GuiName, ReportLanguage.WSPREVIEW_GROUPING_HINT);
                }
                else {
                    AddToTermBox(term.GuiName, ReportLanguage.WSPREVIEW_BUILTIN_TERM_HINT);
                }
            }
        }
		
        /// <summary>
        /// Tailored reports list their groupings, each prefixed with "* ", and then their formulas,
        /// each with a tooltip chosen by formula type.
        /// </summary>
        public void FillTermBox(TailoredReport report) {
            IEnumerable<String> groupings = from t in report.Groupings select t.GuiName;
			
            foreach(String grouping in groupings) {
                AddToTermBox("* "+grouping, ReportLanguage.WSPREVIEW_GROUPING_HINT);
            }
			
            foreach(TailoredReportFormula formula in report.Formulas) {
                AddToTermBox(formula.GuiDescription, GetTermBoxTooltip(formula));
            }
        }

        private void AddToTermBox(String name, String value) {
            termBoxItems.Add(new TermBoxItem(name, value));
        }
		
        /// <summary>
        /// Dispatches on the formula's runtime type. A formula that is neither complex nor simple
        /// gets an empty tooltip.
        /// </summary>
        private string GetTermBoxTooltip(TailoredReportFormula formula) {
            if(formula is TailoredReportComplexFormula) {
                return GetTermBoxTooltip((TailoredReportComplexFormula)formula);
            }
            else if(formula is TailoredReportSimpleFormula) {
                return GetTermBoxTooltip((TailoredReportSimpleFormula)formula);
            }
            return "";
        }
		
        private string GetTermBoxTooltip(TailoredReportComplexFormula formula) {
            return ReportLanguage.WSPREVIEW_ADVANCED_FORMULA_HINT;
        }
		
        /// <summary>
        /// A simple formula's tooltip is the parser's external form of the formula text.
        /// </summary>
        private string GetTermBoxTooltip(TailoredReportSimpleFormula formula) {
            return formula.SimpleFormulaParser.ExternalRepresentation;
        }

        /// <summary>
        /// Keeps the list display-only by undoing every selection. Setting -1 raises
        /// SelectionChanged again, but the index is then already -1, so the reset does not repeat
        /// endlessly.
        /// </summary>
        private void lvTermBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            lvTermBox.SelectedIndex = -1;
            e.Handled = true;
        }

        /// <summary>
        /// Builds the tooltip when it opens, from the stored item. With no stored item it returns
        /// early and leaves the previous tooltip text in place. A collection gets an empty tooltip.
        /// </summary>
        private void imgReport_ToolTipOpening(object sender, ToolTipEventArgs e) {
            if(currentRptStatColl == null) {
                return;
            }
            String tooltip = "";
            if(currentRptStatColl.IsReport()) {
                ReportItem item = (ReportItem)currentRptStatColl;
                // Any report that is not a StandardReport is read as a TailoredReport and labelled
                // global or personal by its flag.
                if(item.Item is StandardReport) {
                    tooltip = ReportLanguage.STANDARD_REPORT_TEXT;
                }
                else if((item.Item as TailoredReport).Global) {
                    tooltip = ReportLanguage.REPORT_GLOBAL_TEXT;
                }
                else {
                    tooltip = ReportLanguage.REPORT_PERSONAL_TEXT;
                }
            }
			
            imgReport.SetValue(ToolTipProperty, tooltip);
        }
		
        /// <summary>
        /// Standard reports take the layout from StdLayoutType, and all other reports from
        /// TailoredReport.Layout. A layout type other than columns or graph, or a collection,
        /// leaves the tooltip empty.
        /// </summary>
        private void imgLayoutType_ToolTipOpening(object sender, ToolTipEventArgs e) {
            if(currentRptStatColl == null) {
                return;
            }
            String tooltip = "";
            if(currentRptStatColl.IsReport()) {
                ReportItem item = (ReportItem)currentRptStatColl;
                if(item.Item is StandardReport && ((item.Item as StandardReport).StdLayoutType.LayoutType == LayoutType.columns)) {
                    tooltip = ReportLanguage.WSPREVIEW_LAYOUT_TYPE_COLUMNS_HINT;
                }
                else if((item.Item is StandardReport && ((item.Item as StandardReport).StdLayoutType.LayoutType == LayoutType.graph))) {
                    tooltip = ReportLanguage.WSPREVIEW_LAYOUT_TYPE_GRAPH_HINT;
                }
                else if((item.Item as TailoredReport).Layout.LayoutType == LayoutType.columns) {
                    tooltip = ReportLanguage.WSPREVIEW_LAYOUT_TYPE_COLUMNS_HINT;
                }
                else if((item.Item as TailoredReport).Layout.LayoutType == LayoutType.graph) {
                    tooltip = ReportLanguage.WSPREVIEW_LAYOUT_TYPE_GRAPH_HINT;
                }
            }
            imgLayoutType.SetValue(ToolTipProperty, tooltip);
        }

        /// <summary>
        /// The Checked and Unchecked handlers toggle the creator group directly. SelectReport
        /// re-applies the same rule whenever a tailored report is shown.
        /// </summary>
        private void cbCreator_Checked(object sender, RoutedEventArgs e) {
            gbCreator.Visibility = Visibility.Visible;
        }

        private void cbCreator_Unchecked(object sender, RoutedEventArgs e) {
            gbCreator.Visibility = Visibility.Collapsed;
        }

    }
}
