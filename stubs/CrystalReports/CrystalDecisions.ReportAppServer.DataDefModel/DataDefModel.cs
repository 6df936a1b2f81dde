// Stand-in for Crystal Reports (CrystalDecisions.ReportAppServer.DataDefModel): the report client
// document's view of a report's formula fields, as BriraTor's ReportEngine looks a formula up by
// name. The client document classes, which the real product keeps in the ClientDoc and
// Controllers assemblies, live here too, because the code only reaches them through properties.
using System.Collections.Generic;

namespace CrystalDecisions.ReportAppServer.DataDefModel
{
  public enum CrFieldDisplayNameTypeEnum
  {
    crFieldDisplayNameName
  }

  public enum CeLocale
  {
    ceLocaleUserDefault
  }

  /// <summary>
  /// The names of a document's formula fields, in the document's order.
  /// </summary>
  public class Fields
  {
    private readonly List<string> names;

    public Fields(IEnumerable<string> names) {
      this.names = new List<string>(names);
    }

    public int Count {
      get { return names.Count; }
    }

    /// <summary>
    /// The index of the field with this name, or -1 when the document has none.
    /// </summary>
    public int Find(string name, CrFieldDisplayNameTypeEnum displayNameType, CeLocale locale) {
      return names.IndexOf(name);
    }
  }

  public class DataDef
  {
    public DataDef(Fields formulaFields) {
      FormulaFields = formulaFields;
    }
    public Fields FormulaFields { get; private set; }
  }

  public class DataDefController
  {
    public DataDefController(DataDef dataDefinition) {
      DataDefinition = dataDefinition;
    }
    public DataDef DataDefinition { get; private set; }
  }

  public class ReportClientDocument
  {
    public ReportClientDocument(IEnumerable<string> formulaFieldNames) {
      DataDefController = new DataDefController(new DataDef(new Fields(formulaFieldNames)));
    }
    public DataDefController DataDefController { get; private set; }
  }
}
