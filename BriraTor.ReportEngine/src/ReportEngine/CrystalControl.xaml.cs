/*
 * Loads a report layout into a Crystal Reports document and fills it for viewing, exporting or
 * formula checking. InitializeDocument writes the Report's stored layout bytes to a random .rpt
 * file in TEMP and a schema .xsd beside it. It then points every table of the document at that
 * schema, sets the record selection and formula texts from the filter, grouping and time settings,
 * and loads rows from one StatRptDispatcherI call per period into a DataSet. ShowReport hands the
 * document to the viewer only when it has records, and ExportReport writes it to disk.
 * CheckFormulaInit and CheckFormula load a tailored layout without data so that a single formula
 * text can be checked. Report and ReportParameters must be set first, and ShutDown closes the
 * document and deletes the temporary files.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Text;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using BriraTor.ReportLib;
using BriraTor.ReportProtocol;
using BriraTor.FormulaParser;
using BriraTor.InformantAPI;
using BriraTor.CGCommon;

namespace BriraTor.ReportEngine
{
    /// <summary>
    /// Interaction logic for CrystalControl.xaml
    /// </summary>
    public partial class CrystalControl : UserControl
    {
        /// <summary>
        /// Passed to CodeGenerator for simple tailored formulas. It starts true, and ExportReport
        /// sets it to false for record, spreadsheet and XML exports of tailored reports before
        /// InitializeDocument runs. Nothing shown sets it back to true, so later calls on the same
        /// control also generate code with it off.
        /// </summary>
        private bool NumericFormatting;

        /// <summary>
        /// Sets defaults and configures the viewer toolbar. The empty NamedFilter keeps
        /// FilterSettings non-null unless a caller replaces ReportParameters or its filter.
        /// </summary>
        public CrystalControl()
        {
            InitializeComponent();

            TemporaryFile = true;
            // The document has to exist before anything assigns FileName, because the FileName
            // setter writes straight into it.
            this.CrystalDocument = new ReportDocument();
            this.ReportParameters = new ReportParameters();
            this.ReportParameters.FilterSettings = new NamedFilter();
            this.ReportParameters.Comment = "";
            this.ReportExportFile = "";
            this.ReportExportDir = "";
            // ReportExportFormat.rpt falls through to the default case in ExportReport, which
            // exports in the native Crystal Reports format.
            this.ReportFormat = ReportExportFormat.rpt;
            this.NumericFormatting = true;
            this.Grouping = new StringBuilder();
            this.GroupingTerms = new StringBuilder();

            // Refresh is switched off both here in the toolbar and below in ViewerCore. The
            // document's rows are supplied by SetReportData, not fetched by the viewer.
            this.crystalReportsViewer.EnableToolTips = true;
            this.crystalReportsViewer.MatchCase = false;
            this.crystalReportsViewer.MatchWholeWord = false;
            this.crystalReportsViewer.ShowCopyButton = false;
            this.crystalReportsViewer.ShowExportButton = true;
            this.crystalReportsViewer.ShowGoToPageButton = true;
            this.crystalReportsViewer.ShowLogo = false;
            this.crystalReportsViewer.ShowNextPageButton = true;
            this.crystalReportsViewer.ShowOpenFileButton = false;
            this.crystalReportsViewer.ShowPrevPageButton = true;
            this.crystalReportsViewer.ShowPrintButton = true;
            this.crystalReportsViewer.ShowRefreshButton = false;
            this.crystalReportsViewer.ShowSearchTextButton = true;
            this.crystalReportsViewer.ShowStatusbar = true;
            this.crystalReportsViewer.ShowToggleSidePanelButton = false;
            this.crystalReportsViewer.ShowToolbar = true;
            this.crystalReportsViewer.ViewerCore.ZoomFactor = 100;
            this.crystalReportsViewer.ViewerCore.EnableDrillDown = true;
            this.crystalReportsViewer.ViewerCore.EnableRefresh = false;
            this.crystalReportsViewer.ViewerCore.AllowedExportFormats = 1023;
        }

        public Report Report { get; set; }

        public ReportParameters ReportParameters { get; set; }

        public string ReportExportFile { get; set; }

        public string ReportExportDir { get; set; }

        public ReportExportFormat ReportFormat { get; set; }

        private ReportDocument CrystalDocument { get; set; }

        /// <summary>
        /// Passes straight through to the viewer core, where the constructor sets the value to 100.
        /// </summary>
        public int ZoomFactor
        {
            get { return this.crystalReportsViewer.ViewerCore.ZoomFactor; }
            set { this.crystalReportsViewer.ViewerCore.ZoomFactor = value; }
        }

        /// <summary>
        /// Nullable because the wrapped viewer properties are nullable. The constructor sets both
        /// search options to false.
        /// </summary>
        public bool? MatchCase
        {
            get { return this.crystalReportsViewer.MatchCase; }
            set { this.crystalReportsViewer.MatchCase = value; }
        }

        public bool? MatchWholeWord
        {
            get { return this.crystalReportsViewer.MatchWholeWord; }
            set { this.crystalReportsViewer.MatchWholeWord = value; }
        }
        
        /// <summary>
        /// Every assignment is also copied to CrystalDocument.FileName, so the document always
        /// refers to the most recently written layout. ShutDown deletes this path when
        /// TemporaryFile is set.
        /// </summary>
        public string FileName 
        { 
            get { return this._fileName; }
            set
            {
                this._fileName = value;
                this.CrystalDocument.FileName = this._fileName;
            }
        }
        
        /// <summary>
        /// Assigned as a side effect of each read of ReportTempFile. SetReportDataConnection writes
        /// the schema to this path and ShutDown deletes it.
        /// </summary>
        public string SchemaFileName { get; set; }
        private string _fileName;

        /// <summary>
        /// ShowReport sets this false when it is called without a Report. That stops ShutDown from
        /// deleting a layout file the caller supplied.
        /// </summary>
        private bool TemporaryFile { get; set; }

        /// <summary>
        /// Read afresh from ReportParameters each time. Both filter builders check it for null
        /// before they sort and walk its terms.
        /// </summary>
        private Filter FilterSettings { get { return this.ReportParameters.FilterSettings; } }

        /// <summary>
        /// Limits how many values per term appear in the readable filter text. The first call to
        /// BuildFilterString passes one more than this, which lifts the limit for that pass.
        /// </summary>
        private int MaxFilterValues { get { return 40; } }

        /// <summary>
        /// Length limit for the readable filter text, which BuildFilterString shrinks toward. It is
        /// also used as a length limit inside CrystalString.
        /// </summary>
        private int MaxFilterStringLength { get { return 254; } }

        private TimeUnit TimeUnit { get { return this.ReportParameters.TimeUnit; } }

        private string TimePeriodString { get { return this.ReportParameters.TimePeriod.ToAbsoluteTimePeriod(); } }

        private TimePeriod TimePeriod { get { return this.ReportParameters.TimePeriod; } }

        public string ReportComment { get { return this.ReportParameters.Comment; } }
        
        public string ReportName 
        {
            get { return this.CrystalDocument.SummaryInfo.ReportTitle; }
            set { this.CrystalDocument.SummaryInfo.ReportTitle = value; }
        }
        
        public bool Global { get; set; }

        /// <summary>
        /// These five values are filled by SetReportParameters. SetReportData passes them, in the
        /// order org area, area, errand and language, after the procedure name and period in every
        /// stored procedure call.
        /// </summary>
        private string PeriodParamValue { get; set; }

        private string OrgAreaParamValue { get; set; }

        private string AreaParamValue { get; set; }

        private string ErrandParamValue { get; set; }

        private string LangParamValue { get; set; }

        /// <summary>
        /// Returns the SpName of the first statistics unit whose TimeUnit equals the selected one.
        /// If no unit matches, the result is an empty string, and that empty name is then used both
        /// in the field prefix and in the call parameters.
        /// </summary>
        private string StoredProcedure
        {
            get
            {
                // Determining root in stat collection
                string result = "";
                foreach (StatCollectionUnit item in this.Report.StatCollection.Units)
                {
                    if (item.TimeUnit == this.TimeUnit)
                    {
                        result = item.SpName;
                        break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Table name placed in front of every field reference, as in {affix.term}. Standard
        /// reports use the unit's procedure name plus ";1", and tailored reports use the fixed
        /// dispatcher name. It must be set before CrystalTermString or CrystalFormulaString runs,
        /// which both Get*ReportObject methods do first.
        /// </summary>
        private string StoredProcedureAffix { get; set; }

        private bool OrgAreaReport { get { return this.Report.StatCollection.OrgAreaCollection; } }

        private StringBuilder Grouping { get; set; }
     
        private StringBuilder GroupingTerms { get; set; }

        /// <summary>
        /// Reads the TEMP environment variable and appends a backslash. Path.Combine below then
        /// joins the directory and the file name.
        /// </summary>
        private string ReportTempDir { get { return Environment.GetEnvironmentVariable("TEMP") + @"\"; } }
        /// <summary>
        /// Each read makes a new random name and overwrites SchemaFileName, so read it exactly once
        /// per layout to keep the .rpt and .xsd paired. For example, "k3j9x2qa.b7c" becomes
        /// "k3j9x2qab7c", which gives TEMP\k3j9x2qab7c.rpt and TEMP\k3j9x2qab7c.xsd.
        /// </summary>
        private string ReportTempFile
        {
            get
            {
                string result = System.IO.Path.GetRandomFileName();

                // remove dot from the filename - fix error (Internal connect error...PERSFALTn....rpt)

                result = result.Replace(".", "");

                SchemaFileName = System.IO.Path.Combine(ReportTempDir, result + ".xsd");

                return System.IO.Path.Combine(ReportTempDir, result + ".rpt");
            }
        }

        /// <summary>
        /// Writes the layout of the first unit whose TimeUnit matches and loads it through
        /// FileName. If no unit matches, FileName keeps whatever it held before, and the exception
        /// is thrown only when it was never set. Unlike the tailored path, this path builds no
        /// formulas and does not call VerifyDatabase or Refresh.
        /// </summary>
        private void GetStandardReportObject()
        {
            StandardReport report = (StandardReport)this.Report;

            foreach (StandardReportUnit unit in report.Units)
            {
                if (unit.TimeUnit == this.TimeUnit)
                {
                    string tempFile = this.ReportTempFile;
                    File.WriteAllBytes(tempFile, unit.LayoutObject);
                    this.FileName = tempFile;
                    break;
                }
            }

            if (this.FileName == null)
                throw new Exception("Standard report layout not found");


            // The ";1" suffix is appended to the procedure name, so field references become, for
            // example, {name;1.term}.
            this.StoredProcedureAffix = this.StoredProcedure + ";1";

            // Relies on SchemaFileName, which was set by the ReportTempFile read above. Without a
            // match, that read never happened in this call.
            this.SetReportDataConnection();
        }

        /// <summary>
        /// With bComplete true, the method builds the whole tailored layout: grouping, helper
        /// formulas, per-column formulas, section flags and pictures. CheckFormulaInit passes
        /// false, which stops after the fixed helper formulas, so only the grouping strings and
        /// those helpers are set up for formula checking.
        /// </summary>
        private void GetTailoredReportObject(bool bComplete)
        {
            var report = (TailoredReport)this.Report;

            string tempFile = this.ReportTempFile;
            File.WriteAllBytes(tempFile, report.Layout.LayoutObject);
            this.FileName = tempFile;

            if (this.FileName == null)
                throw new Exception("Tailored report layout not found");

            this.StoredProcedureAffix = "StatRptDispatcher;1";

            this.SetReportDataConnection();
            // Runs after the schema logon info has been applied to every table. The formula field
            // lookups below then work on the refreshed document.
            this.CrystalDocument.VerifyDatabase();
            this.CrystalDocument.Refresh();

            // create grouping strings
            bool groupingAdded = false;
            // Both builders are cleared because the same control can load a report again and
            // Append would otherwise keep the old terms.
            this.Grouping.Clear();
            this.GroupingTerms.Clear();
            // For groupings A and B, Grouping becomes ToText({StatRptDispatcher;1.A}) followed by
            // the separator expression and ToText({StatRptDispatcher;1.B}). GroupingTerms becomes
            // the GUI names of A and B joined with a comma and a space.
            foreach (Term groupingTerm in report.Groupings)
            {
                if (groupingAdded)
                {
                    this.Grouping.Append("+Space(1)+ChrW(47)+Space(1)+");
                    this.GroupingTerms.Append(", ");
                }
                this.Grouping.Append("ToText(");
                this.Grouping.Append(this.CrystalTermString(groupingTerm));
                this.Grouping.Append(")");

                this.GroupingTerms.Append(groupingTerm.GuiName);
                groupingAdded = true;
            }

            // check if formulas exist
            if (this.Report.StatCollection.Terms.Find(t => t.DbName == "time_ready") != null)
            {
                this.SetTailoredReportFormula("TotalTime", this.CrystalFormulaString("{time_ready}+{time_oncall}+{time_email}+{time_chat}+{time_paused}+{time_wrapup}"));
            }

            if (this.TimeUnit == DatabaseCache.TimeUnits.Day)
            {
                // Parses hh, mm and ss from character positions 1-2, 4-5 and 7-8 of both times and
                // returns the difference in seconds, adding a day when the stop time is earlier.
                // For example, start 23:30:00 gives 84600, stop 00:15:00 gives 900, and -83700 +
                // 86400 = 2700.
                this.SetTailoredReportFormula("DiffTime", this.CrystalFormulaString("local numberVar st := ToNumber({interval_start_time} [1 To 2])*3600 + ToNumber({interval_start_time} [4 To 5])*60+ToNumber({interval_start_time} [7 To 8]); local numberVar et := ToNumber({interval_stop_time} [1 To 2])*3600 + ToNumber({interval_stop_time} [4 To 5])*60+ ToNumber({interval_stop_time} [7 To 8]); local numberVar dt; if (et - st) >= 0 then dt := et - st else dt := (et - st) + (3600*24);"));
            }
            else if (this.Report.StatCollection.Terms.Find(t => t.DbName == "avg_agents") != null)
            {
                // The expression yields 1 for each row where avg_agents has a value.
                this.SetTailoredReportFormula("DiffTime", this.CrystalFormulaString("{avg_agents}-{avg_agents}+1"));
            }

            if (this.Report.StatCollection.Terms.Find(t => t.DbName == "contacts_established") != null)
            {
                this.SetTailoredReportFormula("Established", this.CrystalFormulaString("{contacts_established}+{contacts_reestablished}"));
            }

            if (this.Report.StatCollection.Terms.Find(t => t.DbName == "ivr_calls_ans") != null)
            {
                this.SetTailoredReportFormula("AllIVRCallsAns", this.CrystalFormulaString("{ivr_calls_ans}+{ivr_calls_requeued_ans}"));
            }


            // create formulas from term minicodes
            string formulaFieldName;
            string dataFormula;
            string groupFormula;
            string totalingFormula;
            CrystalDecisions.Shared.Alignment totalingAlignment;
           
            // Column formulas, section flags and pictures are handled only for a complete load.
            // Column formulas also need a columns layout.
            if (bComplete && report.Layout.LayoutType == LayoutType.columns)
            {
                // The number of columns is the number of formulas, capped at the layout's
                // MaxFormulas. With MaxWidth 10000 and 3 columns, fieldSize is 3333 and fieldWidth
                // is 3213, and wide columns start at 480, 3813 and 7146.
                int fc = report.Formulas.Count();

                if (fc > report.Layout.MaxFormulas)
                {
                    fc = report.Layout.MaxFormulas;
                }

                if (fc > 0)
                {
                    int totalRange = 480;
                    int fieldSize = report.Layout.MaxWidth / fc;
                    int fieldWidth = fieldSize - 120;
                    bool wideColumns = report.WideColumns;
                    
                    int fieldNumber = 1;

                    foreach (TailoredReportFormula formula in report.Formulas)
                    {
                        if (fieldNumber > fc) // skip extra formulas
                        {
                            break;
                        }

                        // Complex formulas supply their three texts directly and keep the default
                        // alignment. Simple formulas get their detail, group and summary code from
                        // CodeGenerator, which takes the groupings and NumericFormatting into
                        // account.
                        if (formula is TailoredReportComplexFormula)
                        {
                            var complexFormula = (formula as TailoredReportComplexFormula);
                            dataFormula = complexFormula.DataFormula;
                            groupFormula = complexFormula.GroupFormula;
                            totalingFormula = complexFormula.TotalingFormula;
                            totalingAlignment = CrystalDecisions.Shared.Alignment.DefaultAlign;
                        }
                        else
                        {
                            var simpleFormula = (formula as TailoredReportSimpleFormula);
                            var generator = new CodeGenerator(simpleFormula, report.Groupings, this.NumericFormatting);
                            dataFormula = generator.GenerateInternalDetailCode();
                            groupFormula = generator.GenerateInternalGroupingCode();
                            totalingFormula = generator.GenerateInternalSummaryCode();
                            // The alignment string must be exactly "left", "right" or "center".
                            // Any other value, including a different letter case, falls back to
                            // the default alignment.
                            switch (simpleFormula.FormulaFormat.Alignment)
                            {
                                case "left":
                                    totalingAlignment = CrystalDecisions.Shared.Alignment.LeftAlign;
                                    break;
                                case "right":
                                    totalingAlignment = CrystalDecisions.Shared.Alignment.RightAlign;
                                    break;
                                case "center":
                                    totalingAlignment = CrystalDecisions.Shared.Alignment.HorizontalCenterAlign;
                                    break;
                                default:
                                    totalingAlignment = CrystalDecisions.Shared.Alignment.DefaultAlign;
                                    break;
                            }
                        }
    
                        // The layout is expected to have objects named HeadingN1, DataN1 and SumN1
                        // for column N. A missing object or one that is not a field object skips
                        // only the layout changes, and the formula of the same name is still set
                        // if it exists.
                        formulaFieldName = "Heading" + fieldNumber.ToString();
                        ReportObject reportObject = this.CrystalDocument.ReportDefinition.ReportObjects[formulaFieldName + "1"];
                        if (reportObject != null  && reportObject.Kind == CrystalDecisions.Shared.ReportObjectKind.FieldObject)
                        {
                            FieldObject reportField = reportObject as FieldObject;
                            reportField.ObjectFormat.HorizontalAlignment = CrystalDecisions.Shared.Alignment.LeftAlign;
                            if (wideColumns)
                            {
                                reportField.Left = totalRange;
                                reportField.Width = fieldWidth;
                                reportField.ObjectFormat.EnableCanGrow = true;
                            }
                        }

                        // The header shows the formula's GUI description as a quoted literal,
                        // passed through CrystalString.
                        this.SetTailoredReportFormula(formulaFieldName, this.CrystalString(formula.GuiDescription));
                   
                        formulaFieldName = "Data" + fieldNumber.ToString();
                        reportObject = this.CrystalDocument.ReportDefinition.ReportObjects[formulaFieldName + "1"];
                        if (reportObject != null  && reportObject.Kind == CrystalDecisions.Shared.ReportObjectKind.FieldObject)
                        {
                            FieldObject reportField = reportObject as FieldObject;
                            reportField.ObjectFormat.HorizontalAlignment = totalingAlignment;
                            if (wideColumns)
                            {
                                // In wide columns, the data and group results are wrapped in
                                // ToText so they become text. Headings may grow in height, while
                                // data and sum fields may not.
                                dataFormula = "ToText(" + dataFormula + ")";
                                reportField.Left = totalRange;
                                reportField.Width = fieldWidth;
                                reportField.ObjectFormat.EnableCanGrow = false;
                            }
                        }
                        this.SetTailoredReportFormula(formulaFieldName, this.CrystalFormulaString(dataFormula));
                    
                        formulaFieldName = "Sum" + fieldNumber.ToString();
                        reportObject = this.CrystalDocument.ReportDefinition.ReportObjects[formulaFieldName + "1"];
                        if (reportObject != null  && reportObject.Kind == CrystalDecisions.Shared.ReportObjectKind.FieldObject)
                        {
                            FieldObject reportField = reportObject as FieldObject;
                            reportField.ObjectFormat.HorizontalAlignment = totalingAlignment;
                            if (wideColumns)
                            {
                                groupFormula = "ToText("+groupFormula+")";
                                reportField.Left = totalRange;
                                reportField.Width = fieldWidth;
                                reportField.ObjectFormat.EnableCanGrow = false;
                            }
                        }
                    
                        this.SetTailoredReportFormula(formulaFieldName, this.CrystalFormulaString(groupFormula));

                        // The Total formula is set without touching any report object, so the
                        // alignment computed above is not applied to totals here.
                        formulaFieldName = "Total" + fieldNumber.ToString();
                        this.SetTailoredReportFormula(formulaFieldName, this.CrystalFormulaString(totalingFormula));
                        // Moves the next column's left edge one full column width to the right.
                        totalRange += fieldSize;
                        fieldNumber++;
                    }
                }
    

                // update release time
                this.SetTailoredReportFormula("ChangeTime", CrystalString(report.LastChangedTime.ToString()));

                // update general settings
                foreach (Section section in this.CrystalDocument.ReportDefinition.Sections)
                {
                    if (section.Name == "PageHeaderSection1" || section.Name == "PageHeaderSection3" || section.Name == "PageHeaderSection4")
                    {
                        section.SectionFormat.EnableSuppress = report.DisablePageHeader;
                    }
                    else if (section.Name == "GroupHeaderSection1")
                    {
                        section.SectionFormat.EnableSuppress = report.DisableGroupHeader;
                    }
                    else if (section.Name == "GroupFooterSection1")
                    {
                        section.SectionFormat.EnableSuppress = report.DisableGroupSeparator;
                    }
                    else if (section.Name == "GroupFooterSection3")
                    {
                        section.SectionFormat.EnableSuppress = report.DisableGroupFooter;
                        section.SectionFormat.EnableNewPageAfter = report.EnableGroupPageBreak;
                    }
                    else if (section.Name == "ReportFooterSection1")
                    {
                        section.SectionFormat.EnableSuppress = report.DisableTotaling;
                    }
                }

                foreach (Area area in this.CrystalDocument.ReportDefinition.Areas)
                {
                    if (area.Name == "DetailArea1")
                    {
                        // Detail rows are hidden for drill-down unless the report disables
                        // drill-down.
                        area.AreaFormat.EnableHideForDrillDown = !report.DisableDrillDown;
                        break;
                    }
                }

                // The global picture is shown only for global reports and the personal picture
                // only for the others, so when both objects exist exactly one of them is visible.
                ReportObject ro = this.CrystalDocument.ReportDefinition.ReportObjects["PictureGlobal"];
                if (ro != null && ro is PictureObject)
                {
                    ro.ObjectFormat.EnableSuppress = !report.Global;
                }

                ro = this.CrystalDocument.ReportDefinition.ReportObjects["PicturePersonal"];
                if (ro != null && ro is PictureObject)
                {
                    ro.ObjectFormat.EnableSuppress = report.Global;
                }

                // Picture1 to Picture5 are each shown only when the report's Media list contains
                // their pair. Picture1 needs call/campaign, Picture2 chat/incoming, Picture3
                // call/incoming, Picture4 call/outgoing and Picture5 email/incoming.
                ro = this.CrystalDocument.ReportDefinition.ReportObjects["Picture1"];
                if (ro != null && ro is PictureObject)
                {
                    ReportMedia media = report.Media.Find(m => m.Media == Media.call && m.Direction == Direction.campaign);
                    ro.ObjectFormat.EnableSuppress = media == null;
                }

                ro = this.CrystalDocument.ReportDefinition.ReportObjects["Picture2"];
                if (ro != null && ro is PictureObject)
                {
                    ReportMedia media = report.Media.Find(m => m.Media == Media.chat && m.Direction == Direction.incoming);
                    ro.ObjectFormat.EnableSuppress = media == null;
                }

                ro = this.CrystalDocument.ReportDefinition.ReportObjects["Picture3"];
                if (ro != null && ro is PictureObject)
                {
                    ReportMedia media = report.Media.Find(m => m.Media == Media.call && m.Direction == Direction.incoming);
                    ro.ObjectFormat.EnableSuppress = media == null;
                }

                ro = this.CrystalDocument.ReportDefinition.ReportObjects["Picture4"];
                if (ro != null && ro is PictureObject)
                {
                    ReportMedia media = report.Media.Find(m => m.Media == Media.call && m.Direction == Direction.outgoing);
                    ro.ObjectFormat.EnableSuppress = media == null;
                }

                ro = this.CrystalDocument.ReportDefinition.ReportObjects["Picture5"];
                if (ro != null && ro is PictureObject)
                {
                    ReportMedia media = report.Media.Find(m => m.Media == Media.email && m.Direction == Direction.incoming);
                    ro.ObjectFormat.EnableSuppress = media == null;
                }
            }
        }

        /// <summary>
        /// Finds the formula by its plain name, without braces or @, in the ReportClientDocument's
        /// formula fields, then uses that same index to pick from
        /// CrystalDocument.DataDefinition.FormulaFields. It returns null when the name is not
        /// found, which CheckFormula uses to skip the check.
        /// </summary>
        private FormulaFieldDefinition SetTailoredReportFormula(string fieldName, string formulaText)
        {
            FormulaFieldDefinition result = null;

            CrystalDecisions.ReportAppServer.DataDefModel.Fields formulaFields = this.CrystalDocument.ReportClientDocument.DataDefController.DataDefinition.FormulaFields;
            int fieldIndex = formulaFields.Find(fieldName, CrystalDecisions.ReportAppServer.DataDefModel.CrFieldDisplayNameTypeEnum.crFieldDisplayNameName, CrystalDecisions.ReportAppServer.DataDefModel.CeLocale.ceLocaleUserDefault);
            if (fieldIndex > -1)
            {
                result = this.CrystalDocument.DataDefinition.FormulaFields[fieldIndex];
                if (result != null)
                {
                    result.Text = formulaText;
                }
            }

            return result;
        }

        /// <summary>
        /// A null value gives an empty string with no quotes. For the value He said "hi", the
        /// result is "He said ""hi""" with the surrounding quotes.
        /// </summary>
        private string CrystalString(string fieldValue)
        {
            string fieldText = "";
            // The length is clamped to MaxFilterStringLength, but the second assignment below
            // overwrites that text with the whole value. A double quote in the value is doubled.
            int textLength = fieldValue == null ? 0 : fieldValue.Length;
            if (textLength > this.MaxFilterStringLength)
            {
                textLength = this.MaxFilterStringLength;
            }

            if (fieldValue != null)
            {
                fieldText = "\"" + fieldValue.Substring(0, textLength) + "\"";
            }


            if (fieldValue != null)
            {
                fieldText = "\"" + fieldValue.Replace("\"", "\"\"") + "\"";
            }

            return fieldText;
        }

        /// <summary>
        /// Replaces each {dbName} token of a collection term with its prefixed reference. Tokens
        /// that name no term are left as they are. For example, "{time_ready}+{x}" becomes
        /// "{StatRptDispatcher;1.time_ready}+{x}".
        /// </summary>
        private string CrystalFormulaString(string formulaText)
        {
            string result = formulaText;
            foreach (Term term in this.Report.StatCollection.Terms)
            {
                result = result.Replace("{" + term.DbName + "}", this.CrystalTermString(term));
            }
            return result;
        }

        /// <summary>
        /// Builds {StoredProcedureAffix.DbName}, so the result depends on the affix set by the
        /// Get*ReportObject method that ran last.
        /// </summary>
        private string CrystalTermString(Term term)
        {
            StringBuilder fieldValue = new StringBuilder();
            fieldValue.Append("{");
            fieldValue.Append(this.StoredProcedureAffix);
            fieldValue.Append(".");
            fieldValue.Append(term.DbName);
            fieldValue.Append("}");
            return fieldValue.ToString();
        }

        /// <summary>
        /// Builds the readable filter description. Each term whose DbName is in the collection
        /// becomes a bracketed piece followed by a space. If the text is longer than
        /// MaxFilterStringLength and maxValues is above 0, the method rebuilds itself with one
        /// fewer value allowed per term, sorting the filter again on each pass.
        /// </summary>
        private string BuildFilterString(int maxValues)
        {
            StringBuilder filterString = new StringBuilder();

            filterString.Append("");

            if (this.FilterSettings != null)
            {
                this.FilterSettings.Sort();
                foreach (FilterTerm filterTerm in this.FilterSettings.FilterTerms)
                {
                    Term term = this.Report.StatCollection.Terms.Find(t => t.DbName == filterTerm.Term.DbName);
                    if (term != null)
                    {
                        bool valueAdded = false;
                        if (filterTerm is FilterValuesTerm)
                        {
                            FilterValuesTerm ft = filterTerm as FilterValuesTerm;
                            if (ft.FilterValues.Count > 0)
                            {
                                valueAdded = false;
                                filterString.Append("[");
                                filterString.Append(ft.Term.GuiName);
                                filterString.Append("= ");
                                int count = 1;
                                foreach (string filterValue in ft.FilterValues)
                                {
                                    // The limit applies only once maxValues is at or below
                                    // MaxFilterValues. With values A, B, C and maxValues 2, the
                                    // piece is "[Name= A, B, ...] ". At maxValues 0 the piece
                                    // becomes "[Name= , ...] ", and no further shrinking happens.
                                    if (maxValues <= this.MaxFilterValues && count > maxValues)
                                    {
                                        filterString.Append(", ...");
                                        break;
                                    }
                                    if (valueAdded)
                                    {
                                        filterString.Append(", ");
                                    }
                                    filterString.Append(filterValue);
                                    count++;
                                    valueAdded = true;
                                }
                                filterString.Append("] ");
                            }
                        }
                        else
                        {
                            FilterIntervalTerm ft = filterTerm as FilterIntervalTerm;
                            // Interval descriptions are written only for integer and real terms,
                            // and other terms add nothing. Include with 5 and 10 gives "[Name=
                            // 5-10] ", lower only gives "[Name>= 5] ", and upper only gives
                            // "[Name<= 10] ". Exclude with both gives "[Name<>5-10] ".
                            if (ft.Term.TermDatatype == TermDataType.IntegerTerm || ft.Term.TermDatatype == TermDataType.RealTerm)
                            {
                                valueAdded = false;
                                filterString.Append("[");
                                filterString.Append(ft.Term.GuiName);
                                if (ft.Include)
                                {
                                    if (ft.LowerValue != "")
                                    {
                                        if (ft.UpperValue != "")
                                        {
                                            filterString.Append("= ");
                                        }
                                        else
                                        {
                                            filterString.Append(">= ");
                                        }
                                        filterString.Append(ft.LowerValue);
                                    }
                                    if (ft.LowerValue != "" && ft.UpperValue != "")
                                    {
                                        filterString.Append("-");
                                    }
                                    if (ft.UpperValue != "")
                                    {
                                        if (ft.LowerValue == "")
                                        {
                                            filterString.Append("<= ");
                                        }
                                        filterString.Append(ft.UpperValue);
                                    }
                                }
                                else if (!ft.Include)
                                {
                                    if (ft.LowerValue != "")
                                    {
                                        filterString.Append("<>");
                                        filterString.Append(ft.LowerValue);
                                    }
                                    if (ft.LowerValue != "" && ft.UpperValue != "")
                                    {
                                        filterString.Append("-");
                                    }
                                    if (ft.UpperValue != "")
                                    {
                                        if (ft.LowerValue == "")
                                        {
                                            filterString.Append("<>");
                                        }
                                        filterString.Append(ft.UpperValue);
                                    }
                                }
                                filterString.Append("] ");
                            }
                        }
                    }
                }
                // The rebuilt text replaces the whole over-long text, and the recursion carries on
                // until it fits or maxValues reaches 0.
                if (maxValues > 0 && filterString.Length > this.MaxFilterStringLength)
                {
                    filterString.Clear();
                    filterString.Append(this.BuildFilterString(maxValues - 1));
                }
            }
            
            return filterString.ToString();
        }

        /// <summary>
        /// Builds the record selection formula and the call parameter strings, then fills the named
        /// layout formulas. It must run after a Get*ReportObject method, because it uses
        /// StoredProcedureAffix through CrystalTermString and the Grouping text built there.
        /// </summary>
        private void SetReportParameters()
        {
            // The Current time unit sends an empty period both to @ReportPeriod and, through
            // PeriodParamValue, to every call.
            if (this.TimeUnit == DatabaseCache.TimeUnits.Current)
            {
                this.PeriodParamValue = "";
            }
            else
            {
                this.PeriodParamValue = this.TimePeriodString;
            }
            if (this.Report.StatCollection.HasLanguageParam)
            {
                this.LangParamValue = ReportUser.CurrentUser.LangName;
            }
            else
            {
                this.LangParamValue = "";
            }
            this.OrgAreaParamValue = "";
            this.AreaParamValue = "";
            this.ErrandParamValue = "";
            // Collects one clause per filter term. The clauses are joined with AND into the record
            // selection formula.
            StringBuilder filterString = new StringBuilder();

            // create filter strings
            bool termAdded = false;
            if (this.FilterSettings != null)
            {
                this.FilterSettings.Sort();
                foreach (FilterTerm filterTerm in this.FilterSettings.FilterTerms)
                {
                    Term term = this.Report.StatCollection.Terms.Find(t => t.DbName == filterTerm.Term.DbName);
                    if (term != null)
                    {
                        var argumentString = new StringBuilder();
                        var filterTermString = new StringBuilder();
                        bool termValueAdded = false;
                        if (filterTerm is FilterValuesTerm)
                        {
                            FilterValuesTerm ft = filterTerm as FilterValuesTerm;
                            if (ft.FilterValues.Count > 0)
                            {
                                termValueAdded = false;
                                // For a string term with values a"b and c~d, the clause becomes
                                // ({prefix.term} in ["a""b","c~d"]). The argument list becomes
                                // a"b~c\~d, joined with ~.
                                filterTermString.Append("(");
                                filterTermString.Append(CrystalTermString(ft.Term));
                                filterTermString.Append(" in [");
                                foreach (string filterValue in ft.FilterValues)
                                {
                                    if (termValueAdded)
                                    {
                                        argumentString.Append(@"~");
                                        filterTermString.Append(",");
                                    }

                                    StringBuilder buf = new StringBuilder(filterValue);

                                    // Backslashes are doubled before tildes are escaped. In the
                                    // other order, the backslash added in front of a tilde would
                                    // itself be doubled.
                                    buf.Replace(@"\",@"\\");
                                    buf.Replace(@"~",@"\~");

                                    argumentString.Append(buf.ToString());
                                    
                                    // Only string terms are quoted in the "in [...]" list, with
                                    // their double quotes doubled, so numeric and boolean values
                                    // must already be valid formula literals.
                                    bool addQuote = ft.Term.TermDatatype == TermDataType.StringTerm;
                                    if (addQuote)
                                    {
                                        filterTermString.Append("\"");
                                    }
                                    filterTermString.Append(addQuote ? filterValue.Replace("\"", "\"\"") : filterValue);
                                    if (addQuote)
                                    {
                                        filterTermString.Append("\"");
                                    }
                                    termValueAdded = true;
                                }
                                filterTermString.Append("])");
                            }
                        }
                        else
                        {
                            FilterIntervalTerm ft = filterTerm as FilterIntervalTerm;
                            if (ft.Term.TermDatatype == TermDataType.IntegerTerm || ft.Term.TermDatatype == TermDataType.RealTerm)
                            {
                                termValueAdded = false;
                                // Include 5 to 10 gives (({t}>=5) AND ({t}<=10)), and exclude
                                // gives (({t}<5) OR ({t}>10)). With only one bound there is a
                                // single comparison. The values are inserted without quotes, and
                                // no argument list is built, so argumentString stays empty for
                                // interval terms.
                                filterTermString.Append("((");
                                filterTermString.Append(CrystalTermString(ft.Term));
                                if (ft.Include)
                                {
                                    if (ft.LowerValue != "")
                                    {
                                        filterTermString.Append(">=");
                                        filterTermString.Append(ft.LowerValue);
                                    }
                                    if (ft.LowerValue != "" && ft.UpperValue != "")
                                    {
                                        filterTermString.Append(") AND (");
                                        filterTermString.Append(CrystalTermString(ft.Term));
                                    }
                                    if (ft.UpperValue != "")
                                    {
                                        filterTermString.Append("<=");
                                        filterTermString.Append(ft.UpperValue);
                                    }
                                }
                                else if (!ft.Include)
                                {
                                    if (ft.LowerValue != "")
                                    {
                                        filterTermString.Append("<");
                                        filterTermString.Append(ft.LowerValue);
                                    }
                                    if (ft.LowerValue != "" && ft.UpperValue != "")
                                    {
                                        filterTermString.Append(") OR (");
                                        filterTermString.Append(CrystalTermString(ft.Term));
                                    }
                                    if (ft.UpperValue != "")
                                    {
                                        filterTermString.Append(">");
                                        filterTermString.Append(ft.UpperValue);
                                    }
                                }
                                filterTermString.Append("))");
                            }
                        }

                        // to long arguments will cause errors
                        if (argumentString.Length > 8000)
                        {
                            argumentString.Clear();
                            argumentString.Append(" ");
                        }

                        // For org-area collections that have an area list parameter, the values go
                        // to AreaParamValue and the clause is dropped when the list is
                        // non-trivial. Otherwise only the first value becomes OrgAreaParamValue
                        // and the clause stays in the selection. A later org or sub-area term
                        // overwrites AreaParamValue.
                        if (filterTerm.Term.DbName == "org_gui_description")
                        {
                            if (this.OrgAreaReport)
                            {
                                if (this.Report.StatCollection.HasArealistParam)
                                {
                                    this.AreaParamValue = argumentString.ToString();
                                    if (argumentString.Length > 1)
                                    {
                                        filterTermString.Clear();
                                    }
                                }
                            }
                            else
                            {
                                // Only a values term with at least one value names the org area.
                                var orgValues = filterTerm as FilterValuesTerm;
                                if (orgValues != null && orgValues.FilterValues.Count > 0)
                                {
                                    this.OrgAreaParamValue = orgValues.FilterValues[0];
                                }
                            }
                        }
                        // A sub-area filter feeds AreaParamValue only for collections that are not
                        // org-area collections, and only when they take an area list.
                        if (filterTerm.Term.DbName == "subarea_gui_description" && !this.OrgAreaReport)
                        {
                            if (this.Report.StatCollection.HasArealistParam)
                            {
                                this.AreaParamValue = argumentString.ToString();
                                if (argumentString.Length > 1)
                                {
                                    filterTermString.Clear();
                                }
                            }
                        }
                        // A non-trivial errand list becomes the stored procedure argument and
                        // replaces the selection clause.
                        if (filterTerm.Term.DbName == "errand_desc" && this.Report.StatCollection.HasErrandlistParam)
                        {
                            this.ErrandParamValue = argumentString.ToString();
                            if (argumentString.Length > 1)
                            {
                                filterTermString.Clear();
                            }
                        }
                        // A clause is empty when a values term has no values, when an interval
                        // term is not numeric, or when the clause was cleared above. Empty clauses
                        // are skipped without adding a stray AND.
                        if (filterTermString.Length > 0)
                        {
                            if (termAdded)
                            {
                                filterString.Append(" AND ");
                            }
                            filterString.Append(filterTermString.ToString());
                            termAdded = true;
                        }
                    }
                }
            }
            // Becomes an empty formula when no clause was added.
            this.CrystalDocument.RecordSelectionFormula = filterString.ToString();

            // update parameters and formulas           
            foreach (FormulaFieldDefinition formulaField in this.CrystalDocument.DataDefinition.FormulaFields)
            {
                if (formulaField.FormulaName == "{@GroupFields}")
                {
                    formulaField.Text = this.Grouping.ToString();
                }
                else if (formulaField.FormulaName == "{@ReportPeriod}")
                {
                    formulaField.Text = this.CrystalString(this.PeriodParamValue);
                }
                else if (formulaField.FormulaName == "{@ReportCollection}")
                {
                    formulaField.Text = this.CrystalString(Report.StatCollection.GuiName + " [" + this.TimeUnit.GuiName + "]");
                }
                else if (formulaField.FormulaName == "{@ReportGrouping}" || formulaField.FormulaName == "{@Grouping}")
                {
                    formulaField.Text = this.CrystalString(this.GroupingTerms.ToString());
                }
                else if (formulaField.FormulaName == "{@ReportFilter}" || formulaField.FormulaName == "{@Filter}")
                {
                    // Starts one above MaxFilterValues, so the first pass lists every value and
                    // shrinking begins only when the text is too long.
                    formulaField.Text = this.CrystalString(this.BuildFilterString(this.MaxFilterValues + 1));
                }
                else if (formulaField.FormulaName == "{@ReportFilterName}" || formulaField.FormulaName == "{@FilterName}")
                {
                    if (this.FilterSettings != null)
                    {
                        // The filter name is written with a leading space and without going
                        // through CrystalString.
                        formulaField.Text = " " + this.FilterSettings.GuiName;
                    }
                }
                else if (formulaField.FormulaName == "{@ReportComment}" || formulaField.FormulaName == "{@Comment}")
                {
                    formulaField.Text = this.CrystalString(this.ReportComment);
                }
                // change header formula back to gui description
                else if (formulaField.FormulaName.Length >= 8 && formulaField.FormulaName.Substring(0, 7) == "{@Field")
                {
                    string term = formulaField.Text;
                    if (term != null && term != "")
                    {
                        term = term.Replace("\"","");
                        term = term.Replace("\r\n","");
                        Term stringTerm = DbPort.DbCache.AllTerms.Find(t => t.DbName == term);
                        if (stringTerm != null)
                        {
                            formulaField.Text = this.CrystalString(stringTerm.GuiName);
                        }
                    }
                }
            }

            // Sets the document's SummaryInfo report title through the ReportName setter.
            this.ReportName = Report.GuiName;
        }

        /// <summary>
        /// Makes one stored procedure call per entry of the period list and appends every row to a
        /// single DataTable. The first row of each result is a header. Only the first header of the
        /// whole load defines the columns, and the headers of later periods are skipped by the
        /// rowCount check.
        /// </summary>
        private void SetReportData()
        {
            Type fieldType;
            DataSet ds = new DataSet("StatRptDispatcher");
            DataTable dt = new DataTable("StatRptDispatcher");
            DataRow dr;
            List<string> periodList = this.TimePeriod.PeriodList();
            bool first = true;
            int rowCount = 0;
          
            foreach (string period in periodList)
            {
                // The procedure name, period, org area, area, errand and language are passed in
                // this order, with the same parameter values for every period.
                CallSpMsg sp = new CallSpMsg("StatRptDispatcherI", null, "splitFlatList");
                sp.Params.Add(new Literal(this.StoredProcedure));
                sp.Params.Add(new Literal(period));
                sp.Params.Add(new Literal(this.OrgAreaParamValue));
                sp.Params.Add(new Literal(this.AreaParamValue));
                sp.Params.Add(new Literal(this.ErrandParamValue));
                sp.Params.Add(new Literal(this.LangParamValue));

                SpChunkedResult result = DbPort.RunSp(sp) as SpChunkedResult;

                
                rowCount=0;

                foreach (MetaItem item in result.DataSet)
                {
                    ValueList row = (ValueList)item;
                    if (rowCount == 0)
                    {
                        if (first)
                        {
                            // set data table columns
                            foreach (VarValue value in row)
                            {
                                // Each header value is matched to a collection term by DbName.
                                // Boolean terms map to bool, integer to int, real to double, and
                                // everything else to string. A term limited to another time unit
                                // gets no column, and an unknown name still gets a string column
                                // plus an error log entry.
                                Term term = this.Report.StatCollection.Terms.Find(t => t.DbName == value.ToString());
                                if (term != null)
                                {
                                    if (term.TimeUnitRestriction == null || term.TimeUnitRestriction == TimeUnit)
                                    {
                                        if (term.TermDatatype == TermDataType.BooleanTerm)
                                        {
                                            fieldType = typeof(bool);
                                        }
                                        else if (term.TermDatatype == TermDataType.IntegerTerm)
                                        {
                                            fieldType = typeof(int);
                                        }
                                        else if (term.TermDatatype == TermDataType.RealTerm)
                                        {
                                            fieldType = typeof(double);
                                        }
                                        else
                                        {
                                            fieldType = typeof(string);
                                        }
                                        dt.Columns.Add(term.DbName, fieldType);
                                    }
                                }
                                else
                                {  // should be avoided ...
                                    fieldType = typeof(string);
                                    dt.Columns.Add(value.ToString(), fieldType);
                                    CGCommon.LogHandler.LogError(this,"SetReportData", "Unknown term [message]", value.ToString());
                                }
                            }
                            first = false;
                        }
                    }
                    else
                    {
                        // set data table values
                        dr = dt.NewRow();
                        // Values are placed by position and converted by the column type. A
                        // FormatException is logged with the raw value and thrown again, which
                        // stops the whole load.
                        for (int i = 0; i < row.Count; i++)
                        {
                            try
                            {
                                if (dt.Columns[i].DataType == typeof(bool))
                                {
                                    dr[i] = row[i].ToBool();
                                }
                                else if (dt.Columns[i].DataType == typeof(int))
                                {
                                    dr[i] = row[i].ToInt();
                                }
                                else if (dt.Columns[i].DataType == typeof(double))
                                {
                                    dr[i] = row[i].ToFloat();
                                }
                                else
                                {
                                    dr[i] = row[i].ToString();
                                }
                            }
                            catch (FormatException e)
                            {
                                 CGCommon.LogHandler.LogError(this,"SetReportData", "Format Exception [message, exception]", row[i].ToString(), e);
                		 
                                 throw e;
                            }
                        }
                        dt.Rows.Add(dr);
                    }
                    rowCount++;
                }
            }
            ds.Tables.Add(dt);
            // The DataSet and its table are both named StatRptDispatcher, and the document
            // receives them only after all periods have been read.
            this.CrystalDocument.SetDataSource(ds);
        }

        /// <summary>
        /// Writes DbCache.XmlSchema to SchemaFileName, overwriting any existing file. It then
        /// applies the same ADO.NET (XML) logon info, which names that file as server, data source
        /// and description, to every table of the document. SchemaFileName must already have been
        /// set by a read of ReportTempFile.
        /// </summary>
        private void SetReportDataConnection()
        {
            File.WriteAllText(SchemaFileName, DbPort.DbCache.XmlSchema);

            
            var attributes = new DbConnectionAttributes();
            attributes.Collection.Set("Data Source", SchemaFileName);

            TableLogOnInfo logOnInfo = new TableLogOnInfo();
            logOnInfo.ConnectionInfo.ServerName = SchemaFileName;
            logOnInfo.ConnectionInfo.DatabaseName = "StatRptDispatcherXsd";
            logOnInfo.ConnectionInfo.UserID = "";
            logOnInfo.ConnectionInfo.Password = "";

            logOnInfo.ConnectionInfo.Attributes.Collection.Clear();
            logOnInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2 { Name = "Database DLL", Value = "crdb_adoplus.dll" });
            logOnInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2 { Name = "QE_DatabaseName", Value = "StatRptDispatcherXsd" });
            logOnInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2 { Name = "QE_DatabaseType", Value = "ADO.NET (XML)" });
            logOnInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2 { Name = "QE_LogonProperties", Value = attributes });
            logOnInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2 { Name = "QE_ServerDescription", Value = SchemaFileName });

            logOnInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2 { Name = "QE_SQLDB", Value = false });
            logOnInfo.ConnectionInfo.Attributes.Collection.Add(new NameValuePair2 { Name = "SSO Enabled", Value = false });

            foreach (CrystalDecisions.CrystalReports.Engine.Table table in this.CrystalDocument.Database.Tables)
            {
                table.ApplyLogOnInfo(logOnInfo);
            }
        }

        /// <summary>
        /// The order matters. Loading the layout sets the prefix, connection and grouping,
        /// SetReportParameters needs those, and SetReportData reads the parameter values that
        /// SetReportParameters filled.
        /// </summary>
        private void InitializeDocument()
        {
            if (Report is StandardReport)
            {
                this.GetStandardReportObject();
            }
            else
            {
                this.GetTailoredReportObject(true);
            }
            this.SetReportParameters();
            this.SetReportData();
        }

        /// <summary>
        /// Hides the control, checks that a report and a file name are set, maps the format, and
        /// then loads and exports the document. For record, Excel, Excel workbook and XML exports
        /// of tailored reports, WideColumns on the Report object itself and NumericFormatting are
        /// switched off before InitializeDocument, so the column code and CodeGenerator see the
        /// plain form. Both changes persist after the call.
        /// </summary>
        public void ExportReport()
        {
            this.Visibility = Visibility.Hidden;
            if (this.Report != null)
            {
                if (this.ReportExportFile != "")
                {
                    CrystalDecisions.Shared.ExportOptions exportOptions = new CrystalDecisions.Shared.ExportOptions();
                    CrystalDecisions.Shared.DiskFileDestinationOptions diskFileDestinationOptions = CrystalDecisions.Shared.ExportOptions.CreateDiskFileDestinationOptions();
                    ExportFormatType exportFormat;
	                switch (ReportFormat) {
		                case ReportExportFormat.doc: 
                            exportFormat = ExportFormatType.WordForWindows;
                            break;
		                case ReportExportFormat.htm: 
                            exportFormat = ExportFormatType.HTML40;
                            // HTML export takes a base folder and a file name separately through
                            // HTMLFormatOptions, alongside the disk destination set below.
                            HTMLFormatOptions options = new HTMLFormatOptions();
                            options.HTMLBaseFolderName = this.ReportExportDir;
                            options.HTMLFileName = this.ReportExportFile;
                            exportOptions.ExportFormatOptions = options;
                            break;
		                case ReportExportFormat.pdf:
                            exportFormat = ExportFormatType.PortableDocFormat;
                            break;
                        case ReportExportFormat.rec:
                            exportFormat = ExportFormatType.ExcelRecord;
                            if (this.Report is TailoredReport)
                            {
                                ((this.Report as TailoredReport)).WideColumns = false;
                                this.NumericFormatting = false;
                            }
                            break;
		                case ReportExportFormat.rtf:
                            exportFormat = ExportFormatType.RichText;
                            break;
                        case ReportExportFormat.tab:
                            exportFormat = ExportFormatType.TabSeperatedText;
                            break;
		                case ReportExportFormat.txt:
                            exportFormat = ExportFormatType.Text;
                            break;
		                case ReportExportFormat.xls:
                            exportFormat = ExportFormatType.Excel;
                            if (this.Report is TailoredReport)
                            {
                                ((this.Report as TailoredReport)).WideColumns = false;
                                this.NumericFormatting = false;
                            }
                            break;
                        case ReportExportFormat.xlsx:
                            exportFormat = ExportFormatType.ExcelWorkbook;
                            if (this.Report is TailoredReport)
                            {
                                ((this.Report as TailoredReport)).WideColumns = false;
                                this.NumericFormatting = false;
                            }
                            break;
                        case ReportExportFormat.xml:
                            exportFormat = ExportFormatType.Xml;
                            if (this.Report is TailoredReport)
                            {
                                ((this.Report as TailoredReport)).WideColumns = false;
                                this.NumericFormatting = false;
                            }
                            break;
                        default:
                            exportFormat = ExportFormatType.CrystalReport;
                            break;
	                }
                    exportOptions.ExportFormatType = exportFormat;
                    exportOptions.ExportDestinationType = ExportDestinationType.DiskFile;
                    // The directory and file are concatenated directly, so ReportExportDir needs a
                    // trailing separator. For example, "C:\out\" + "r.pdf" gives "C:\out\r.pdf".
                    diskFileDestinationOptions.DiskFileName = ReportExportDir + ReportExportFile;
                    exportOptions.ExportDestinationOptions = diskFileDestinationOptions;
                    this.InitializeDocument();
                    this.CrystalDocument.Export(exportOptions);
                }
                else
                {
                    throw new Exception("No export filename set");
                }
            }
            else
            {
                throw new Exception("No report set");
            }
        }

        /// <summary>
        /// With a Report set, the method loads everything and marks the files as temporary. Without
        /// one, it shows the document as already loaded, for example from a FileName the caller
        /// set, and clears TemporaryFile so ShutDown keeps that file. It returns false and leaves
        /// the viewer untouched when there are no records.
        /// </summary>
        public bool ShowReport()
        {
            if (this.Report != null)
            {
                this.InitializeDocument();
                this.TemporaryFile = true;
            }
            else
            {
                this.TemporaryFile = false;
            }

            bool result = this.CrystalDocument.HasRecords;

            if (result)
            {
                this.crystalReportsViewer.ViewerCore.ReportSource = this.CrystalDocument;
                this.crystalReportsViewer.Focus();
            }

            return result;
        }

        public bool ValidateReport()
        {
            bool result = false;
            try
            {
                foreach (FormulaFieldDefinition formulaField in this.CrystalDocument.DataDefinition.FormulaFields)
                {
                    if (formulaField.FormulaName == "{@ReportCollection}")
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// For tailored reports, loads the layout and helper formulas without column formulas or
        /// data, which CheckFormula needs first. For standard reports it does nothing.
        /// </summary>
        public void CheckFormulaInit()
        {
            if (this.Report is TailoredReport)
            {
                this.GetTailoredReportObject(false);
            }
        }

        /// <summary>
        /// The formula type picks the first column's formula: Total1 for summary, Sum1 for
        /// grouping, and Data1 otherwise. The translated text overwrites that formula in the loaded
        /// document and is then checked. When the layout lacks the field, the method returns false
        /// with an empty error. Otherwise CheckFormulaError holds the checker's message or an
        /// exception message, with null turned into "".
        /// </summary>
        public bool CheckFormula(string formulaText, FormulaType formulaType)
        {
            bool result = false;
            string errorText = "";
            this.CheckFormulaError = errorText;
            string formulaFieldName;
            switch (formulaType)
            {
                case FormulaType.Summary:
                    formulaFieldName = "Total1";
                    break;
                case FormulaType.Grouping:
                    formulaFieldName = "Sum1";
                    break;
                default:
                    formulaFieldName = "Data1";
                    break;
            }

            FormulaFieldDefinition formulaFieldDefinition = this.SetTailoredReportFormula(formulaFieldName, this.CrystalFormulaString(formulaText));
            if (formulaFieldDefinition != null)
            {
                try
                {
                    result = formulaFieldDefinition.Check(ref errorText);
                }
                catch (Exception ex)
                {
                    errorText = ex.Message;
                }
            }

            this.CheckFormulaError = (errorText == null ? "" : errorText);

            return result;
        } 

        public string CheckFormulaError { get; set; }

        /// <summary>
        /// Has the RoutedEventHandler signature, so it can be attached to an unload event. The
        /// document is always closed and disposed, while the .rpt and .xsd files are deleted only
        /// when FileName is set and TemporaryFile is true.
        /// </summary>
        public void ShutDown(object sender, RoutedEventArgs e)
        {
            this.CrystalDocument.Close();
            this.CrystalDocument.Dispose();
            if (FileName != null && TemporaryFile)
            {
                File.Delete(FileName);
                File.Delete(SchemaFileName);
            }
        }
    }
}
