/*
 * Turns a Crystal Reports file into a TailoredReport, turns a text file into a NamedFilter, and
 * primes the report engine once. CustomReport reads the report's section flags, sorts its formula
 * fields by name, matches its first table to a statistics collection, and builds one formula per
 * non-empty heading. CustomFilter takes a stored procedure name from the first line and pairs each
 * later line with a procedure column by position. Both keep their input and results in static
 * properties, so FileName must be set before Parse, and concurrent parses share state. Failures
 * raise each class's own ParseException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

using BriraTor.ReportLib;
using BriraTor.CGCommon;
using BriraTor.ReportEngine;

namespace BriraTor.StatTools
{

  public class CustomFormula
  {
    public string FormulaName { get; set; }
    public string FormulaText { get; set; }
  }

  public static class CustomReport
  {
    public static ReportDocument CrystalDocument { get; set; }
    public static string ReportTitle {
      get { return CrystalDocument.SummaryInfo.ReportTitle; }
    }
    public static TailoredReport Report { get; set; }
    public static string FileName { get; set; }
    public static string UserName { get; set; }
    private static List<CustomFormula> HeaderList { get; set; }
    private static List<CustomFormula> DetailList { get; set; }
    private static List<CustomFormula> GroupingList { get; set; }
    private static List<CustomFormula> TotalingList { get; set; }
    private static List<CustomFormula> FieldList { get; set; }
    private static List<CustomFormula> FormulaList { get; set; }
    private static List<CustomFormula> GroupFieldsList { get; set; }
    /// <summary>
    /// Drops the last two characters of the first table's name, so a table named "SpX;1" gives
    /// "SpX". CrystalDocument must already be loaded.
    /// </summary>
    private static string StoredProcedure {
      get {
        string tableName = CrystalDocument.Database.Tables[0].Name;
        return tableName.Remove(tableName.Length - 2);
      }
    }
    /// <summary>
    /// Keeps the full lowercased table name plus a dot, so "SpX;1" gives "spx;1.". This is the
    /// prefix that gets stripped from field references in the formula text.
    /// </summary>
    private static string StoredProcedureAffix {
      get {
        return CrystalDocument.Database.Tables[0].Name.ToLower() + ".";
      }
    }

    /// <summary>
    /// The lists are created once and reused. Parse clears them at the start of every run.
    /// </summary>
    static CustomReport() {
      HeaderList = new List<CustomFormula>();
      DetailList = new List<CustomFormula>();
      GroupingList = new List<CustomFormula>();
      TotalingList = new List<CustomFormula>();
      FieldList = new List<CustomFormula>();
      FormulaList = new List<CustomFormula>();
      GroupFieldsList = new List<CustomFormula>();
    }

    /// <summary>
    /// The exception message is the status name, and InfoString carries the readable text.
    /// </summary>
    public class ParseException : Exception
    {
      public string InfoString { get; set; }
      public ParseReturnStatus ReturnStatus { get; set; }

      public ParseException(string str, ParseReturnStatus ret)
        : base(ret.ToString()) {
        InfoString = str;
        ReturnStatus = ret;
      }
    }

    public enum ParseReturnStatus
    {
      ok,
      otherError,
      noFileNameSet,
      notAReport,
      notACustomReport,
      incorrectStatCollection,
      incorrectFormulas,
      incorrectGrouping,
      incorrectTerm,
    }

    /// <summary>
    /// The lists are cleared first so entries from an earlier parse cannot leak in. Report is
    /// replaced before any check, so after a ParseException it holds a partly filled object.
    /// </summary>
    public static void Parse() {
      HeaderList.Clear();
      DetailList.Clear();
      GroupingList.Clear();
      TotalingList.Clear();
      FieldList.Clear();
      FormulaList.Clear();
      GroupFieldsList.Clear();

      Report = new TailoredReport();
      // Only null is caught here. Any other bad name fails while the document loads.
      if(FileName == null) {
        throw new ParseException("No filename supplied", ParseReturnStatus.noFileNameSet);
      }
      CrystalDocument = new ReportDocument();
      // Any exception raised while loading the file is reported as notAReport.
      try {
        CrystalDocument.FileName = FileName;
      }
      catch(Exception) {
        throw new ParseException("Not a valid Crystal Reports file", ParseReturnStatus.notAReport);
      }
      Report.Builtin = false;
      Report.CreateTime = DateTime.Now;
      Report.CreatorAgentName = UserName;
      Report.Global = false;
      Report.GuiName = Path.GetFileNameWithoutExtension(FileName);
      Report.InfoText = "";
      // Takes the first cached layout of the columns type with subtype "A4L", or null if there is
      // none.
      Report.Layout = DbPort.DbCache.AllTailoredLayouts.Find(l =>
        l.LayoutType == LayoutType.columns && l.LayoutSubType == "A4L");
      Report.Published = false;
      Report.WideColumns = false;
      bool groupingNeeded = false;

      Report.DisablePageHeader = false;
      // Only these four named sections are read. For a missing section the flag keeps whatever
      // value TailoredReport starts with.
      foreach(Section s in CrystalDocument.ReportDefinition.Sections) {
        if(s.Name == "GroupHeaderSection1") {
          Report.DisableGroupHeader = s.SectionFormat.EnableSuppress;
        }
        else if(s.Name == "GroupFooterSection1") {
          Report.DisableGroupSeparator = s.SectionFormat.EnableSuppress;
        }
        else if(s.Name == "GroupFooterSection2") {
          Report.DisableGroupFooter = s.SectionFormat.EnableSuppress;
          Report.EnableGroupPageBreak = s.SectionFormat.EnableNewPageAfter;
        }
        else if(s.Name == "ReportFooterSection1") {
          Report.DisableTotaling = s.SectionFormat.EnableSuppress;
        }
      }
      foreach(Area a in CrystalDocument.ReportDefinition.Areas) {
        if(a.Name == "DetailArea1") {
          // The flag is inverted: drill-down counts as disabled when the detail area is not hidden
          // for drill-down.
          Report.DisableDrillDown = !a.AreaFormat.EnableHideForDrillDown;
          break;
        }
      }

      // Takes only the first group whose condition field is not GroupFields. Because that fills
      // GroupFieldsList, the GroupFields formula below is then ignored.
      foreach(Group g in CrystalDocument.DataDefinition.Groups) {
        if(g.ConditionField.Name != "GroupFields") {
          groupingNeeded = true;
          CustomFormula groupfield = new CustomFormula();
          groupfield.FormulaName = "";
          groupfield.FormulaText = g.ConditionField.Name;
          GroupFieldsList.Add(groupfield);
          break;
        }
      }

      foreach(FormulaFieldDefinition f in CrystalDocument.DataDefinition.FormulaFields) {
        CustomFormula cf = new CustomFormula();
        cf.FormulaName = f.Name;
        cf.FormulaText = f.Text;
        if(cf.FormulaText == null) cf.FormulaText = "";
        // The length test plus the prefix test means an exact match on "GroupFields". Example:
        // "totext({SpX;1.Region}) + space(1) + totext({SpX;1.Site})" is lowercased and stripped to
        // "totext(region) + space(1) + totext(site)". It is then split on '+'. Each piece loses
        // "totext(" and outer spaces, "space(1)" is skipped, and the last character, the closing
        // parenthesis, is dropped, which yields "region" and "site".
        if(cf.FormulaName.Length == 11 && cf.FormulaName.Substring(0, 11) == "GroupFields") {
          if(GroupFieldsList.Count == 0) {
            string groupNom = cf.FormulaText.ToLower();
            groupNom = groupNom.Replace("{"+StoredProcedureAffix, "");
            groupNom = groupNom.Replace("}", "");
            string[] groupingArr = groupNom.Split('+');
            foreach(string ga in groupingArr) {
              CustomFormula groupfield = new CustomFormula();
              groupfield.FormulaName = "";
              groupfield.FormulaText = ga.Replace("totext(", "");
              groupfield.FormulaText = groupfield.FormulaText.TrimStart();
              groupfield.FormulaText = groupfield.FormulaText.TrimEnd();
              if(groupfield.FormulaText != "space(1)") {
                groupfield.FormulaText = groupfield.FormulaText.Remove(groupfield.FormulaText.Length - 1);
                GroupFieldsList.Add(groupfield);
              }
            }
          }
        }
        else if(cf.FormulaName.Length >= 8 && cf.FormulaName.Length <= 9 && cf.FormulaName.Substring(0, 7) == "Heading") {
          // Double quotes are removed, so a string literal becomes its plain caption text.
          string rf = cf.FormulaText.Replace("\"", "");
          cf.FormulaText = rf;
          HeaderList.Add(cf);
        }
        else if(cf.FormulaName.Length >= 5 && cf.FormulaName.Length <= 6 && cf.FormulaName.Substring(0, 4) == "Data") {
          // Lowercasing before removing the affix makes the match case-insensitive, so
          // "{SpX;1.Calls}" becomes "{calls}".
          string rf = cf.FormulaText.ToLower();
          cf.FormulaText = rf.Replace(StoredProcedureAffix, "");
          DetailList.Add(cf);
        }
        else if(cf.FormulaName.Length >= 4 && cf.FormulaName.Length <= 5 && cf.FormulaName.Substring(0, 3) == "Sum") {
          string rf = cf.FormulaText.ToLower();
          cf.FormulaText = rf.Replace(StoredProcedureAffix, "");
          GroupingList.Add(cf);
        }
        else if(cf.FormulaName.Length >= 6 && cf.FormulaName.Length <= 7 && cf.FormulaName.Substring(0, 5) == "Total") {
          string rf = cf.FormulaText.ToLower();
          cf.FormulaText = rf.Replace(StoredProcedureAffix, "");
          TotalingList.Add(cf);
        }
        else if(cf.FormulaName.Length >= 6 && cf.FormulaName.Substring(0, 5) == "Field") {
          FieldList.Add(cf);
        }
        else {
          FormulaList.Add(cf);
        }
      }
      // A file with no Heading formulas is treated as an ordinary report and not a customized one.
      if(HeaderList.Count == 0) {
        throw new ParseException("Not a customized report", ParseReturnStatus.notACustomReport);
      }
      //find matching statistics collection
      Report.StatCollection = null;
      // Uses the first collection that has any unit whose stored procedure name matches, ignoring
      // case. Media and TimeUnit come from that collection and unit.
      foreach(StatCollection sc in DbPort.DbCache.AllCollections) {
        foreach(StatCollectionUnit unit in sc.Units) {
          if(unit.SpName.ToLower() == StoredProcedure.ToLower()) {
            Report.StatCollection = sc;
            Report.Media = sc.Media;
            Report.TimeUnit = unit.TimeUnit;
            break;
          }
        }
        if(Report.StatCollection != null) break;
      }
      if(Report.StatCollection == null) {
        throw new ParseException("Not a valid stat collection", ParseReturnStatus.incorrectStatCollection);
      }
      // find grouping expressions
      foreach(CustomFormula curFormula in GroupFieldsList) {
        // Each grouping field must equal a term's DbName exactly. A single unmatched field rejects
        // the whole report.
        Term term = Report.StatCollection.Terms.Find(t => t.DbName == curFormula.FormulaText);
        if(term != null) {
          Report.Groupings.Add(term);
        }
        else {
          throw new ParseException("Not a valid group expression", ParseReturnStatus.incorrectGrouping);
        }
      }
      // create the report formulas
      bool validFormula = false;
      // Heading i is paired with Data i, Sum i and Total i by position, so those lists must be at
      // least as long as HeaderList. Headings with empty text are skipped.
      for(int i = 0; i < HeaderList.Count; i++) {
        if(HeaderList[i].FormulaText != "") {
          // When grouping comes from a report group, Report.Groupings[0] is sure to exist because
          // that group added exactly one field, which either matched a term or threw. Its DbName
          // in the sum formula is rewritten to "@groupfields".
          if(groupingNeeded == true) {
            string replacedText = GroupingList[i].FormulaText;
            GroupingList[i].FormulaText = replacedText.Replace(Report.Groupings[0].DbName, "@groupfields");
          }
          TailoredReportComplexFormula formula
                    = new TailoredReportComplexFormula(HeaderList[i].FormulaText, DetailList[i].FormulaText,
                                                     GroupingList[i].FormulaText, TotalingList[i].FormulaText,
                                                     Report.StatCollection);
          // An invalid term in the data, group or totaling formula fails the whole parse. The
          // heading text is not checked.
          if(formula.tokenizedDataFormula.HasInvalidTerm ||
              formula.tokenizedGroupFormula.HasInvalidTerm ||
              formula.tokenizedTotalingFormula.HasInvalidTerm) {
            throw new ParseException("Formula contains invalid term(s)", ParseReturnStatus.incorrectTerm);
          }
          Report.Formulas.Add(formula);
          validFormula = true;
        }
      }
      // At least one heading with text must have produced a formula.
      if(!validFormula) {
        throw new ParseException("No valid formulas", ParseReturnStatus.incorrectFormulas);
      }
    }
  }

  public static class CustomFilter
  {
    public static string FileName { get; set; }
    public static NamedFilter Filter { get; set; }
    private static List<string> ValueList { get; set; }
    private static string StoredProcedureAffix { get; set; }
    /// <summary>
    /// Drops the last two characters of the file's first line, so "SpX;1" gives "SpX". This is read
    /// only after the empty-line check in Parse.
    /// </summary>
    private static string StoredProcedure {
      get {
        string tableName = StoredProcedureAffix;
        return tableName.Remove(tableName.Length - 2);
      }
    }
    /// <summary>
    /// Set when a value line lines up with an integer column. Those values are left out of the
    /// filter.
    /// </summary>
    public static bool NumericTermIgnored { get; set; }

    static CustomFilter() {
      ValueList = new List<string>();
    }

    public class ParseException : Exception
    {
      public string InfoString { get; set; }
      public ParseReturnStatus ReturnStatus { get; set; }

      public ParseException(string str, ParseReturnStatus ret)
        : base(ret.ToString()) {
        InfoString = str;
        ReturnStatus = ret;
      }
    }

    public enum ParseReturnStatus
    {
      ok,
      otherError,
      noStoredProcedure,
      incorrectStoredProcedure,
      noFilterValues,
    }

    /// <summary>
    /// The rows counter only marks the first line. After that it stays at 2, and every later line
    /// goes to ValueList.
    /// </summary>
    public static void Parse() {
      NumericTermIgnored = false;
      ValueList.Clear();
      Filter = new NamedFilter();
      Filter.GuiName = Path.GetFileNameWithoutExtension(FileName);
      int rows = 1;
      StoredProcedureAffix = "";
      // The file is read with the Windows-1252 code page.
      string[] textNotes = File.ReadAllLines(FileName, Encoding.GetEncoding(1252));
      foreach(string row in textNotes) {
        if(rows == 1) {
          StoredProcedureAffix = row;
          rows++;
        }
        else if(rows > 1) {
          // Lines are trimmed but blank ones are kept as "", so that each line stays aligned with
          // its column.
          ValueList.Add(row.Trim());
        }
      }
      // An empty first line means there is no stored procedure name.
      if(StoredProcedureAffix == "") {
        throw new ParseException("No stored procedure found", ParseReturnStatus.noStoredProcedure);
      }
      bool found = false;
      foreach(StatCollection sc in DbPort.DbCache.AllCollections) {
        foreach(StatCollectionUnit unit in sc.Units) {
          if(unit.SpName.ToLower() == StoredProcedure.ToLower()) {
            found = true;
            break;
          }
        }
        if(found) break;
      }
      if(!found) {
        throw new ParseException("Incorrect stored procedure", ParseReturnStatus.incorrectStoredProcedure);
      }
      if(ValueList.Count == 0) {
        throw new ParseException("No filter values", ParseReturnStatus.noFilterValues);
      }
      // The rows counter is reused as an index, so column n pairs with line n+2 of the file.
      // Columns beyond the number of value lines, and blank lines, are skipped.
      LegacyStoredProc storedProc = DbPort.ReportLegacyGetStoredProcColumns(StoredProcedure);
      rows = 0;
      foreach(Term term in storedProc.terms) {
        if((rows < ValueList.Count) && (ValueList[rows] != "")) {
          if(term.TermDatatype == TermDataType.IntegerTerm) {
            NumericTermIgnored = true;
          }
          else {
            FilterValuesTerm filterValuesTerm = new FilterValuesTerm();
            filterValuesTerm.Term = term;
            // The first and last characters are stripped, double quotes are removed, and the rest
            // is split on commas. For example, ("North","South") becomes North,South and then the
            // two values North and South. The values are not trimmed, so text after a ", " keeps
            // its leading space.
            ValueList[rows] = ValueList[rows].Remove(0, 1);
            ValueList[rows] = ValueList[rows].Remove(ValueList[rows].Length - 1);
            string removedquote = ValueList[rows].Replace("\"", "");
            string[] values = removedquote.Split(',');
            foreach(string value in values) {
              filterValuesTerm.FilterValues.Add(value);
            }
            Filter.FilterTerms.Add(filterValuesTerm);
          }
        }
        rows++;
      }
      // Fails when every non-blank line fell on an integer column.
      if(Filter.FilterTerms.Count == 0) {
        throw new ParseException("No filter values", ParseReturnStatus.noFilterValues);
      }
    }
  }
  public static class Utilities
  {
    /// <summary>
    /// The static flag makes the setup run only for the first report passed in. Later calls do
    /// nothing, whatever report they pass.
    /// </summary>
    private static bool initialized = false;
    public static void InitCrystalReports(TailoredReport report) {
      if(!initialized) {
        // A temporary control is given the report and its time unit, and its formulas are
        // initialized. If that leaves a file name set, the report file and schema file are then
        // deleted. The flag is set before the deletion, so a failed delete does not lead to
        // another attempt.
        CrystalControl cc = new CrystalControl();
        cc.ReportParameters.TimeUnit = report.TimeUnit;
        cc.Report = report;
        cc.CheckFormulaInit();
        initialized = true;
        if(cc.FileName != "") {
          File.Delete(cc.FileName);
          File.Delete(cc.SchemaFileName);
        }
      }
    }
  }
}
