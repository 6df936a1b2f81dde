// Stand-in for Crystal Reports (CrystalDecisions.CrystalReports.Engine): a report document that
// loads a plain layout file, keeps what the code sets on it and exports its data source's rows as
// plain text. It renders nothing.
//
// The layout file is XML, one element per part of the report the code reads:
//   <Report title="Agent statistics">
//     <Table name="PersStatDay;1" />
//     <Formula name="Heading1">"Calls"</Formula>
//     <Group field="agent" />
//     <Section name="GroupHeaderSection1" suppress="false" newPageAfter="false" />
//     <Area name="DetailArea1" hideForDrillDown="true" />
//     <FieldObject name="Heading11" />
//     <PictureObject name="PictureGlobal" />
//   </Report>
// Setting FileName loads the file; a file that is not such a layout loads as an empty document.
// Export in the CrystalReport format writes the document as such a layout, with what the code set
// on it, and its rows in a <Data> element (the data set's XML with its schema); loading that file
// gives the rows back, as a saved report carries its data.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using CrystalDecisions.Shared;
using CrystalDecisions.ReportAppServer.DataDefModel;

namespace CrystalDecisions.CrystalReports.Engine
{
  public class ReportDocument : IDisposable
  {
    private string fileName;
    private DataSet dataSource;

    public ReportDocument() {
      Clear();
    }

    public SummaryInfo SummaryInfo { get; private set; }
    public ReportDefinition ReportDefinition { get; private set; }
    public DataDefinition DataDefinition { get; private set; }
    public Database Database { get; private set; }
    public string RecordSelectionFormula { get; set; }

    /// <summary>
    /// Setting the name loads the layout from that file and drops everything set before.
    /// </summary>
    public string FileName {
      get { return fileName; }
      set {
        XElement root = null;
        try {
          root = XDocument.Load(value).Root;
        }
        catch(XmlException) {
        }
        Clear();
        fileName = value;
        if(root == null || root.Name.LocalName != "Report") {
          return;
        }
        SummaryInfo.ReportTitle = (string)root.Attribute("title");
        foreach(XElement e in root.Elements()) {
          string name = (string)e.Attribute("name");
          switch(e.Name.LocalName) {
            case "Table":
              Database.Tables.Add(new Table(name));
              break;
            case "Formula":
              DataDefinition.FormulaFields.Add(new FormulaFieldDefinition(this, name, e.Value));
              break;
            case "Group":
              DataDefinition.Groups.Add(new Group(new FieldDefinition((string)e.Attribute("field"))));
              break;
            case "Section":
              ReportDefinition.Sections.Add(new Section(name, (bool?)e.Attribute("suppress") ?? false,
                                                        (bool?)e.Attribute("newPageAfter") ?? false));
              break;
            case "Area":
              ReportDefinition.Areas.Add(new Area(name, (bool?)e.Attribute("hideForDrillDown") ?? false));
              break;
            case "FieldObject":
              ReportDefinition.ReportObjects.Add(new FieldObject(name));
              break;
            case "PictureObject":
              ReportDefinition.ReportObjects.Add(new PictureObject(name));
              break;
            case "Data":
              dataSource = new DataSet();
              dataSource.ReadXml(e.Elements().First().CreateReader(), XmlReadMode.ReadSchema);
              break;
          }
        }
      }
    }

    /// <summary>
    /// A fresh view of the formula field names, in the same order as DataDefinition.FormulaFields.
    /// </summary>
    public ReportClientDocument ReportClientDocument {
      get { return new ReportClientDocument(DataDefinition.FormulaFields.Select(f => f.Name)); }
    }

    public bool HasRecords {
      get { return dataSource != null && dataSource.Tables.Cast<DataTable>().Any(t => t.Rows.Count > 0); }
    }

    public void SetDataSource(DataSet dataSet) {
      dataSource = dataSet;
    }

    /// <summary>
    /// Every table must have been given its log-on info before the database is verified.
    /// </summary>
    public void VerifyDatabase() {
      foreach(Table table in Database.Tables) {
        if(table.LogOnInfo == null) {
          throw new InvalidOperationException("No log-on info for table " + table.Name);
        }
      }
    }

    /// <summary>
    /// Drops the rows read so far; they come back with the next SetDataSource.
    /// </summary>
    public void Refresh() {
      dataSource = null;
    }

    /// <summary>
    /// Writes the document to the destination file: in the CrystalReport format as a layout with
    /// its rows, in any other format the data source as plain text: per table a line of column
    /// names, then one line per row, values separated by tabs.
    /// </summary>
    public void Export(ExportOptions options) {
      DiskFileDestinationOptions destination = options.ExportDestinationOptions as DiskFileDestinationOptions;
      if(options.ExportDestinationType != ExportDestinationType.DiskFile || destination == null ||
         string.IsNullOrEmpty(destination.DiskFileName)) {
        throw new InvalidOperationException("No export file given");
      }
      if(options.ExportFormatType == ExportFormatType.CrystalReport) {
        Layout().Save(destination.DiskFileName);
        return;
      }
      using(StreamWriter writer = new StreamWriter(destination.DiskFileName)) {
        if(dataSource == null) {
          return;
        }
        foreach(DataTable table in dataSource.Tables) {
          writer.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
          foreach(DataRow row in table.Rows) {
            writer.WriteLine(string.Join("\t", row.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
          }
        }
      }
    }

    /// <summary>
    /// The document in the layout format that FileName reads, with the rows of its data source.
    /// </summary>
    private XElement Layout() {
      XElement data = null;
      if(dataSource != null) {
        data = new XElement("Data");
        using(XmlWriter writer = data.CreateWriter()) {
          dataSource.WriteXml(writer, XmlWriteMode.WriteSchema);
        }
      }
      return new XElement("Report",
        SummaryInfo.ReportTitle == null ? null : new XAttribute("title", SummaryInfo.ReportTitle),
        Database.Tables.Select(t => new XElement("Table", new XAttribute("name", t.Name))),
        DataDefinition.FormulaFields.Select(f => new XElement("Formula", new XAttribute("name", f.Name), f.Text)),
        DataDefinition.Groups.Select(g => new XElement("Group", new XAttribute("field", g.ConditionField.Name))),
        ReportDefinition.Sections.Select(s => new XElement("Section", new XAttribute("name", s.Name),
          new XAttribute("suppress", s.SectionFormat.EnableSuppress), new XAttribute("newPageAfter", s.SectionFormat.EnableNewPageAfter))),
        ReportDefinition.Areas.Select(a => new XElement("Area", new XAttribute("name", a.Name),
          new XAttribute("hideForDrillDown", a.AreaFormat.EnableHideForDrillDown))),
        ReportDefinition.ReportObjects.Select(o => new XElement(o.Kind.ToString(), new XAttribute("name", o.Name))),
        data);
    }

    public void Close() {
      Clear();
    }

    public void Dispose() {
      Clear();
    }

    private void Clear() {
      fileName = null;
      dataSource = null;
      RecordSelectionFormula = "";
      SummaryInfo = new SummaryInfo();
      ReportDefinition = new ReportDefinition();
      DataDefinition = new DataDefinition();
      Database = new Database();
    }
  }
}
