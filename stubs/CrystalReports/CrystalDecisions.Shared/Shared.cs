// Stand-in for Crystal Reports (CrystalDecisions.Shared): the enums, export options and log-on
// info that BriraTor's ReportEngine uses. No Crystal code; the values are only kept.
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
  public enum Alignment
  {
    DefaultAlign,
    LeftAlign,
    HorizontalCenterAlign,
    RightAlign
  }

  public enum ReportObjectKind
  {
    FieldObject,
    PictureObject
  }

  /// <summary>
  /// This enum has fewer members than Crystal's ExportFormatType, which also has NoFormat and
  /// HTML32, so the int values of these members differ from Crystal's.
  /// </summary>
  public enum ExportFormatType
  {
    CrystalReport,
    RichText,
    WordForWindows,
    Excel,
    PortableDocFormat,
    HTML40,
    ExcelRecord,
    Text,
    TabSeperatedText,
    Xml,
    ExcelWorkbook
  }

  public enum ExportDestinationType
  {
    NoDestination,
    DiskFile
  }

  public interface IExportFormatOptions
  {
  }

  public interface IExportDestinationOptions
  {
  }

  public class DiskFileDestinationOptions : IExportDestinationOptions
  {
    public string DiskFileName { get; set; }
  }

  public class HTMLFormatOptions : IExportFormatOptions
  {
    public string HTMLBaseFolderName { get; set; }
    public string HTMLFileName { get; set; }
  }

  public class ExportOptions
  {
    public ExportFormatType ExportFormatType { get; set; }
    public ExportDestinationType ExportDestinationType { get; set; }
    public IExportFormatOptions ExportFormatOptions { get; set; }
    public IExportDestinationOptions ExportDestinationOptions { get; set; }

    public static DiskFileDestinationOptions CreateDiskFileDestinationOptions() {
      return new DiskFileDestinationOptions();
    }
  }

  public class NameValuePair2
  {
    public object Name { get; set; }
    public object Value { get; set; }
  }

  public class NameValuePairs2 : List<NameValuePair2>
  {
    /// <summary>
    /// Replaces the value of the pair with this name, or adds a new pair.
    /// </summary>
    public void Set(object name, object value) {
      NameValuePair2 pair = Find(p => Equals(p.Name, name));
      if(pair == null) {
        Add(new NameValuePair2 { Name = name, Value = value });
      }
      else {
        pair.Value = value;
      }
    }
  }

  public class DbConnectionAttributes
  {
    public DbConnectionAttributes() {
      Collection = new NameValuePairs2();
    }
    public NameValuePairs2 Collection { get; private set; }
  }

  public class ConnectionInfo
  {
    public ConnectionInfo() {
      Attributes = new DbConnectionAttributes();
    }
    public string ServerName { get; set; }
    public string DatabaseName { get; set; }
    public string UserID { get; set; }
    public string Password { get; set; }
    public DbConnectionAttributes Attributes { get; set; }
  }

  public class TableLogOnInfo
  {
    public TableLogOnInfo() {
      ConnectionInfo = new ConnectionInfo();
    }
    public ConnectionInfo ConnectionInfo { get; set; }
  }
}
