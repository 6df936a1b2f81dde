namespace BriraTor.ReportLib
{
    /// <summary>
    /// One column of a fetched statistics result: the term name and its .NET type name
    /// (e.g. "System.Int32").
    /// </summary>
    public class TableMetaData
    {
        public string ColumnName { get; set; }
        public string OriginalDataType { get; set; }
    }
}
