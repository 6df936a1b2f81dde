/*
 * Loads the logged-in user's reporting data from the report server's stored procedures into lists,
 * and links rows to objects loaded earlier in the same Fill by searching those lists by name or
 * id. Each loader calls a parameterless procedure through rows, so a missing reply or a non-ok
 * result throws StoredProcedureException and stops Fill with only the lists loaded so far.
 * GetReportJobs can run again later to rebuild the jobs against the cached reports and filters.
 * The layout getters fetch binary layouts on demand, and static helpers parse and build the comma
 * lists stored in columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;
using BriraTor.ReportProtocol;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// What the client keeps from the database for the logged-in user. Fill loads every list in
    /// dependency order (formats before terms, terms before collections, collections before
    /// reports, reports and filters before jobs). Procedures and columns: see the top of DbPort.cs.
    /// </summary>
    public class DatabaseCache
    {
        /// <summary>
        /// Static, so every cache instance shares this one list; Fill writes into it with Set, and
        /// a new cache built later reuses the same list instead of a fresh one.
        /// </summary>
        public static TimeUnitList TimeUnits { get; private set; } = new TimeUnitList();

        public ParamList GlobalParams { get; private set; } = new ParamList();
        public AccessFunctionList AccessFunctions { get; private set; } = new AccessFunctionList();
        public OrgAreaList ReportAccessAreas { get; private set; } = new OrgAreaList();
        public List<FormulaFormat> AllFormulaFormats { get; private set; } = new List<FormulaFormat>();
        public List<Term> AllTerms { get; private set; } = new List<Term>();
        public List<StatCollection> AllCollections { get; private set; } = new List<StatCollection>();
        public List<StandardReport> AllStdReports { get; private set; } = new List<StandardReport>();
        public List<TailoredReportLayout> AllTailoredLayouts { get; private set; } = new List<TailoredReportLayout>();
        public CGObjectList<TailoredReport> AllTailoredReports { get; private set; } = new CGObjectList<TailoredReport>();
        public CGObjectList<NamedFilter> AllFilters { get; private set; } = new CGObjectList<NamedFilter>();
        public CGObjectList<ReportJob> AllJobs { get; private set; } = new CGObjectList<ReportJob>();
        public FavoriteReportList FavoriteReports { get; private set; } = new FavoriteReportList();
        public LatestReportList LatestReports { get; private set; } = new LatestReportList();
        public string XmlSchema { get; private set; } = "";

        /// <summary>
        /// Used only inside Fill, to attach each standard report's layout type by id.
        /// </summary>
        private List<StandardReportLayoutType> stdLayoutTypes = new List<StandardReportLayoutType>();

        /// <summary>
        /// Loads everything. No access function gives LoginException 24001, no org area 24002.
        /// </summary>
        public void Fill()
        {
            // Loaded first because the unit lists of collections and standard reports below are
            // resolved with TimeUnits.Get.
            foreach (KeyValueList row in rows("ReportTimeUnitGet"))
                TimeUnits.Set(row["time_unit"].ToString(), row["gui_description"].ToString());

            GlobalParams.FillFromDb();

            foreach (KeyValueList row in rows("ReportAccessFunctionGetByCurrent"))
                AccessFunctions.Add(new CGAccessFunction(row));
            // Each check runs right after its load, so a user without rights or areas fails before
            // the remaining procedures are called.
            if (AccessFunctions.Count == 0)
                throw new LoginException(this, "Fill", LoginResult.statAccessFunctionsMissing);

            foreach (KeyValueList row in rows("ReportOrgAreaGetByCurrent"))
                ReportAccessAreas.Add(new OrgArea(row));
            if (ReportAccessAreas.Count == 0)
                throw new LoginException(this, "Fill", LoginResult.noAreaAccess);
            foreach (KeyValueList row in rows("ReportSubAreaGetByCurrent"))
            {
                OrgArea area = ReportAccessAreas.Find(o => o.DbName == row["orgarea_name"].ToString());
                // Sub areas of an org area the user has no access to are dropped.
                if (area == null)
                    continue;
                SubArea sub = new SubArea(row["subarea_name"].ToString(), row["gui_description"].ToString());
                sub.Existing = row["existing"].ToBool();
                area.SubAreas.Add(sub);
            }

            foreach (KeyValueList row in rows("ReportFormulaFormatGet"))
                AllFormulaFormats.Add(new FormulaFormat(row));

            // Needs AllFormulaFormats, since MakeTerms looks up each term's format by format_name.
            AllTerms.AddRange(MakeTerms(rows("ReportTermGet")));

            foreach (KeyValueList row in rows("ReportStatCollectionGet"))
            {
                StatCollection sc = new StatCollection(row);
                foreach (string unit in SplitList(row["unit_list"].ToString()))
                {
                    // Each unit_list item is "time_unit:sp_name"; "day:StatDay,week" gives day
                    // with SpName "StatDay" and week with SpName "".
                    string[] parts = unit.Split(':');
                    StatCollectionUnit scu = new StatCollectionUnit();
                    scu.TimeUnit = TimeUnits.Get(parts[0]);
                    scu.SpName = parts.Length > 1 ? parts[1] : "";
                    sc.Units.Add(scu);
                }
                sc.Media = ParseMediaList(row["media_list"].ToString());
                // Unknown term names are logged and left out; the known ones keep their list
                // order.
                sc.Terms = findTerms(row["term_list"].ToString());
                AllCollections.Add(sc);
            }

            foreach (KeyValueList row in rows("ReportStdLayoutTypeGet"))
                stdLayoutTypes.Add(new StandardReportLayoutType(row));

            foreach (KeyValueList row in rows("ReportStdReportGet"))
            {
                StandardReport sr = new StandardReport(row);
                // A report whose collection or layout id matches nothing is still added, holding
                // whatever Find returns for no match.
                sr.StatCollection = AllCollections.Find(c => c.Id == row["collection_id"].ToInt());
                sr.StdLayoutType = stdLayoutTypes.Find(l => l.Id == row["layout_id"].ToInt());
                sr.Media = ParseMediaList(row["media_list"].ToString());
                sr.PublishedAreas = FindOrgAreas(row["published_areas"].ToString());
                // Unlike unit_list, time_units holds bare unit names with no procedure part.
                foreach (string unit in SplitList(row["time_units"].ToString()))
                    sr.Units.Add(new StandardReportUnit(sr, TimeUnits.Get(unit)));
                sr.Terms = findTerms(row["term_list"].ToString());
                AllStdReports.Add(sr);
            }

            foreach (KeyValueList row in rows("ReportTailoredLayoutGet"))
                AllTailoredLayouts.Add(new TailoredReportLayout(row));

            foreach (KeyValueList row in rows("ReportTailoredReportGet"))
                AllTailoredReports.Add(new TailoredReport(row));
            // Rows are sorted by formula_no so each report's Formulas list is in formula order
            // whatever order the rows arrive in; Cast gives the typed sequence that OrderBy needs.
            foreach (KeyValueList row in rows("ReportTailoredFormulaGet").Cast<KeyValueList>().OrderBy(r => r["formula_no"].ToInt()))
            {
                TailoredReport tr = AllTailoredReports.Find(r => r.Id == row["report_id"].ToInt());
                // Formula rows of a report that is not in AllTailoredReports are skipped.
                if (tr == null)
                    continue;
                // The report's own collection is passed, so the formula is built against that
                // collection.
                tr.Formulas.Add(MakeFormula(row["gui_description"].ToString(), row["formula_type"].ToString(),
                    row["format_name"].ToString(), row["data_formula"].ToString(), row["group_formula"].ToString(),
                    row["totaling_formula"].ToString(), tr.StatCollection));
            }

            foreach (KeyValueList row in rows("ReportFilterGet"))
            {
                NamedFilter nf = new NamedFilter(row);
                nf.FillFromStrings(row["filter_values"].ToString(), row["filter_intervals"].ToString());
                nf.PublishedAreas = FindOrgAreas(row["published_areas"].ToString());
                AllFilters.Add(nf);
            }

            foreach (KeyValueList row in rows("ReportFavoriteGetByCurrent"))
            {
                // findReport searches standard and then tailored reports by id; ids that match
                // neither are skipped.
                Report r = findReport(row["report_id"].ToInt());
                if (r != null)
                    FavoriteReports.Add(r);
            }
            foreach (KeyValueList row in rows("ReportLatestGetByCurrent"))
            {
                Report r = findReport(row["report_id"].ToInt());
                // Duplicates and rows past MaxCount are skipped; inserting at Count appends, so
                // the list keeps the order of the rows.
                if (r != null && !LatestReports.IsLatestReport(r) && LatestReports.Count < LatestReportList.MaxCount)
                    LatestReports.Insert(LatestReports.Count, r);
            }

            // With several rows the last one wins; with none XmlSchema stays "".
            foreach (KeyValueList row in rows("ReportXmlSchemaGet"))
                XmlSchema = row["xml_schema"].ToString();

            // Run last because jobs link to the reports and filters loaded above.
            GetReportJobs();
        }

        /// <summary>
        /// Reloads AllJobs, attaching each job's report and its named or inline filter.
        /// </summary>
        public void GetReportJobs()
        {
            // Jobs are built in a new list and assigned only at the end, so if a call throws, the
            // previous AllJobs stays in place.
            CGObjectList<ReportJob> jobs = new CGObjectList<ReportJob>();
            foreach (KeyValueList row in rows("RptSrvJobGet"))
            {
                ReportJob job = new ReportJob(row);
                job.Report = findReport(row["report_id"].ToInt());
                int filterId = row["filter_id"].ToInt();
                // A non-zero filter_id takes the named filter from AllFilters (no match leaves
                // Filter as Find's result); only with id 0 and a non-empty values or intervals
                // string is an inline ScheduledFilter built, otherwise the job gets no filter.
                if (filterId != 0)
                {
                    job.Filter = AllFilters.Find(f => f.Id == filterId);
                }
                else if (row["filter_values"].ToString() != "" || row["filter_intervals"].ToString() != "")
                {
                    ScheduledFilter sf = new ScheduledFilter();
                    sf.FillFromStrings(row["filter_values"].ToString(), row["filter_intervals"].ToString());
                    job.Filter = sf;
                }
                jobs.Add(job);
            }
            AllJobs = jobs;
        }

        /// <summary>
        /// The .rpt bytes of a standard report for one time unit (base64 in the database reply).
        /// </summary>
        public byte[] GetStandardReportLayout(int reportId, TimeUnit timeUnit)
        {
            CallSpMsg spc = new CallSpMsg("ReportStdReportLayoutGet");
            spc.Params.Add(new Num(reportId));
            // The order of the parameters must match the procedure: report id, then the time
            // unit's database name.
            spc.Params.Add(new Literal(timeUnit.DbName));
            return layoutObject(spc);
        }

        public byte[] GetTailoredLayoutObject(int layoutId)
        {
            CallSpMsg spc = new CallSpMsg("ReportTailoredLayoutObjectGet");
            spc.Params.Add(new Num(layoutId));
            return layoutObject(spc);
        }

        private static byte[] layoutObject(CallSpMsg spc)
        {
            // Only the first row is decoded; no row gives null, and text that is not valid base64
            // makes Convert.FromBase64String throw FormatException.
            foreach (KeyValueList row in DbPort.GetDataSet(spc))
                return Convert.FromBase64String(row["layout_object"].ToString());
            return null;
        }

        /// <summary>
        /// The published org areas from a comma list of names; a name the user has no access to
        /// still gets an area object.
        /// </summary>
        public List<OrgArea> FindOrgAreas(string names)
        {
            List<OrgArea> result = new List<OrgArea>();
            foreach (string name in SplitList(names))
                result.Add(ReportAccessAreas.Find(o => o.DbName == name) ?? new OrgArea(name, name));
            return result;
        }

        /// <summary>
        /// Internal because DbPort.ReportLegacyGetStoredProcColumns builds terms with it too;
        /// AllFormulaFormats must already be loaded or no format is found.
        /// </summary>
        internal List<Term> MakeTerms(MetaList dbRows)
        {
            List<Term> result = new List<Term>();
            foreach (KeyValueList row in dbRows)
            {
                string format = row["format_name"].ToString();
                result.Add(new Term(row, AllFormulaFormats.Find(f => f.DbName == format)));
            }
            return result;
        }

        private List<Term> findTerms(string names)
        {
            List<Term> result = new List<Term>();
            foreach (string name in SplitList(names))
            {
                Term t = AllTerms.Find(t1 => t1.DbName == name);
                if (t != null)
                    result.Add(t);
                else
                    LogHandler.LogError(this, "findTerms", "Unknown term " + name);
            }
            return result;
        }

        private Report findReport(int reportId)
        {
            // Standard reports are searched first, so this relies on report ids being unique over
            // both lists.
            Report r = AllStdReports.Find(s => s.Id == reportId);
            if (r == null)
                r = AllTailoredReports.Find(t => t.Id == reportId);
            return r;
        }

        private static MetaList rows(string procName)
        {
            // Throws through DbPort.RunSp on no reply or a non-ok result code.
            return DbPort.GetDataSet(new CallSpMsg(procName));
        }

        /// <summary>
        /// Builds a formula from its stored form (internal representation).
        /// </summary>
        public static TailoredReportFormula MakeFormula(string guiDescription, string formulaType, string formatName,
            string data, string group, string totaling, StatCollection collection)
        {
            // Any formulaType other than "simple" becomes a complex formula; a simple formula
            // keeps only the data formula, and empty data leaves the parser as constructed.
            if (formulaType == "simple")
            {
                TailoredReportSimpleFormula f = new TailoredReportSimpleFormula(guiDescription, collection,
                    DbPort.DbCache.AllFormulaFormats.Find(ff => ff.DbName == formatName));
                if (data != "")
                    f.SimpleFormulaParser.InternalRepresentation = data;
                return f;
            }
            return new TailoredReportComplexFormula(guiDescription, data, group, totaling, collection);
        }

        /// <summary>
        /// "a,b,c" into its items; "" gives none.
        /// </summary>
        public static List<string> SplitList(string list)
        {
            // Empty entries are removed before trimming, so " a, ,b," gives "a", "" and "b": a
            // blank item survives as "".
            return list.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }

        /// <summary>
        /// "call:incoming,email:outgoing" into media.
        /// </summary>
        public static List<ReportMedia> ParseMediaList(string list)
        {
            List<ReportMedia> result = new List<ReportMedia>();
            foreach (string item in SplitList(list))
            {
                string[] parts = item.Split(':');
                // Each item must be "media:direction" with exact member names of the Media and
                // Direction enums; a missing colon or an unknown name throws, which stops Fill.
                result.Add(new ReportMedia((Media)Enum.Parse(typeof(Media), parts[0]),
                    (Direction)Enum.Parse(typeof(Direction), parts[1])));
            }
            return result;
        }

        public static string MediaListToString(List<ReportMedia> media)
        {
            // Builds the form ParseMediaList reads: enum names joined by ":" and items by ","
            // without spaces, so the result parses back to the same media.
            return string.Join(",", media.Select(m => m.Media.ToString() + ":" + m.Direction.ToString()));
        }
    }
}
