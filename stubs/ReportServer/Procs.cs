// Stand-in for the BriraTor report server: callStoredProc, one small handler per procedure name
// (the list in BriraTor.ReportLib/src/ReportLib/DbPort.cs), working on the in-memory tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BriraTor.InformantAPI;

namespace BriraTor.ReportServer
{
    public partial class ReportServer
    {
        /// <summary>StoredProcedureReturnStatus names in enum order: the index is the resultCode.</summary>
        static readonly string[] Status = ("sqlException timeout ok otherError notAllSchedulesConverted userDoesNotExist " +
            "userNotAuthorizedToStat languageNotSupported statCollectionDoesNotExist timeUnitNotSupported layoutDoesNotExist " +
            "userNotAuthorizedToAddGlobalReport reportNameNotUnique mediaDirectionListIncorrect tailoredReportDoesNotExist " +
            "userNotAuthorizedToChangeReport reportIsUsedInScheduledJob reportIsPublished reportIsBuiltin formulaNameNotUnique " +
            "invalidFormulaCombination invalidFormulaFormat groupingListIncorrect groupingTermDoesNotExist statDatabaseIsBlocked " +
            "orgAreaDoesNotExist subAreaDoesNotExist orgAreaNotSupplied filterModeNotSupported termDoesNotExist periodListIncorrect " +
            "numberOfDaysExceeded filterTypeNotSupported userNotAuthorizedToConfigureGlobalFilter filterNameNotUnique " +
            "filterValueListIncorrect filterTooManyValues filterIntervalListIncorrect filterEmpty invalidDateFormat " +
            "filterDoesNotExist filterNotGlobal userNotAuthorizedToPublish filterAlreadyPublished filterNotPublished " +
            "filterScheduledWillBeUnavailable filterIsUsedInScheduledJob filterIsPublished reportDoesNotExist reportNotGlobal " +
            "reportAlreadyPublished reportNotPublished reportScheduledWillBeUnavailable jobDoesNotExist jobNameNotUnique " +
            "jobIncorrectInputParams jobIncorrectOutputParams jobIncorrectSchedule jobIsInProgress jobLogMaxRows " +
            "objectTypeDoesNotExist operationTypeDoesNotExist dbTooOld serviceMode").Split(' ');

        /// <summary>Rows per splitFlatList chunk.</summary>
        public static int ChunkRows = 4;

        class Refused : Exception
        {
            public int Code;
            public Refused(string status) { Code = Array.IndexOf(Status, status); }
        }

        static void Check(bool ok, string status)
        {
            if (!ok)
                throw new Refused(status);
        }

        /// <summary>One procedure call: its in-params, the out-params and rows it answers.</summary>
        class Call
        {
            public Session S;
            public List<string> P = new List<string>();
            public KeyValueList Out = new KeyValueList();
            public List<Row> Rows = new List<Row>();
            public List<List<string>> Flat;
            public List<Action> Undo;
            public string User { get { return S.User == null ? "" : S.User["user_name"]; } }
            public int N(int i) { int v; return int.TryParse(P[i], out v) ? v : 0; }
        }

        static string Now { get { return DateTime.Now.ToString("yyyyMMdd HH:mm:ss"); } }
        static List<string> SplitList(string s) { return s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
        static bool InList(string list, string item) { return SplitList(list).Contains(item); }

        static VarValue Cell(string v)
        {
            return Regex.IsMatch(v, @"^(0|-?[1-9][0-9]{0,8})$") ? (VarValue)new Num(decimal.Parse(v)) : new Literal(v);
        }

        void CallStoredProc(Session s, InformantMsg msg, KeyValueList head)
        {
            string name = head["name"].ToString(), tid = head["transactionId"].ToString(), format = head["resultFormat"].ToString();
            var call = new Call { S = s };
            foreach (var item in msg.Data.OfType<MetaList>().Where(l => l.Name == "inParams"))
                foreach (var v in item.OfType<VarValue>())
                    call.P.Add(v.ToString());
            int code = 2;
            lock (Db.Lock)
            {
                List<Action> undo = null;
                if (tid != "" && !transactions.TryGetValue(tid, out undo))
                    code = 3;
                call.Undo = undo;
                Action<ReportServer, Call> proc;
                if (code != 2) { }
                else if (s.User == null || !Procs.TryGetValue(name, out proc))
                    code = 3;
                else
                    try { proc(this, call); }
                    catch (Refused r) { code = r.Code; }
                    catch (Exception e) { code = 3; Console.Error.WriteLine(name + ": " + e.Message); } // wrong parameter count or form
            }
            Func<bool, KeyValueList> header = last => Kv("name", name, "requestId", head["requestId"].ToString(),
                "lastPart", new Num(last ? 1 : 0), "resultComplete", new Num(last ? 1 : 0), "resultCode", new Num(code),
                "transactionId", tid, "resultFormat", Id(format == "" ? "keyValueList" : format));
            if (format != "splitFlatList" || code != 2 || call.Flat == null)
            {
                var rows = new MetaList();
                foreach (var r in code == 2 ? call.Rows : new List<Row>())
                {
                    var kv = new KeyValueList();
                    foreach (var c in r)
                        kv[c.Key] = Cell(c.Value);
                    rows.Add(kv);
                }
                Send(s, "spResult", header(true), code == 2 ? call.Out : new KeyValueList(), rows);
                return;
            }
            // splitFlatList: each chunk starts with the column-name row
            int chunks = Math.Max(1, (call.Flat.Count - 1 + ChunkRows - 1) / ChunkRows);
            for (int c = 0; c < chunks; c++)
            {
                var rows = new MetaList();
                foreach (var r in new[] { call.Flat[0] }.Concat(call.Flat.Skip(1 + c * ChunkRows).Take(ChunkRows)))
                {
                    var vl = new ValueList();
                    r.ForEach(v => vl.Add(Cell(v)));
                    rows.Add(vl);
                }
                Send(s, "spResult", header(c == chunks - 1), new KeyValueList(), rows);
            }
        }

        static Row Pick(Row r, params string[] cols)
        {
            var o = new Row();
            foreach (var c in cols)
                o[c] = r[c];
            return o;
        }

        // ---- helpers over the tables ----
        Row Job(int id) { var j = Db.First("jobs", "job_id", id.ToString()); Check(j != null, "jobDoesNotExist"); return j; }
        Row Filter(int id) { var f = Db.First("filters", "filter_id", id.ToString()); Check(f != null, "filterDoesNotExist"); return f; }
        Row AnyReport(int id) { return Db.First("std_reports", "report_id", id.ToString()) ?? Db.First("tailored_reports", "report_id", id.ToString()); }
        bool Visible(Call c, Row r, string typeCol, string ownValue) { return r[typeCol] != ownValue || r["creator_agent_name"] == c.User; }
        List<Row> MyOrgAreas(Call c)
        {
            return Db.Select("user_orgareas", "user_name", c.User).Select(u =>
            {
                var o = Db.First("orgareas", "orgarea_name", u["orgarea_name"]) ?? new Row();
                return new Row { ["orgarea_name"] = u["orgarea_name"], ["gui_description"] = o["gui_description"], ["existing"] = o["existing"], ["direct_access"] = u["direct_access"] };
            }).ToList();
        }
        Row Collection(string spName, out string unit)
        {
            foreach (var col in Db.Get("collections").Rows)
                foreach (var u in SplitList(col["unit_list"]))
                    if (u.EndsWith(":" + spName))
                    {
                        unit = u.Substring(0, u.IndexOf(':'));
                        return col;
                    }
            throw new Refused("statCollectionDoesNotExist");
        }
        List<Row> CollectionTerms(Row col, string unit)
        {
            return SplitList(col["term_list"]).Select(t => Db.First("terms", "term_name", t))
                .Where(t => t != null && (unit == null || t["time_unit"] == "" || t["time_unit"] == unit)).ToList();
        }
        static string Concat(Call c, int from, int count) { return string.Concat(c.P.Skip(from).Take(count)); }
        static string IsoWeek(string yyyyMMdd)
        {
            var d = DateTime.ParseExact(yyyyMMdd, "yyyyMMdd", null);
            var thursday = d.AddDays(3 - ((int)d.DayOfWeek + 6) % 7);
            return thursday.Year.ToString("D4") + ((thursday.DayOfYear - 1) / 7 + 1).ToString("D2");
        }
        /// <summary>A "~"-separated value list where "\" escapes the next character; "" or " " = no filter.</summary>
        static List<string> TildeList(string s)
        {
            if (s.Trim() == "")
                return null;
            var list = new List<string>();
            var cur = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length) cur.Append(s[++i]);
                else if (s[i] == '~') { list.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(s[i]);
            }
            list.Add(cur.ToString());
            return list;
        }
        static List<string> FilterValues(string valuesXml)
        {
            return Regex.Matches(valuesXml, "<value>(.*?)</value>").Cast<Match>().Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        }

        static readonly string[] JobCols = { "job_gui_description", "report_id", "time_unit", "filter_id", "filter_values", "filter_intervals",
            "input_interval", "comment", "langname", "output_type", "output_format", "output_file_dir_type", "output_file_dir_name",
            "output_file_name", "output_email_to_list", "output_email_body_text", "schedule_enabled", "schedule_start_date",
            "schedule_start_time", "schedule_repetition_type", "schedule_day_type", "schedule_day_value", "schedule_day_repetition",
            "schedule_stop_date", "schedule_stop_time", "next_start_time" };
        static readonly string[] TailoredCols = { "gui_description", "info_text", "collection_id", "time_unit", "layout_id", "global",
            "disable_page_header", "disable_group_header", "disable_group_separator", "disable_group_footer", "enable_group_page_break",
            "disable_totaling", "disable_drill_down", "wide_columns", "media_list", "grouping_list" };

        /// <summary>The 33 in-params of RptSrvJobAdd3 from index 'at', as job columns (checked).</summary>
        Row JobValues(Call c, int at, string id)
        {
            var p = c.P.Skip(at).Take(33).ToList();
            Check(p.Count == 33, "jobIncorrectInputParams");
            var v = new[] { p[0], p[1], p[2], p[3], string.Concat(p.Skip(4).Take(8)), p[12] }.Concat(p.Skip(13)).ToList();
            var row = new Row();
            for (int i = 0; i < JobCols.Length; i++)
                row[JobCols[i]] = v[i];
            Check(Db.Select("jobs", "job_gui_description", row["job_gui_description"]).All(j => j["job_id"] == id), "jobNameNotUnique");
            Check(AnyReport(c.N(at + 1)) != null, "reportDoesNotExist");
            if (row["filter_id"] != "0") Filter(c.N(at + 3));
            Check(Db.First("time_units", "time_unit", row["time_unit"]) != null, "jobIncorrectInputParams");
            Check(row["output_type"] == "file" || row["output_type"] == "email", "jobIncorrectOutputParams");
            Check(new[] { "manual", "runOnce", "repeat" }.Contains(row["schedule_repetition_type"]), "jobIncorrectSchedule");
            return row;
        }

        Row TailoredValues(Call c, int at, string id)
        {
            var row = new Row();
            for (int i = 0; i < TailoredCols.Length; i++)
                row[TailoredCols[i]] = c.P[at + i];
            Check(row["gui_description"] != "" && Db.Select("tailored_reports", "gui_description", row["gui_description"])
                .All(r => r["report_id"] == id || !Visible(c, r, "global", "0")), "reportNameNotUnique");
            Check(Db.First("collections", "collection_id", row["collection_id"]) != null, "statCollectionDoesNotExist");
            Check(Db.First("tailored_layouts", "layout_id", row["layout_id"]) != null, "layoutDoesNotExist");
            Check(Db.First("time_units", "time_unit", row["time_unit"]) != null, "timeUnitNotSupported");
            Check(SplitList(row["media_list"]).All(m => Regex.IsMatch(m, "^(call|email|chat):(incoming|outgoing|campaign)$")), "mediaDirectionListIncorrect");
            Check(SplitList(row["grouping_list"]).All(t => Db.First("terms", "term_name", t) != null), "groupingTermDoesNotExist");
            return row;
        }

        void Publish(Call c, Row r, string area, bool add, Func<Row, bool> publishable,
            string missing, string notGlobal, string already, string notPublished)
        {
            Check(r != null, missing);
            Check(publishable(r), notGlobal);
            Check(Db.First("orgareas", "orgarea_name", area) != null, "orgAreaDoesNotExist");
            Check(Db.Select("access_functions", "profile", c.S.User["profile"], "right_name", "own").Any(), "userNotAuthorizedToPublish");
            var areas = SplitList(r["published_areas"]);
            Check(areas.Contains(area) != add, add ? already : notPublished);
            if (add) areas.Add(area); else areas.Remove(area);
            Db.Update(r, new Row { ["published_areas"] = string.Join(",", areas), ["published"] = areas.Count > 0 ? "1" : "0" }, c.Undo);
        }

        void SaveList(Call c, string table)
        {
            Db.Delete(table, r => r["user_name"] == c.User, c.Undo);
            foreach (var id in SplitList(c.P[0]))
            {
                Check(AnyReport(int.Parse(id)) != null, "reportDoesNotExist");
                Db.Insert(table, new Row { ["user_name"] = c.User, ["report_id"] = id }, c.Undo);
            }
        }

        static string XmlSchema(IEnumerable<Row> terms)
        {
            var sb = new StringBuilder("<?xml version=\"1.0\" standalone=\"yes\"?><xs:schema id=\"StatRptDispatcher\" xmlns=\"\" " +
                "xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\">" +
                "<xs:element name=\"StatRptDispatcher\" msdata:IsDataSet=\"true\"><xs:complexType><xs:choice minOccurs=\"0\" maxOccurs=\"unbounded\">" +
                "<xs:element name=\"StatRptDispatcher\"><xs:complexType><xs:sequence>");
            foreach (var t in terms)
            {
                var type = t["term_datatype"] == "integer" ? "int" : t["term_datatype"] == "real" ? "double" : t["term_datatype"] == "boolean" ? "boolean" : "string";
                sb.Append("<xs:element name=\"" + t["term_name"] + "\" type=\"xs:" + type + "\" minOccurs=\"0\" />");
            }
            return sb.Append("</xs:sequence></xs:complexType></xs:element></xs:choice></xs:complexType></xs:element></xs:schema>").ToString();
        }

        /// <summary>StatRptDispatcherI: sums the statistics rows of one collection, period and filter.</summary>
        void Dispatch(Call c)
        {
            string unit, period = c.P[1];
            var col = Collection(c.P[0], out unit);
            Check(col["has_language_param"] != "1" || new[] { "english", "swedish", "finnish" }.Contains(c.P[5]), "languageNotSupported");
            var rows = Db.Select("stats", "collection_id", col["collection_id"]);
            Func<Row, string> key;
            if (unit == "day") key = r => r["date"];
            else if (unit == "week") key = r => IsoWeek(r["date"]);
            else if (unit == "month") key = r => r["date"].Substring(0, 6);
            else { period = rows.Select(r => r["date"]).DefaultIfEmpty("").Max(); key = r => r["date"]; }
            Check(unit == "current" || Regex.IsMatch(period, unit == "day" ? @"^\d{8}$" : @"^\d{6}$"), "periodListIncorrect");
            rows = rows.Where(r => key(r) == period).ToList();
            var org = c.P[2].Trim();
            if (org != "") rows = rows.Where(r => r["org_gui_description"] == org).ToList();
            var areas = TildeList(c.P[3]);
            if (areas != null) rows = rows.Where(r => areas.Contains(col["orgarea_collection"] == "1" ? r["org_gui_description"] : r["subarea_gui_description"])).ToList();
            var errands = TildeList(c.P[4]);
            if (errands != null) rows = rows.Where(r => errands.Contains(r["errand_desc"])).ToList();

            var terms = CollectionTerms(col, unit);
            var dims = terms.Where(t => t["dimensional_term"] == "1").Select(t => t["term_name"]).ToList();
            c.Flat = new List<List<string>> { terms.Select(t => t["term_name"]).ToList() };
            foreach (var g in rows.GroupBy(r => string.Join("\t", dims.Select(d => r[d]))))
                c.Flat.Add(terms.Select(t =>
                {
                    var name = t["term_name"];
                    if (dims.Contains(name) || (t["term_datatype"] != "integer" && t["term_datatype"] != "real"))
                        return g.First()[name];
                    var sum = g.Sum(r => { double d; return double.TryParse(r[name], NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0; });
                    return sum.ToString(t["term_datatype"] == "integer" ? "0" : "0.##", CultureInfo.InvariantCulture);
                }).ToList());
        }

        static readonly Dictionary<string, Action<ReportServer, Call>> Procs = new Dictionary<string, Action<ReportServer, Call>>
        {
            // ---- login and global ----
            ["ReportVerifyUser2"] = (s, c) =>
            {
                Check(c.S.User["verify_status"] == "", c.S.User["verify_status"]);
                var version = s.Db.First("params", "app", "statdb", "param_name", "version");
                Check(version == null || new Version(version["param_value"]) >= new Version(c.P[0]), "dbTooOld");
            },
            ["AgentGetByCurrent"] = (s, c) => c.Rows.Add(Pick(c.S.User, "first_name", "last_name", "orgarea_name")),
            ["ParamGetByAppCurrent"] = (s, c) => c.Rows.AddRange(s.Db.Select("params", "app", c.P[0]).Select(r => Pick(r, "param_name", "param_value"))),
            ["AdminLogAdd"] = (s, c) => s.Db.Insert("admin_log", new Row { ["orgarea"] = c.P[0], ["object_class"] = c.P[1], ["category"] = c.P[2],
                ["operation"] = c.P[3], ["gui_name"] = c.P[4], ["db_name"] = c.P[5], ["workplace"] = c.P[6], ["user_name"] = c.User, ["time"] = Now }, c.Undo),

            // ---- cache loaders ----
            ["ReportTimeUnitGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("time_units").Rows),
            ["ReportAccessFunctionGetByCurrent"] = (s, c) => c.Rows.AddRange(s.Db.Select("access_functions", "profile", c.S.User["profile"])
                .Select(r => Pick(r, "right_name", "right_gui_description", "object_class_name", "object_class_gui_description"))),
            ["ReportOrgAreaGetByCurrent"] = (s, c) => c.Rows.AddRange(s.MyOrgAreas(c)),
            ["ReportSubAreaGetByCurrent"] = (s, c) => c.Rows.AddRange(s.MyOrgAreas(c).SelectMany(o => s.Db.Select("subareas", "orgarea_name", o["orgarea_name"]))),
            ["ReportFormulaFormatGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("formula_formats").Rows),
            ["ReportTermGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("terms").Rows),
            ["ReportStatCollectionGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("collections").Rows),
            ["ReportStdLayoutTypeGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("std_layout_types").Rows),
            ["ReportStdReportGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("std_reports").Rows),
            ["ReportTailoredLayoutGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("tailored_layouts").Rows.Select(r =>
                Pick(r, "layout_id", "gui_description", "layout_type", "layout_subtype", "max_formulas", "max_width"))),
            ["ReportTailoredReportGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("tailored_reports").Rows.Where(r => s.Visible(c, r, "global", "0"))),
            ["ReportTailoredFormulaGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("tailored_formulas").Rows.Where(f =>
                s.Db.Select("tailored_reports", "report_id", f["report_id"]).Any(r => s.Visible(c, r, "global", "0")))
                .OrderBy(f => int.Parse(f["report_id"])).ThenBy(f => int.Parse(f["formula_no"]))),
            ["ReportFilterGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("filters").Rows.Where(r => s.Visible(c, r, "filter_type", "personal"))),
            ["ReportFavoriteGetByCurrent"] = (s, c) => c.Rows.AddRange(s.Db.Select("favorites", "user_name", c.User).Select(r => Pick(r, "report_id"))),
            ["ReportLatestGetByCurrent"] = (s, c) => c.Rows.AddRange(s.Db.Select("latest", "user_name", c.User).Select(r => Pick(r, "report_id"))),
            ["RptSrvJobGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("jobs").Rows.Where(j => s.Db.First("std_reports", "report_id", j["report_id"]) != null
                || s.Db.Select("tailored_reports", "report_id", j["report_id"]).Any(r => s.Visible(c, r, "global", "0")))),
            ["ReportXmlSchemaGet"] = (s, c) => c.Rows.Add(new Row { ["xml_schema"] = XmlSchema(s.Db.Get("terms").Rows) }),

            // ---- on demand ----
            ["ReportStdReportLayoutGet"] = (s, c) =>
            {
                var l = s.Db.First("std_report_layouts", "report_id", c.P[0], "time_unit", c.P[1]) ?? s.Db.First("std_report_layouts", "report_id", c.P[0], "time_unit", "*");
                Check(l != null, "layoutDoesNotExist");
                c.Rows.Add(Pick(l, "layout_object"));
            },
            ["ReportTailoredLayoutObjectGet"] = (s, c) =>
            {
                var l = s.Db.First("tailored_layouts", "layout_id", c.P[0]);
                Check(l != null, "layoutDoesNotExist");
                c.Rows.Add(Pick(l, "layout_object"));
            },
            ["ReportTailoredReportAdd"] = (s, c) =>
            {
                var row = s.TailoredValues(c, 0, "");
                Check(row["global"] != "1" || s.Db.Select("access_functions", "profile", c.S.User["profile"], "right_name", "modify").Any(), "userNotAuthorizedToAddGlobalReport");
                int id = Math.Max(s.Db.NextId("std_reports", "report_id"), s.Db.NextId("tailored_reports", "report_id"));
                row["report_id"] = id.ToString(); row["builtin"] = "0"; row["published"] = "0"; row["published_areas"] = "";
                row["creator_agent_name"] = row["last_changed_agent_name"] = c.User; row["create_time"] = row["last_changed_time"] = Now;
                s.Db.Insert("tailored_reports", row, c.Undo);
                c.Out["Id"] = new Num(id);
            },
            ["ReportTailoredReportChange"] = (s, c) =>
            {
                var r = s.Db.First("tailored_reports", "report_id", c.P[0]);
                Check(r != null, "tailoredReportDoesNotExist");
                Check(r["builtin"] != "1", "reportIsBuiltin");
                Check(r["creator_agent_name"] == c.User || s.Db.Select("access_functions", "profile", c.S.User["profile"], "right_name", "modify").Any(), "userNotAuthorizedToChangeReport");
                var row = s.TailoredValues(c, 1, c.P[0]);
                row["last_changed_agent_name"] = c.User; row["last_changed_time"] = Now;
                s.Db.Update(r, row, c.Undo);
                s.Db.Delete("tailored_formulas", f => f["report_id"] == c.P[0], c.Undo);
            },
            ["ReportTailoredReportDel"] = (s, c) =>
            {
                var r = s.Db.First("tailored_reports", "report_id", c.P[0]);
                Check(r != null, "tailoredReportDoesNotExist");
                Check(r["builtin"] != "1", "reportIsBuiltin");
                Check(r["creator_agent_name"] == c.User || s.Db.Select("access_functions", "profile", c.S.User["profile"], "right_name", "modify").Any(), "userNotAuthorizedToChangeReport");
                Check(!s.Db.Select("jobs", "report_id", c.P[0]).Any(), "reportIsUsedInScheduledJob");
                Check(r["published"] != "1", "reportIsPublished");
                s.Db.Delete("tailored_reports", x => x == r, c.Undo);
                s.Db.Delete("tailored_formulas", f => f["report_id"] == c.P[0], c.Undo);
                foreach (var t in new[] { "favorites", "latest" })
                    s.Db.Delete(t, f => f["report_id"] == c.P[0], c.Undo);
            },
            ["ReportTailoredFormulaAdd"] = (s, c) =>
            {
                Check(s.Db.First("tailored_reports", "report_id", c.P[0]) != null, "tailoredReportDoesNotExist");
                Check(c.P[4] == "" || s.Db.First("formula_formats", "format_name", c.P[4]) != null, "invalidFormulaFormat");
                Check(c.P[3] == "simple" || c.P[3] == "complex", "invalidFormulaCombination");
                Check(!s.Db.Select("tailored_formulas", "report_id", c.P[0]).Any(f => f["gui_description"] == c.P[2] || f["formula_no"] == c.P[1]), "formulaNameNotUnique");
                s.Db.Insert("tailored_formulas", new Row { ["report_id"] = c.P[0], ["formula_no"] = c.P[1], ["gui_description"] = c.P[2], ["formula_type"] = c.P[3],
                    ["format_name"] = c.P[4], ["data_formula"] = c.P[5], ["group_formula"] = c.P[6], ["totaling_formula"] = c.P[7] }, c.Undo);
            },
            ["ReportFavoriteSave"] = (s, c) => s.SaveList(c, "favorites"),
            ["ReportLatestSave"] = (s, c) => s.SaveList(c, "latest"),
            ["ReportFilterGetValueSet"] = (s, c) =>
            {
                Check(c.P[2] == "now" || c.P[2] == "ever", "filterModeNotSupported");
                Check(s.Db.First("terms", "term_name", c.P[3]) != null, "termDoesNotExist");
                var org = c.P[0] == "" ? null : s.Db.First("orgareas", "gui_description", c.P[0]);
                Check(c.P[0] == "" || org != null, "orgAreaDoesNotExist");
                var sub = c.P[1] == "" ? null : s.Db.First("subareas", "gui_description", c.P[1]);
                Check(c.P[1] == "" || sub != null, "subAreaDoesNotExist");
                var since = c.P[2] == "now" ? s.Db.Get("stats").Rows.Select(r => r["date"]).DefaultIfEmpty("").Max() : "";
                var values = s.Db.Get("stats").Rows.Where(r => (org == null || r["org_gui_description"] == org["gui_description"])
                    && (sub == null || r["subarea_gui_description"] == sub["gui_description"]) && string.CompareOrdinal(r["date"], since) >= 0)
                    .Select(r => r[c.P[3]]).Where(v => v != "").Distinct().OrderBy(v => v);
                c.Rows.AddRange(values.Select(v => new Row { ["value"] = v }));
            },
            ["ReportPublicationAdd"] = (s, c) => s.Publish(c, s.AnyReport(c.N(0)), c.P[1], true, r => r["global"] != "0", "reportDoesNotExist", "reportNotGlobal", "reportAlreadyPublished", "reportNotPublished"),
            ["ReportPublicationDel"] = (s, c) => s.Publish(c, s.AnyReport(c.N(0)), c.P[1], false, r => r["global"] != "0", "reportDoesNotExist", "reportNotGlobal", "reportAlreadyPublished", "reportNotPublished"),
            ["ReportFilterPublicationAdd"] = (s, c) => s.Publish(c, s.Db.First("filters", "filter_id", c.P[0]), c.P[1], true, r => r["filter_type"] == "global", "filterDoesNotExist", "filterNotGlobal", "filterAlreadyPublished", "filterNotPublished"),
            ["ReportFilterPublicationDel"] = (s, c) => s.Publish(c, s.Db.First("filters", "filter_id", c.P[0]), c.P[1], false, r => r["filter_type"] == "global", "filterDoesNotExist", "filterNotGlobal", "filterAlreadyPublished", "filterNotPublished"),
            ["ReportJobGetValidOwners"] = (s, c) =>
            {
                s.Job(c.N(0));
                var areas = FilterValues(c.P[1]);
                foreach (var u in s.Db.Get("users").Rows)
                {
                    var own = s.Db.Select("user_orgareas", "user_name", u["user_name"]).Select(a => (s.Db.First("orgareas", "orgarea_name", a["orgarea_name"]) ?? new Row())["gui_description"]).ToList();
                    if (own.Count > 0 && areas.All(own.Contains) && u["locked"] != "1" && u["verify_status"] == "")
                        c.Rows.Add(new Row { ["user_name"] = u["user_name"], ["first_name"] = u["first_name"], ["last_name"] = u["last_name"], ["orgarea_name"] = u["orgarea_name"],
                            ["orgarea_gui_desc"] = (s.Db.First("orgareas", "orgarea_name", u["orgarea_name"]) ?? new Row())["gui_description"] });
                }
            },
            ["ReportJobLogGet"] = (s, c) => c.Rows.AddRange(s.Db.Get("job_log").Rows.Where(r => (c.P[0] == "" || r["job_gui_description"] == c.P[0])
                && string.CompareOrdinal(r["event_time"], c.P[1]) >= 0 && (c.P[2] == "" || string.CompareOrdinal(r["event_time"].Substring(0, Math.Min(c.P[2].Length, r["event_time"].Length)), c.P[2]) <= 0))
                .OrderBy(r => r["event_time"])),
            ["ReportLegacyGetStoredProcColumns"] = (s, c) => { string unit; c.Rows.AddRange(s.CollectionTerms(s.Collection(c.P[0], out unit), unit)); },
            ["RptSrvJobEnableSchedule"] = (s, c) =>
            {
                var j = s.Job(c.N(0));
                Check(c.P[1] == "0" || j["schedule_repetition_type"] != "manual", "jobIncorrectSchedule");
                s.Db.Update(j, new Row { ["schedule_enabled"] = c.P[1], ["next_start_time"] = c.P[2] }, c.Undo);
            },
            ["RptSrvJobStartManual"] = (s, c) =>
            {
                var j = s.Job(c.N(0));
                Check(j["in_progress"] != "1", "jobIsInProgress");
                s.Db.Update(j, new Row { ["manual_start_pending"] = "1" }, c.Undo);
            },

            // ---- named filters and jobs (NamedFilter and ReportJob call these by name) ----
            ["ReportFilterAdd3"] = (s, c) =>
            {
                Check(c.P[2] == "personal" || c.P[2] == "global", "filterTypeNotSupported");
                Check(c.P[2] != "global" || s.Db.Select("access_functions", "profile", c.S.User["profile"], "right_name", "modify").Any(), "userNotAuthorizedToConfigureGlobalFilter");
                Check(c.P[0] != "" && !s.Db.Select("filters", "gui_description", c.P[0]).Any(f => s.Visible(c, f, "filter_type", "personal")), "filterNameNotUnique");
                int id = s.Db.NextId("filters", "filter_id");
                s.Db.Insert("filters", new Row { ["filter_id"] = id.ToString(), ["gui_description"] = c.P[0], ["info_text"] = c.P[1], ["filter_type"] = c.P[2],
                    ["creator_agent_name"] = c.User, ["create_time"] = Now, ["last_changed_time"] = Now, ["published"] = "0", ["published_areas"] = "",
                    ["filter_values"] = Concat(c, 3, 8), ["filter_intervals"] = c.P[11] }, c.Undo);
                c.Out["Id"] = new Num(id);
            },
            ["ReportFilterChange3"] = (s, c) =>
            {
                var f = s.Filter(c.N(0));
                Check(c.P[1] != "" && s.Db.Select("filters", "gui_description", c.P[1]).All(x => x == f || !s.Visible(c, x, "filter_type", "personal")), "filterNameNotUnique");
                s.Db.Update(f, new Row { ["gui_description"] = c.P[1], ["info_text"] = c.P[2], ["filter_values"] = Concat(c, 3, 8), ["filter_intervals"] = c.P[11], ["last_changed_time"] = Now }, c.Undo);
            },
            ["ReportFilterDel"] = (s, c) =>
            {
                var f = s.Filter(c.N(0));
                Check(!s.Db.Select("jobs", "filter_id", c.P[0]).Any(), "filterIsUsedInScheduledJob");
                Check(f["published"] != "1", "filterIsPublished");
                s.Db.Delete("filters", x => x == f, c.Undo);
            },
            ["RptSrvJobAdd3"] = (s, c) =>
            {
                var row = s.JobValues(c, 0, "");
                int id = s.Db.NextId("jobs", "job_id");
                var orgGui = (s.Db.First("orgareas", "orgarea_name", c.S.User["orgarea_name"]) ?? new Row())["gui_description"];
                row["job_id"] = id.ToString(); row["create_time"] = row["last_changed_time"] = Now;
                row["creator_agent_name"] = row["last_changed_agent_name"] = c.User;
                row["creator_first_name"] = row["last_changed_first_name"] = c.S.User["first_name"];
                row["creator_last_name"] = row["last_changed_last_name"] = c.S.User["last_name"];
                row["agent_orgarea_name"] = c.S.User["orgarea_name"]; row["agent_orgarea_gui_desc"] = orgGui;
                row["last_stop_time"] = ""; row["job_status"] = "1"; row["manual_start_pending"] = "0"; row["in_progress"] = "0";
                s.Db.Insert("jobs", row, c.Undo);
                c.Out["Id"] = new Num(id);
                c.Out["agent_orgarea_gui_desc"] = new Literal(orgGui);
            },
            ["RptSrvJobChange3"] = (s, c) =>
            {
                var j = s.Job(c.N(0));
                Check(j["in_progress"] != "1", "jobIsInProgress");
                var row = s.JobValues(c, 1, c.P[0]);
                var owner = s.Db.First("users", "user_name", c.P.Count > 34 ? c.P[34] : "") ?? s.Db.First("users", "user_name", j["creator_agent_name"]) ?? new Row();
                row["creator_agent_name"] = owner["user_name"]; row["creator_first_name"] = owner["first_name"]; row["creator_last_name"] = owner["last_name"];
                row["agent_orgarea_name"] = owner["orgarea_name"]; row["agent_orgarea_gui_desc"] = (s.Db.First("orgareas", "orgarea_name", owner["orgarea_name"]) ?? new Row())["gui_description"];
                row["last_changed_agent_name"] = c.User; row["last_changed_first_name"] = c.S.User["first_name"]; row["last_changed_last_name"] = c.S.User["last_name"];
                row["last_changed_time"] = Now;
                s.Db.Update(j, row, c.Undo);
            },
            ["RptSrvJobDel"] = (s, c) =>
            {
                var j = s.Job(c.N(0));
                Check(j["in_progress"] != "1", "jobIsInProgress");
                s.Db.Delete("jobs", x => x == j, c.Undo);
            },
            ["StatRptDispatcherI"] = (s, c) => s.Dispatch(c),
        };
    }
}
