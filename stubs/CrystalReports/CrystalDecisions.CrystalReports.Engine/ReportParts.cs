// Stand-in for Crystal Reports (CrystalDecisions.CrystalReports.Engine): the parts of a report
// document (sections, areas, report objects, formula fields, groups, tables). Each keeps what the
// layout file gave it and what the code sets on it.
using System;
using System.Collections.Generic;

using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
  public class SummaryInfo
  {
    public string ReportTitle { get; set; }
  }

  public class ReportDefinition
  {
    public ReportDefinition() {
      Sections = new Sections();
      Areas = new Areas();
      ReportObjects = new ReportObjects();
    }
    public Sections Sections { get; private set; }
    public Areas Areas { get; private set; }
    public ReportObjects ReportObjects { get; private set; }
  }

  public class Sections : List<Section> { }

  public class Areas : List<Area> { }

  public class SectionFormat
  {
    public bool EnableSuppress { get; set; }
    public bool EnableNewPageAfter { get; set; }
  }

  public class Section
  {
    public Section(string name, bool suppress, bool newPageAfter) {
      Name = name;
      SectionFormat = new SectionFormat { EnableSuppress = suppress, EnableNewPageAfter = newPageAfter };
    }
    public string Name { get; private set; }
    public SectionFormat SectionFormat { get; private set; }
  }

  public class AreaFormat
  {
    public bool EnableHideForDrillDown { get; set; }
  }

  public class Area
  {
    public Area(string name, bool hideForDrillDown) {
      Name = name;
      AreaFormat = new AreaFormat { EnableHideForDrillDown = hideForDrillDown };
    }
    public string Name { get; private set; }
    public AreaFormat AreaFormat { get; private set; }
  }

  /// <summary>
  /// The indexer gives null for a name the layout does not have.
  /// </summary>
  public class ReportObjects : List<ReportObject>
  {
    public ReportObject this[string name] {
      get { return Find(o => o.Name == name); }
    }
  }

  public class ObjectFormat
  {
    public bool EnableSuppress { get; set; }
    public bool EnableCanGrow { get; set; }
    public Alignment HorizontalAlignment { get; set; }
  }

  public abstract class ReportObject
  {
    protected ReportObject(string name) {
      Name = name;
      ObjectFormat = new ObjectFormat();
    }
    public string Name { get; private set; }
    public abstract ReportObjectKind Kind { get; }
    public ObjectFormat ObjectFormat { get; private set; }
  }

  public class FieldObject : ReportObject
  {
    public FieldObject(string name) : base(name) { }
    public override ReportObjectKind Kind {
      get { return ReportObjectKind.FieldObject; }
    }
    public int Left { get; set; }
    public int Width { get; set; }
  }

  public class PictureObject : ReportObject
  {
    public PictureObject(string name) : base(name) { }
    public override ReportObjectKind Kind {
      get { return ReportObjectKind.PictureObject; }
    }
  }

  public class DataDefinition
  {
    public DataDefinition() {
      FormulaFields = new FormulaFieldDefinitions();
      Groups = new Groups();
    }
    public FormulaFieldDefinitions FormulaFields { get; private set; }
    public Groups Groups { get; private set; }
  }

  public class FormulaFieldDefinitions : List<FormulaFieldDefinition> { }

  public class Groups : List<Group> { }

  public class Group
  {
    public Group(FieldDefinition conditionField) {
      ConditionField = conditionField;
    }
    public FieldDefinition ConditionField { get; private set; }
  }

  public class FieldDefinition
  {
    public FieldDefinition(string name) {
      Name = name;
    }
    public string Name { get; private set; }
  }

  public class FormulaFieldDefinition : FieldDefinition
  {
    private readonly ReportDocument document;

    public FormulaFieldDefinition(ReportDocument document, string name, string text) : base(name) {
      this.document = document;
      Text = text;
    }

    /// <summary>
    /// The name as formulas refer to it, e.g. "{@Heading1}".
    /// </summary>
    public string FormulaName {
      get { return "{@" + Name + "}"; }
    }

    public string Text { get; set; }

    /// <summary>
    /// Checks the text's syntax as far as a reader of formulas can without evaluating them:
    /// strings closed, brackets balanced, and every {field} either a formula of this document
    /// ({@name}) or a column of one of its tables ({table.column}). errorText tells the first fault.
    /// </summary>
    public bool Check(ref string errorText) {
      // Crystal's own Check runs the text through its formula compiler, so unknown functions,
      // operators or wrong types fail there; this stub only scans quotes, braces and round or
      // square brackets, so a text that passes here can still fail in Crystal.
      Stack<char> open = new Stack<char>();
      string text = Text ?? "";
      for(int i = 0; i < text.Length; i++) {
        char c = text[i];
        if(c == '"' || c == '\'') {
          int end = text.IndexOf(c, i + 1);
          if(end < 0) {
            errorText = "The string is missing its closing quote.";
            return false;
          }
          i = end;
        }
        else if(c == '{') {
          int end = text.IndexOf('}', i + 1);
          if(end < 0) {
            errorText = "The field name is missing its closing brace.";
            return false;
          }
          string field = text.Substring(i + 1, end - i - 1);
          if(!IsKnownField(field)) {
            errorText = "The field name {" + field + "} is not known.";
            return false;
          }
          i = end;
        }
        else if(c == '(' || c == '[') {
          open.Push(c);
        }
        else if(c == ')' || c == ']') {
          if(open.Count == 0 || open.Pop() != (c == ')' ? '(' : '[')) {
            errorText = "The '" + c + "' has no matching opening bracket.";
            return false;
          }
        }
      }
      if(open.Count > 0) {
        errorText = "The '" + open.Peek() + "' is not closed.";
        return false;
      }
      errorText = "";
      return true;
    }

    private bool IsKnownField(string field) {
      if(field.StartsWith("@")) {
        return document.DataDefinition.FormulaFields.Exists(f => string.Equals(f.Name, field.Substring(1), StringComparison.OrdinalIgnoreCase));
      }
      // Only the part before the last dot is matched against table names, ignoring case; the
      // column after it is never looked up, so {t.x} passes here whenever a table t exists, while
      // Crystal reports an unknown column as an unknown field.
      int dot = field.LastIndexOf('.');
      return dot > 0 && dot < field.Length - 1 &&
        document.Database.Tables.Exists(t => string.Equals(t.Name, field.Substring(0, dot), StringComparison.OrdinalIgnoreCase));
    }
  }

  public class Database
  {
    public Database() {
      Tables = new Tables();
    }
    public Tables Tables { get; private set; }
  }

  public class Tables : List<Table> { }

  public class Table
  {
    public Table(string name) {
      Name = name;
    }
    public string Name { get; private set; }
    public TableLogOnInfo LogOnInfo { get; private set; }

    public void ApplyLogOnInfo(TableLogOnInfo logOnInfo) {
      // The stub only keeps the object in LogOnInfo, while Crystal sets the table's connection
      // with it.
      LogOnInfo = logOnInfo;
    }
  }
}
