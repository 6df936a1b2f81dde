using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;
using BriraTor.ReportProtocol;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// Standard reports whose layout is an Excel template: the statistics are fetched through
    /// StatRptDispatcherI (the call the Crystal control makes) and written into a copy of the
    /// template by ReportOpenXML.
    /// </summary>
    public static class ReportExcel
    {
        public static int MaxFilterValues { get { return 40; } }

        private static int MaxFilterStringLength { get { return 254; } }

        /// <summary>
        /// Creates the report in a temp file and opens it with the program the machine has for it.
        /// </summary>
        public static void CreateAndShowExcelReport(StandardReport report, ReportParameters rparams)
        {
            string fileName = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + ".xlsx");
            CreateExcelReport(report, rparams, fileName);
            try
            {
                Process.Start(fileName);
            }
            catch (Win32Exception e)
            {
                // No program is associated with .xlsx files.
                LogHandler.LogError("ReportExcel", "CreateAndShowExcelReport", "Could not open [file, exception]", fileName, e);
                throw new ReportExcelException("ReportExcel", "CreateAndShowExcelReport", ReportExcelException.ERROR_NUM_excelNotInstalled, e.Message);
            }
            catch (Exception e)
            {
                LogHandler.LogError("ReportExcel", "CreateAndShowExcelReport", "Could not open [file, exception]", fileName, e);
                throw new ReportExcelException("ReportExcel", "CreateAndShowExcelReport", ReportExcelException.ERROR_NUM_excelDisplayError, e.Message);
            }
        }

        /// <summary>
        /// Writes the report's Excel template for the time unit to fileName and fills it with the
        /// statistics of the period and filter. No rows gives excelNoDataToDisplay.
        /// </summary>
        public static void CreateExcelReport(StandardReport report, ReportParameters rparams, string fileName)
        {
            StatCollectionData data = getStatCollectionData(report, rparams);
            if (data.ResultSet.Count == 0)
                throw new ReportExcelException("ReportExcel", "CreateExcelReport", ReportExcelException.ERROR_NUM_excelNoDataToDisplay);

            StandardReportUnit unit = report.Units.Find(u => u.TimeUnit == rparams.TimeUnit);
            if (unit == null)
                throw new ReportExcelException("ReportExcel", "CreateExcelReport", ReportExcelException.ERROR_NUM_excelCreateOnDiskError, "Standard report layout not found");
            try
            {
                File.WriteAllBytes(fileName, unit.LayoutObject);
                ReportOpenXML.InsertStatCollectionData(fileName, data, report, rparams);
                // A job names its Excel file .xlsm, which Excel opens only as a macro-enabled workbook.
                if (Path.GetExtension(fileName) == ".xlsm")
                    using (SpreadsheetDocument doc = SpreadsheetDocument.Open(fileName, true))
                        doc.ChangeDocumentType(SpreadsheetDocumentType.MacroEnabledWorkbook);
            }
            catch (Exception e)
            {
                LogHandler.LogError("ReportExcel", "CreateExcelReport", "Could not create [file, exception]", fileName, e);
                throw new ReportExcelException("ReportExcel", "CreateExcelReport", ReportExcelException.ERROR_NUM_excelCreateOnDiskError, e.Message);
            }
        }

        /// <summary>
        /// One StatRptDispatcherI call per period of the period list, rows appended. The org area,
        /// area list and errand list filters go to the procedure as the Crystal control sends
        /// them; the other filter terms are applied to the rows here.
        /// </summary>
        private static StatCollectionData getStatCollectionData(StandardReport report, ReportParameters rparams)
        {
            StatCollection collection = report.StatCollection;
            StatCollectionUnit scu = collection.Units.Find(u => u.TimeUnit == rparams.TimeUnit);
            string orgArea = "", areaList = "", errandList = "";
            string language = collection.HasLanguageParam ? ReportUser.CurrentUser.LangName : "";
            List<FilterTerm> rowFilters = new List<FilterTerm>();

            if (rparams.FilterSettings != null)
            {
                foreach (FilterTerm filterTerm in rparams.FilterSettings.FilterTerms)
                {
                    if (collection.Terms.Find(t => t.DbName == filterTerm.Term.DbName) == null)
                        continue;
                    FilterValuesTerm vt = filterTerm as FilterValuesTerm;
                    // "~" separates list values; backslashes are escaped first, then tildes.
                    string argument = vt == null ? "" : string.Join("~", vt.FilterValues.Select(v => v.Replace(@"\", @"\\").Replace("~", @"\~")));
                    if (argument.Length > 8000)
                        argument = " ";
                    bool byProcedure = false;
                    string name = filterTerm.Term.DbName;
                    if (name == "org_gui_description" && collection.OrgAreaCollection && collection.HasArealistParam)
                    {
                        areaList = argument;
                        byProcedure = argument.Length > 1;
                    }
                    else if (name == "org_gui_description" && !collection.OrgAreaCollection)
                    {
                        orgArea = vt.FilterValues[0];
                    }
                    else if (name == "subarea_gui_description" && !collection.OrgAreaCollection && collection.HasArealistParam)
                    {
                        areaList = argument;
                        byProcedure = argument.Length > 1;
                    }
                    if (name == "errand_desc" && collection.HasErrandlistParam)
                    {
                        errandList = argument;
                        byProcedure = argument.Length > 1;
                    }
                    if (!byProcedure)
                        rowFilters.Add(filterTerm);
                }
            }

            StatCollectionData data = new StatCollectionData();
            List<string> columns = new List<string>();
            foreach (string period in rparams.TimePeriod.PeriodList())
            {
                CallSpMsg sp = new CallSpMsg("StatRptDispatcherI", null, "splitFlatList");
                sp.Params.Add(new Literal(scu == null ? "" : scu.SpName));
                sp.Params.Add(new Literal(period));
                sp.Params.Add(new Literal(orgArea));
                sp.Params.Add(new Literal(areaList));
                sp.Params.Add(new Literal(errandList));
                sp.Params.Add(new Literal(language));

                SpChunkedResult result = DbPort.RunSp(sp) as SpChunkedResult;

                bool header = true;
                foreach (MetaItem item in result.DataSet)
                {
                    ValueList row = (ValueList)item;
                    // The first row of every result holds the column names; the columns are
                    // taken from the first period's.
                    if (header)
                    {
                        if (columns.Count == 0)
                        {
                            foreach (VarValue value in row)
                            {
                                columns.Add(value.ToString());
                                data.ResultSetMetaData.Add(new TableMetaData { ColumnName = value.ToString(), OriginalDataType = columnType(collection, value.ToString()) });
                            }
                        }
                        header = false;
                    }
                    else if (rowFilters.All(ft => matches(ft, row, columns)))
                    {
                        data.ResultSet.Add(row);
                    }
                }
            }
            return data;
        }

        private static string columnType(StatCollection collection, string name)
        {
            Term term = collection.Terms.Find(t => t.DbName == name);
            if (term == null)
            {
                LogHandler.LogError("ReportExcel", "getStatCollectionData", "Unknown term [message]", name);
                return typeof(string).FullName;
            }
            if (term.TermDatatype == TermDataType.BooleanTerm)
                return typeof(bool).FullName;
            if (term.TermDatatype == TermDataType.IntegerTerm)
                return typeof(int).FullName;
            if (term.TermDatatype == TermDataType.RealTerm)
                return typeof(double).FullName;
            return typeof(string).FullName;
        }

        /// <summary>
        /// The Crystal selection formula's test: a value term keeps rows holding one of its values;
        /// a numeric interval term keeps rows inside (include) or outside (exclude) its bounds,
        /// an empty bound being open. Other terms and terms with no column keep every row.
        /// </summary>
        private static bool matches(FilterTerm filterTerm, ValueList row, List<string> columns)
        {
            int i = columns.IndexOf(filterTerm.Term.DbName);
            if (i < 0 || i >= row.Count)
                return true;
            FilterValuesTerm vt = filterTerm as FilterValuesTerm;
            if (vt != null)
                return vt.FilterValues.Count == 0 || vt.FilterValues.Contains(row[i].ToString());

            FilterIntervalTerm it = (FilterIntervalTerm)filterTerm;
            if (it.Term.TermDatatype != TermDataType.IntegerTerm && it.Term.TermDatatype != TermDataType.RealTerm)
                return true;
            double value = toDouble(row[i].ToString());
            bool inside = (it.LowerValue == "" || value >= toDouble(it.LowerValue))
                && (it.UpperValue == "" || value <= toDouble(it.UpperValue));
            return inside == it.Include;
        }

        private static double toDouble(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The filter summary shown on the report: "[Term= v1, v2] [Term&gt;= 10] ...". When longer
        /// than MaxFilterStringLength it is rebuilt with one value fewer per term (ending in ", ...")
        /// until it fits or maxValues reaches 0; pass MaxFilterValues + 1 to start with all values.
        /// </summary>
        public static string computeFilterString(StandardReport report, ReportParameters rparams, int maxValues)
        {
            StringBuilder filterString = new StringBuilder();
            Filter filter = rparams.FilterSettings;
            if (filter == null)
                return "";

            filter.Sort();
            foreach (FilterTerm filterTerm in filter.FilterTerms)
            {
                if (report.StatCollection.Terms.Find(t => t.DbName == filterTerm.Term.DbName) == null)
                    continue;
                if (filterTerm is FilterValuesTerm)
                {
                    FilterValuesTerm ft = filterTerm as FilterValuesTerm;
                    if (ft.FilterValues.Count == 0)
                        continue;
                    filterString.Append("[" + ft.Term.GuiName + "= ");
                    int count = 1;
                    foreach (string filterValue in ft.FilterValues)
                    {
                        if (maxValues <= MaxFilterValues && count > maxValues)
                        {
                            filterString.Append(", ...");
                            break;
                        }
                        if (count > 1)
                            filterString.Append(", ");
                        filterString.Append(filterValue);
                        count++;
                    }
                    filterString.Append("] ");
                }
                else
                {
                    FilterIntervalTerm ft = filterTerm as FilterIntervalTerm;
                    if (ft.Term.TermDatatype != TermDataType.IntegerTerm && ft.Term.TermDatatype != TermDataType.RealTerm)
                        continue;
                    filterString.Append("[" + ft.Term.GuiName);
                    if (ft.Include)
                    {
                        if (ft.LowerValue != "")
                            filterString.Append((ft.UpperValue != "" ? "= " : ">= ") + ft.LowerValue);
                        if (ft.LowerValue != "" && ft.UpperValue != "")
                            filterString.Append("-");
                        if (ft.UpperValue != "")
                            filterString.Append((ft.LowerValue == "" ? "<= " : "") + ft.UpperValue);
                    }
                    else
                    {
                        if (ft.LowerValue != "")
                            filterString.Append("<>" + ft.LowerValue);
                        if (ft.LowerValue != "" && ft.UpperValue != "")
                            filterString.Append("-");
                        if (ft.UpperValue != "")
                            filterString.Append((ft.LowerValue == "" ? "<>" : "") + ft.UpperValue);
                    }
                    filterString.Append("] ");
                }
            }
            if (maxValues > 0 && filterString.Length > MaxFilterStringLength)
                return computeFilterString(report, rparams, maxValues - 1);
            return filterString.ToString();
        }
    }
}
