using System.Collections.Generic;
using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// A fetched statistics result: its columns and its rows (one ValueList per row).
    /// </summary>
    public class StatCollectionData
    {
        public List<TableMetaData> ResultSetMetaData { get; set; }
        public List<ValueList> ResultSet { get; set; }

        public StatCollectionData()
        {
            ResultSetMetaData = new List<TableMetaData>();
            ResultSet = new List<ValueList>();
        }
    }
}
