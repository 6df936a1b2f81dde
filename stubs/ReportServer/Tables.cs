// Stand-in for the BriraTor report server: the in-memory tables it works on, loaded from one
// plain data file (sections "[table]", a tab-separated header line of column names, then
// tab-separated rows; "#" starts a comment line; a cell "today+N"/"today-N" becomes a yyyyMMdd date).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BriraTor.ReportServer
{
    public class Row : Dictionary<string, string>
    {
        public Row() { }
        public Row(IDictionary<string, string> from) : base(from) { }
        public new string this[string key]
        {
            get { string v; return TryGetValue(key, out v) ? v : ""; }
            set { base[key] = value ?? ""; }
        }
    }

    public class Table
    {
        public List<string> Columns = new List<string>();
        public List<Row> Rows = new List<Row>();
    }

    /// <summary>The tables; every change can be recorded in an undo list (one per transaction).</summary>
    public class Tables
    {
        readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();
        public readonly object Lock = new object();

        public static Tables Load(string path)
        {
            var db = new Tables();
            Table current = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.TrimEnd('\r');
                if (line.Trim() == "" || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.TrimEnd().EndsWith("]"))
                {
                    current = db.Get(line.Trim().Trim('[', ']'));
                    continue;
                }
                var cells = line.Split('\t');
                if (current.Columns.Count == 0)
                {
                    current.Columns.AddRange(cells.Select(c => c.Trim()));
                    continue;
                }
                var row = new Row();
                for (int i = 0; i < current.Columns.Count; i++)
                    row[current.Columns[i]] = Resolve(i < cells.Length ? cells[i] : "");
                current.Rows.Add(row);
            }
            return db;
        }

        static string Resolve(string cell)
        {
            if (!cell.StartsWith("today"))
                return cell;
            int days = cell.Length > 5 ? int.Parse(cell.Substring(5)) : 0;
            return DateTime.Today.AddDays(days).ToString("yyyyMMdd");
        }

        public Table Get(string name)
        {
            Table t;
            if (!tables.TryGetValue(name, out t))
                tables[name] = t = new Table();
            return t;
        }

        /// <summary>Rows whose columns equal the given values (an empty value matches all).</summary>
        public List<Row> Select(string table, params string[] columnValuePairs)
        {
            var rows = Get(table).Rows.AsEnumerable();
            for (int i = 0; i + 1 < columnValuePairs.Length; i += 2)
            {
                string col = columnValuePairs[i], val = columnValuePairs[i + 1];
                if (!string.IsNullOrEmpty(val))
                    rows = rows.Where(r => r[col] == val);
            }
            return rows.ToList();
        }

        public Row First(string table, params string[] columnValuePairs)
        {
            var all = columnValuePairs.Length == 0 || columnValuePairs.Where((v, i) => i % 2 == 1).All(v => v != "");
            return all ? Select(table, columnValuePairs).FirstOrDefault() : null;
        }

        /// <summary>Next free number in an id column.</summary>
        public int NextId(string table, string idColumn)
        {
            int max = 0, v;
            foreach (var r in Get(table).Rows)
                if (int.TryParse(r[idColumn], out v) && v > max)
                    max = v;
            return max + 1;
        }

        public Row Insert(string table, Row row, List<Action> undo)
        {
            var t = Get(table);
            foreach (var c in row.Keys.Where(k => !t.Columns.Contains(k)).ToList())
                t.Columns.Add(c);
            t.Rows.Add(row);
            undo?.Add(() => t.Rows.Remove(row));
            return row;
        }

        public void Update(Row row, IDictionary<string, string> values, List<Action> undo)
        {
            var old = new Row(row);
            foreach (var kv in values)
                row[kv.Key] = kv.Value;
            undo?.Add(() => { row.Clear(); foreach (var kv in old) row[kv.Key] = kv.Value; });
        }

        public int Delete(string table, Func<Row, bool> where, List<Action> undo)
        {
            var t = Get(table);
            var gone = t.Rows.Select((r, i) => new { r, i }).Where(x => where(x.r)).ToList();
            foreach (var x in gone)
                t.Rows.Remove(x.r);
            undo?.Add(() => { foreach (var x in gone) t.Rows.Insert(Math.Min(x.i, t.Rows.Count), x.r); });
            return gone.Count;
        }
    }
}
