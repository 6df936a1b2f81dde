/*
 * Lets the user publish standard reports, global tailored reports and global filters to org areas
 * by ticking one check box per area. The constructor builds three DataTables, each with an object
 * column, GuiName, InfoText and one Boolean column per area, in the order given by
 * AccessDirectOrgAreas. The radio buttons swap the report grid between the standard and tailored
 * tables. OK compares each row's ticked areas with the object's PublishedAreas and issues add and
 * delete calls in one Transaction. Only after the commit does it update the in-memory objects.
 * Closing restores the parent window, which must be a MainWindow, and refreshes its report
 * selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BriraTor.ReportLib;
using Microsoft.Win32;

namespace BriraTor.ReportGui
{
    /// <summary>
    /// Interaction logic for PublishWindow.xaml
    /// </summary>
    public partial class PublishWindow : Window
    {
        /// <summary>
        /// Columns 0 to 2 are fixed (object, GuiName, InfoText), and every later column is a
        /// Boolean for one area; buttonOK_Click relies on this layout when it starts reading at
        /// index 3.
        /// </summary>
        private DataTable dtStandard;
        private DataTable dtTailored;
        private DataTable dtFilters;

        /// <summary>
        /// Dimmed while this window is open, and cast to MainWindow when it closes.
        /// </summary>
        Window parent;

        /// <summary>
        /// When report is given, the tailored list is shown and the row whose Id matches is
        /// selected and scrolled into view.
        /// </summary>
        public PublishWindow(Window w, TailoredReport report = null)
        {
            InitializeComponent();
            Title = Properties.ReportLanguage.WIN_TITLE_PUBLISH_TEXT;
            tabItemReports.Header = Properties.ReportLanguage.PUBLISH_TAB_REPORTS_TEXT;
            rbStandard.Content = Properties.ReportLanguage.PUBLISH_CHK_STANDARD_TEXT;
            rbTailored.Content = Properties.ReportLanguage.PUBLISH_CHK_TAILORED_TEXT;
            tabItemFilters.Header = Properties.ReportLanguage.PUBLISH_TAB_FILTERS_TEXT;
            dgPublishedReports.Columns[0].Header = Properties.ReportLanguage.PUBLISH_HDR_REPORT_TEXT;
            dgPublishedFilters.Columns[0].Header = Properties.ReportLanguage.PUBLISH_HDR_FILTER_TEXT;

            // Remember parent windows
            parent = w;

            // Initialize DataTables
            dtStandard = new DataTable();
            dtStandard.Columns.Add("object", typeof(Report));
            dtStandard.Columns.Add("GuiName", typeof(string));
            dtStandard.Columns.Add("InfoText", typeof(string));

            dtTailored = new DataTable();
            dtTailored.Columns.Add("object", typeof(Report));
            dtTailored.Columns.Add("GuiName", typeof(string));
            dtTailored.Columns.Add("InfoText", typeof(string));

            dtFilters = new DataTable();
            dtFilters.Columns.Add("object", typeof(NamedFilter));
            dtFilters.Columns.Add("GuiName", typeof(string));
            dtFilters.Columns.Add("InfoText", typeof(string));

            // Each area's GuiName becomes a column name, so GuiName values must be distinct,
            // because a DataTable rejects a duplicate column name; buttonOK_Click maps columns
            // back to areas by the same GuiName.
            List<OrgArea> areas = DbPort.DbCache.ReportAccessAreas.AccessDirectOrgAreas();

            foreach (OrgArea area in areas)
            {
                dtStandard.Columns.Add(area.GuiName, typeof(Boolean));
                dtTailored.Columns.Add(area.GuiName, typeof(Boolean));
                dtFilters.Columns.Add(area.GuiName, typeof(Boolean));
            }
            
            /*
             * Populate with standard reports
             */

            int rowIndex = 0;
            // Rows.Add() appends an empty row at the end, so rowIndex always points at the row
            // just added.
            foreach (StandardReport sr in DbPort.DbCache.AllStdReports)
            {
                dtStandard.Rows.Add();
                dtStandard.Rows[rowIndex][0] = sr;
                dtStandard.Rows[rowIndex][1] = sr.GuiName;
                // Only standard reports pass through StripFormat; tailored reports and filters
                // keep InfoText unchanged.
                dtStandard.Rows[rowIndex][2] = StripFormat(sr.InfoText);

                // An area's cell is true when its DbName appears in PublishedAreas. For example,
                // with areas [A, B] and published [B], column 3 gets false and column 4 gets true.
                int colIndex = 3;
                foreach (OrgArea area in areas)
                {
                    if (sr.PublishedAreas.Find(o1 => o1.DbName == area.DbName) != null)
                    {
                        dtStandard.Rows[rowIndex][colIndex] = true;
                    }
                    else
                    {
                        dtStandard.Rows[rowIndex][colIndex] = false;
                    }

                    colIndex++;
                }

                rowIndex++;
            }

            /*
             * Populate with tailored reports
             */
            List<TailoredReport> tailoredReports = DbPort.DbCache.AllTailoredReports.Where(r => r.Global).ToList();
            // Reset because rows are now counted in a different table.
            rowIndex = 0;
            foreach (TailoredReport tr in tailoredReports)
            {
                dtTailored.Rows.Add();
                dtTailored.Rows[rowIndex][0] = tr;
                dtTailored.Rows[rowIndex][1] = tr.GuiName;
                dtTailored.Rows[rowIndex][2] = tr.InfoText;

                int colIndex = 3;
                foreach (OrgArea area in areas)
                {
                    if (tr.PublishedAreas.Find(o1 => o1.DbName == area.DbName) != null)
                    {
                        dtTailored.Rows[rowIndex][colIndex] = true;
                    }
                    else
                    {
                        dtTailored.Rows[rowIndex][colIndex] = false;
                    }

                    colIndex++;
                }

                rowIndex++;
            }

            /*
             * Populate with filters
             */

            List<NamedFilter> filters = DbPort.DbCache.AllFilters.Where(f => f.FilterType == NamedFilterType.@global).ToList();
            rowIndex = 0;
            foreach (NamedFilter filter in filters)
            {
                dtFilters.Rows.Add();
                dtFilters.Rows[rowIndex][0] = filter;
                dtFilters.Rows[rowIndex][1] = filter.GuiName;
                dtFilters.Rows[rowIndex][2] = filter.InfoText;

                int colIndex = 3;
                foreach (OrgArea area in areas)
                {
                    if (filter.PublishedAreas.Find(o1 => o1.DbName == area.DbName) != null)
                    {
                        dtFilters.Rows[rowIndex][colIndex] = true;
                    }
                    else
                    {
                        dtFilters.Rows[rowIndex][colIndex] = false;
                    }

                    colIndex++;
                }

                rowIndex++;
            }


            // The check-box columns are built from dtStandard only; dtTailored has the same area
            // columns, so the same grid columns work after its DataContext is swapped. The
            // "[name]" binding path indexes the row view by column name.
            foreach (DataColumn col in dtStandard.Columns)
            {
                if (col.ColumnName != "object" && col.ColumnName != "InfoText" && col.ColumnName != "GuiName")
                {
                    dgPublishedReports.Columns.Add(new DataGridCheckBoxColumn { Header = col.ColumnName, Binding = new System.Windows.Data.Binding(string.Format("[{0}]", col.ColumnName)), MinWidth = 100 });
                }
            }

            foreach (DataColumn col in dtFilters.Columns)
            {
                if (col.ColumnName != "object" && col.ColumnName != "InfoText" && col.ColumnName != "GuiName")
                {
                    dgPublishedFilters.Columns.Add(new DataGridCheckBoxColumn { Header = col.ColumnName, Binding = new System.Windows.Data.Binding(string.Format("[{0}]", col.ColumnName)), MinWidth = 100 });
                }
            }

            // The filter grid is bound once here, while dgPublishedReports gets its DataContext
            // only from the two Checked handlers below.
            dgPublishedFilters.DataContext = dtFilters;

            if (report == null)
            {
                rbStandard.IsChecked = true;
            }
            else
            {
                rbTailored.IsChecked = true;

                // Find the report in the tailored list and scroll to it
                int matchedRowpos = -1;
                // Linear search by Id; matchedRowpos stays -1 when the report is not among the
                // global tailored reports, and then nothing is selected.
                for (int i = 0; i < dtTailored.Rows.Count; i++)
                {
                    if ((dtTailored.Rows[i][0] as Report).Id == report.Id)
                    {
                        matchedRowpos = i;
                        break;
                    }
                }

                if (matchedRowpos >= 0)
                {
                    dgPublishedReports.SelectedIndex = matchedRowpos;

                    // Needed to fix so that tailored reports was scroll to, instad of standard.
                    dgPublishedReports.ScrollIntoView(dtTailored.DefaultView[matchedRowpos]);
                }
            }
        }

        /// <summary>
        /// Pairs with Window_Closing, which restores the opacity.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Dim the parent window
            parent.Opacity = GuiTools.WindowOpacityOff;
        }

        /// <summary>
        /// Runs on every close, whether from OK, Cancel or the window frame, so the parent is
        /// always restored and its report list refreshed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Enlighten the parent window
            parent.Opacity = GuiTools.WindowOpacityOn;

            (parent as MainWindow).myCustomSelect.UpdateReports();
        }

        /// <summary>
        /// Nothing is written; the edited DataTables are dropped with the window.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Walks the rows of the standard, tailored and filter tables in turn and turns each row's
        /// ticked cells into a list of areas. It passes that list to the save helpers, all inside
        /// one transaction.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Set to the current row's GuiName before saving it, so an error message names the
            // item being saved when the failure happened.
            String reportName = "";

            List<OrgArea> areas = DbPort.DbCache.ReportAccessAreas.AccessDirectOrgAreas();

            // These collect the objects whose publication changed; they are applied to the
            // in-memory objects only after a successful commit.
            List<ChangedReport> changedReports = new List<ChangedReport>();
            
            List<ChangedFilter> changedFilters = new List<ChangedFilter>();

            // One transaction covers all three tables, so either every publication change is
            // stored or none is.
            Transaction tran = new Transaction();
            try
            {
                // Publish standard reports
                for (int rowIndex = 0; rowIndex < dtStandard.Rows.Count; rowIndex++)
                {
                    List<OrgArea> newPublishedAreas = new List<OrgArea>();

                    // Index 3 skips the fixed columns. The area is found again by matching its
                    // GuiName to the column name.
                    for (int i = 3; i < dtStandard.Columns.Count; i++)
                    {
                        OrgArea area = areas.Find(o => o.GuiName == dtStandard.Columns[i].ColumnName);
                        // The cast holds because the constructor set every area cell to true or
                        // false.
                        if ((bool)dtStandard.Rows[rowIndex][i])
                        {
                            newPublishedAreas.Add(area);
                        }
                    }

                    reportName = ((dtStandard.Rows[rowIndex][0] as Report).GuiName);

                    saveReportPublicationToDB(tran, dtStandard.Rows[rowIndex][0] as Report, newPublishedAreas, changedReports);
                }

                // Publish tailored reports
                for (int rowIndex = 0; rowIndex < dtTailored.Rows.Count; rowIndex++)
                {
                    List<OrgArea> newPublishedAreas = new List<OrgArea>();

                    for (int i = 3; i < dtTailored.Columns.Count; i++)
                    {
                        OrgArea area = areas.Find(o => o.GuiName == dtTailored.Columns[i].ColumnName);
                        if ((bool)dtTailored.Rows[rowIndex][i])
                        {
                            newPublishedAreas.Add(area);
                        }
                    }

                    reportName = ((dtTailored.Rows[rowIndex][0] as Report).GuiName);
                    saveReportPublicationToDB(tran, dtTailored.Rows[rowIndex][0] as Report, newPublishedAreas, changedReports);
                }

                // Publish filters
                for (int rowIndex = 0; rowIndex < dtFilters.Rows.Count; rowIndex++)
                {
                    List<OrgArea> newPublishedAreas = new List<OrgArea>();

                    for (int i = 3; i < dtFilters.Columns.Count; i++)
                    {
                        OrgArea area = areas.Find(o => o.GuiName == dtFilters.Columns[i].ColumnName);
                        if ((bool)dtFilters.Rows[rowIndex][i])
                        {
                            newPublishedAreas.Add(area);
                        }
                    }

                    reportName = ((dtFilters.Rows[rowIndex][0] as NamedFilter).GuiName);

                    saveFilterPublicationToDB(tran, dtFilters.Rows[rowIndex][0] as NamedFilter, newPublishedAreas, changedFilters);
                }

                // Committing before touching the in-memory objects keeps them unchanged if the
                // database work fails.
                tran.Commit();

                foreach (ChangedReport changedReport in changedReports)
                {
                    // The cached object takes the new list, and it counts as Published when at
                    // least one area remains.
                    changedReport.report.PublishedAreas = changedReport.newPublishedAreas;
                    changedReport.report.Published = (changedReport.newPublishedAreas.Count() > 0);
                }

                foreach (ChangedFilter changedFilter in changedFilters)
                {
                    changedFilter.filter.PublishedAreas = changedFilter.newPublishedAreas;
                    changedFilter.filter.Published = (changedFilter.newPublishedAreas.Count() > 0);
                }

                DialogResult = true;
                Close();
            }
            catch (StoredProcedureException sex)
            {
                // The window stays open with the user's ticks intact, so they can retry with OK or
                // leave with Cancel.
                tran.Rollback();

                // MapToText turns the stored procedure's status into readable text for the
                // message.
                string message = string.Format(Properties.ReportLanguage.ERROR_PUBLISHING_REPORT_OR_FILTER_FMT, reportName, StoredProcedureReturnStatusText.MapToText(sex));
                System.Windows.MessageBox.Show(this, message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // Any other failure is reported with the exception's own message, after the same
                // rollback.
                tran.Rollback();

                string message = string.Format(Properties.ReportLanguage.ERROR_PUBLISHING_REPORT_OR_FILTER_FMT, reportName, ex.Message);
                System.Windows.MessageBox.Show(this, message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A pending in-memory update, recorded by saveReportPublicationToDB and applied only after
        /// the commit.
        /// </summary>
        private class ChangedReport
        {
            public Report report;
            public List<OrgArea> newPublishedAreas;
        }

        /// <summary>
        /// Compares areas by DbName in both directions. For example, with old [A, B] and new [B,
        /// C], it adds C, deletes A and records the change. A row whose areas are unchanged makes
        /// no database calls and adds no entry to changedReports.
        /// </summary>
        private void saveReportPublicationToDB(Transaction tran, Report report, List<OrgArea> newPublishedAreas, List<ChangedReport> changedReports)
        {
            // Check if there are any changes in publishing for this report
            List<OrgArea> oldPublishedAreas = report.PublishedAreas;
            bool change = false;
            foreach (OrgArea newPublishedArea in newPublishedAreas)
            {
                if (oldPublishedAreas.Find(o1 => o1.DbName == newPublishedArea.DbName) == null)
                {
                    change = true;
                    DbPort.ReportPublicationAdd(tran, report.Id, newPublishedArea.DbName);
                }
            }

            foreach (OrgArea oldPublishedArea in oldPublishedAreas)
            {
                if (newPublishedAreas.Find(o1 => o1.DbName == oldPublishedArea.DbName) == null)
                {
                    change = true;
                    DbPort.ReportPublicationDel(tran, report.Id, oldPublishedArea.DbName);
                }
            }

            if (change)
            {
                // The list is stored as is and later assigned to report.PublishedAreas.
                changedReports.Add(new ChangedReport { report = report, newPublishedAreas = newPublishedAreas });
            }
        }

        private class ChangedFilter
        {
            public NamedFilter filter;
            public List<OrgArea> newPublishedAreas;
        }

        /// <summary>
        /// Same diff as saveReportPublicationToDB, but it calls the filter publication procedures
        /// and records the change in changedFilters.
        /// </summary>
        private void saveFilterPublicationToDB(Transaction tran, NamedFilter filter, List<OrgArea> newPublishedAreas, List<ChangedFilter> changedFilters)
        {
            // Check if there are any changes in publishing for this filter
            List<OrgArea> oldPublishedAreas = filter.PublishedAreas;
            bool change = false;
            foreach (OrgArea newPublishedArea in newPublishedAreas)
            {
                if (oldPublishedAreas.Find(o1 => o1.DbName == newPublishedArea.DbName) == null)
                {
                    change = true;
                    DbPort.ReportFilterPublicationAdd(tran, filter.Id, newPublishedArea.DbName);
                }
            }

            foreach (OrgArea oldPublishedArea in oldPublishedAreas)
            {
                if (newPublishedAreas.Find(o1 => o1.DbName == oldPublishedArea.DbName) == null)
                {
                    change = true;
                    DbPort.ReportFilterPublicationDel(tran, filter.Id, oldPublishedArea.DbName);
                }
            }

            if (change)
            {
                changedFilters.Add(new ChangedFilter { filter = filter, newPublishedAreas = newPublishedAreas });
            }
        }

        /// <summary>
        /// Switching tables keeps the edits in the other one, since both stay in memory and OK
        /// saves both.
        /// </summary>
        private void dtStandard_Checked(object sender, RoutedEventArgs e)
        {
            dgPublishedReports.DataContext = dtStandard;
        }

        private void rbTailored_Checked(object sender, RoutedEventArgs e)
        {
            dgPublishedReports.DataContext = dtTailored;
        }

        /// <summary>
        /// Removes &lt;p&gt;, &lt;b&gt; and &lt;/b&gt;, turns &lt;/p&gt; into two newlines and
        /// &lt;br/&gt; into one. For example, "&lt;p&gt;a&lt;br/&gt;b&lt;/p&gt;" becomes "a",
        /// newline, "b", newline, newline. s must not be null.
        /// </summary>
        private string StripFormat(string s)
        {
            return s.Replace("<p>", "").Replace("</p>", Environment.NewLine + Environment.NewLine).Replace("<b>", "").Replace("</b>", "").Replace("<br/>", Environment.NewLine);
        }
    }
}
