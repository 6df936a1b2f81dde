/*
 * Represents a user-built report: it is created empty, read from a database row, cloned or copied
 * for editing, or imported from XML. References such as the collection, unit, layout and terms are
 * resolved through DbPort.DbCache or DatabaseCache. Saving runs a report stored procedure and then
 * one formula procedure per column. AddToDb must read the new Id before adding formulas, because
 * every formula call carries that Id. The cache overrides keep AllTailoredReports sorted by
 * GuiName. Export and Import round-trip the report as XML, with references written by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;
using BriraTor.ReportProtocol;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// A report the user builds: one stat collection and time unit, a layout, grouping terms and
    /// formulas (columns). Personal or global; built-in ones cannot be changed.
    /// </summary>
    public class TailoredReport : Report
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TailoredReport() : base()
        {
            // TimeUnit and Layout start null, so Complete stays false until both are chosen.
            TimeUnit = null;
            Layout = null;
            Formulas = new List<TailoredReportFormula>();
            Groupings = new List<Term>();
            Global = false;
            Builtin = false;
            CreatorAgentName = "";
            // Placeholder times; AddToDb replaces them with the save time.
            CreateTime = DateTime.Now;
            LastChangingAgentName = "";
            LastChangedTime = DateTime.Now;
        }

        /// <summary>
        /// Constructor from database row. Collection, unit, layout, groupings, media and published
        /// areas are looked up in the cache, which must hold them; formulas are added by the cache.
        /// </summary>
        public TailoredReport(KeyValueList dbRow) : base(dbRow)
        {
            // The collection is matched on the row's numeric collection_id, and the layout below
            // on layout_id.
            StatCollection = DbPort.DbCache.AllCollections.Find(c => c.Id == dbRow["collection_id"].ToInt());
            TimeUnit = DatabaseCache.TimeUnits.Get(dbRow["time_unit"].ToString());
            Layout = DbPort.DbCache.AllTailoredLayouts.Find(l => l.Id == dbRow["layout_id"].ToInt());
            Media = DatabaseCache.ParseMediaList(dbRow["media_list"].ToString());
            PublishedAreas = DbPort.DbCache.FindOrgAreas(dbRow["published_areas"].ToString());
            Formulas = new List<TailoredReportFormula>();
            Groupings = new List<Term>();
            // A grouping name that matches no term is skipped silently here, whereas Import throws
            // on one.
            foreach (string name in DatabaseCache.SplitList(dbRow["grouping_list"].ToString()))
            {
                // Searches every cached term, not only the collection's terms as Import does.
                Term t = DbPort.DbCache.AllTerms.Find(t1 => t1.DbName == name);
                if (t != null)
                    Groupings.Add(t);
            }
            Global = dbRow["global"].ToBool();
            Builtin = dbRow["builtin"].ToBool();
            CreatorAgentName = dbRow["creator_agent_name"].ToString();
            // Times are stored as database date strings and converted with CGDateTime.
            CreateTime = CGDateTime.DbDateTimeToDateTime(dbRow["create_time"].ToString());
            LastChangingAgentName = dbRow["last_changed_agent_name"].ToString();
            LastChangedTime = CGDateTime.DbDateTimeToDateTime(dbRow["last_changed_time"].ToString());
            DisablePageHeader = dbRow["disable_page_header"].ToBool();
            DisableGroupHeader = dbRow["disable_group_header"].ToBool();
            DisableGroupSeparator = dbRow["disable_group_separator"].ToBool();
            DisableGroupFooter = dbRow["disable_group_footer"].ToBool();
            EnableGroupPageBreak = dbRow["enable_group_page_break"].ToBool();
            DisableTotaling = dbRow["disable_totaling"].ToBool();
            DisableDrillDown = dbRow["disable_drill_down"].ToBool();
            WideColumns = dbRow["wide_columns"].ToBool();
        }

        #region Properties

        public TimeUnit TimeUnit { get; set; }
        public TailoredReportLayout Layout { get; set; }
        public List<TailoredReportFormula> Formulas { get; set; }
        public List<Term> Groupings { get; set; }
        public bool Global { get; set; }
        public bool Builtin { get; set; }
        public string CreatorAgentName { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Private setters: only the constructors, CopyFields, AddToDb and ChangeInDb change who
        /// last changed the report and when.
        /// </summary>
        public string LastChangingAgentName { get; private set; }
        public DateTime LastChangedTime { get; private set; }

        public bool DisablePageHeader { get; set; }
        public bool DisableGroupHeader { get; set; }
        public bool DisableGroupSeparator { get; set; }
        public bool DisableGroupFooter { get; set; }
        public bool EnableGroupPageBreak { get; set; }
        public bool DisableTotaling { get; set; }
        public bool DisableDrillDown { get; set; }
        public bool WideColumns { get; set; }

        #endregion

        /// <summary>
        /// A run defaults to the report's own unit, which is still null on a fresh report.
        /// </summary>
        public override TimeUnit DefaultTimeUnit
        {
            get { return TimeUnit; }
        }

        /// <summary>
        /// Requires Layout to be set.
        /// </summary>
        public override LayoutType GetLayoutType()
        {
            return Layout.LayoutType;
        }

        /// <summary>
        /// Preview column names: grouping names first, then formula descriptions. For example, two
        /// groupings and three formulas give five entries in that order.
        /// </summary>
        public override List<string> GetPreviewTermGuiDesc()
        {
            List<string> result = Groupings.Select(t => t.GuiName).ToList();
            result.AddRange(Formulas.Select(f => f.GuiDescription));
            return result;
        }

        /// <summary>
        /// Complete when named, with collection, unit and layout, and at least one formula, each
        /// named and validated.
        /// </summary>
        public override bool Complete
        {
            get
            {
                // Formulas.All is true on an empty list, hence the separate Count > 0 test. A
                // report with one formula whose ValidatedOk is false counts as incomplete.
                return !string.IsNullOrWhiteSpace(GuiName)
                    && StatCollection != null && TimeUnit != null && Layout != null
                    && Formulas.Count > 0
                    && Formulas.All(f => f.ValidatedOk && !string.IsNullOrWhiteSpace(f.GuiDescription));
            }
        }

        /// <summary>
        /// The clone keeps a link to this report through Original; Copy clears that link.
        /// </summary>
        public TailoredReport Clone()
        {
            TailoredReport tr = new TailoredReport();
            tr.CopyFields(this);
            tr.Original = this;
            return tr;
        }

        /// <summary>
        /// An unsaved duplicate: Id 0, no Original and not built-in, so it saves as new.
        /// </summary>
        public TailoredReport Copy()
        {
            TailoredReport tr = Clone();
            tr.Id = 0;
            tr.Original = null;
            tr.Builtin = false;
            return tr;
        }

        protected override void CopyFields(CGObject template)
        {
            // template must be a TailoredReport. The base fields are copied first, then the fields
            // below.
            TailoredReport t = template as TailoredReport;
            base.CopyFields(template);

            TimeUnit = t.TimeUnit;
            Layout = t.Layout;
            // Formulas are cloned one by one, so editing the clone's formulas leaves the source
            // untouched. Groupings gets a new list that holds the same Term objects, and TimeUnit
            // and Layout are shared references.
            Formulas = t.Formulas.Select(f => f.Clone()).ToList();
            Groupings = new List<Term>(t.Groupings);
            Global = t.Global;
            Builtin = t.Builtin;
            CreatorAgentName = t.CreatorAgentName;
            CreateTime = t.CreateTime;
            LastChangingAgentName = t.LastChangingAgentName;
            LastChangedTime = t.LastChangedTime;
            DisablePageHeader = t.DisablePageHeader;
            DisableGroupHeader = t.DisableGroupHeader;
            DisableGroupSeparator = t.DisableGroupSeparator;
            DisableGroupFooter = t.DisableGroupFooter;
            EnableGroupPageBreak = t.EnableGroupPageBreak;
            DisableTotaling = t.DisableTotaling;
            DisableDrillDown = t.DisableDrillDown;
            WideColumns = t.WideColumns;
        }

        /// <summary>
        /// Compares everything the workspace edits; creator and times are left out.
        /// </summary>
        public override bool SameContent(object obj)
        {
            TailoredReport t = obj as TailoredReport;
            if (!base.SameContent(t))
                return false;

            // Builtin, the creator and the times are left out of this check, so a Clone compares
            // equal to its source.
            if (TimeUnit != t.TimeUnit || Layout != t.Layout || Global != t.Global
                || DisablePageHeader != t.DisablePageHeader || DisableGroupHeader != t.DisableGroupHeader
                || DisableGroupSeparator != t.DisableGroupSeparator || DisableGroupFooter != t.DisableGroupFooter
                || EnableGroupPageBreak != t.EnableGroupPageBreak || DisableTotaling != t.DisableTotaling
                || DisableDrillDown != t.DisableDrillDown || WideColumns != t.WideColumns)
                return false;

            // Order matters here: the same terms in another order count as a change.
            if (!Groupings.SequenceEqual(t.Groupings))
                return false;

            // Formulas are compared by position, so swapping two columns counts as a change.
            if (Formulas.Count != t.Formulas.Count)
                return false;
            for (int i = 0; i < Formulas.Count; i++)
            {
                if (!Formulas[i].SameContent(t.Formulas[i]))
                    return false;
            }
            return true;
        }

        #region CRUD

        /// <summary>
        /// The parameter order must match ReportTailoredReportAdd; ReportTailoredReportChange takes
        /// the id first and then the same list.
        /// </summary>
        private void addReportParams(CallSpMsg spc)
        {
            // Flags go as 1 or 0; the remaining order must keep matching both procedures.
            spc.Params.Add(new Literal(GuiName));
            spc.Params.Add(new Literal(InfoText));
            spc.Params.Add(new Num(StatCollection.Id));
            spc.Params.Add(new Literal(TimeUnit.DbName));
            spc.Params.Add(new Num(Layout.Id));
            spc.Params.Add(new Num(Global ? 1 : 0));
            spc.Params.Add(new Num(DisablePageHeader ? 1 : 0));
            spc.Params.Add(new Num(DisableGroupHeader ? 1 : 0));
            spc.Params.Add(new Num(DisableGroupSeparator ? 1 : 0));
            spc.Params.Add(new Num(DisableGroupFooter ? 1 : 0));
            spc.Params.Add(new Num(EnableGroupPageBreak ? 1 : 0));
            spc.Params.Add(new Num(DisableTotaling ? 1 : 0));
            spc.Params.Add(new Num(DisableDrillDown ? 1 : 0));
            spc.Params.Add(new Num(WideColumns ? 1 : 0));
            spc.Params.Add(new Literal(DatabaseCache.MediaListToString(Media)));
            // Groupings go as comma-joined DbNames; terms named region and product give
            // "region,product".
            spc.Params.Add(new Literal(string.Join(",", Groupings.Select(t => t.DbName))));
        }

        /// <summary>
        /// One call per formula, in column order, after the report itself is added or changed.
        /// </summary>
        private void addFormulasToDb()
        {
            // Columns are numbered from 1, so Formulas[2] is sent as position 3.
            for (int i = 0; i < Formulas.Count; i++)
            {
                // Each call shares the report's Transaction.
                CallSpMsg spc = new CallSpMsg("ReportTailoredFormulaAdd", Transaction as Transaction);
                spc.Params.Add(new Num(Id));
                spc.Params.Add(new Num(i + 1));
                spc.Params.Add(new Literal(Formulas[i].GuiDescription));
                // Both branches send the same number of parameters. A simple formula sends its
                // format and parsed internal text with empty group and totaling parts; a complex
                // one sends an empty format and its three internal texts.
                TailoredReportSimpleFormula simple = Formulas[i] as TailoredReportSimpleFormula;
                if (simple != null)
                {
                    spc.Params.Add(new Literal("simple"));
                    spc.Params.Add(new Literal(simple.FormulaFormat == null ? "" : simple.FormulaFormat.DbName));
                    spc.Params.Add(new Literal(simple.SimpleFormulaParser.InternalRepresentation));
                    spc.Params.Add(new Literal(""));
                    spc.Params.Add(new Literal(""));
                }
                else
                {
                    // Any formula that is not simple is taken as complex.
                    TailoredReportComplexFormula complex = Formulas[i] as TailoredReportComplexFormula;
                    spc.Params.Add(new Literal("complex"));
                    spc.Params.Add(new Literal(""));
                    spc.Params.Add(new Literal(complex.DataFormula));
                    spc.Params.Add(new Literal(complex.GroupFormula));
                    spc.Params.Add(new Literal(complex.TotalingFormula));
                }
                DbPort.RunSp(spc);
            }
        }

        protected override void AddToDb()
        {
            CallSpMsg spc = new CallSpMsg("ReportTailoredReportAdd", Transaction as Transaction);
            addReportParams(spc);
            // The new report's id comes back as an output parameter and must be stored before
            // addFormulasToDb, because each formula call sends Id.
            spc.AddOutParam("Id", DbType.INT);
            SpResult spr = DbPort.RunSp(spc);
            Id = spr["Id"].ToInt();
            addFormulasToDb();

            // Creator and times are set locally from the current user and clock, not read back
            // from the database.
            CreatorAgentName = ReportUser.CurrentUser.UserName;
            CreateTime = DateTime.Now;
            LastChangingAgentName = CreatorAgentName;
            LastChangedTime = CreateTime;

            // Only global reports are written to the admin log; personal ones are not.
            if (Global) ReportAdminLog.LogReportCreate(this);
        }

        protected override void ChangeInDb()
        {
            // The change procedure drops the report's formulas; they are all added again.
            CallSpMsg spc = new CallSpMsg("ReportTailoredReportChange", Transaction as Transaction);
            // The change procedure takes the id first, then the same list as the add procedure.
            spc.Params.Add(new Num(Id));
            addReportParams(spc);
            DbPort.RunSp(spc);
            addFormulasToDb();

            // Only the last-changed fields move; the creator and create time stay as they were.
            LastChangingAgentName = ReportUser.CurrentUser.UserName;
            LastChangedTime = DateTime.Now;

            if (Global) ReportAdminLog.LogReportModify(this);
        }

        /// <summary>
        /// Removes the report row by Id, and logs the removal only when the report is global.
        /// </summary>
        protected override void DelInDb()
        {
            CallSpMsg spc = new CallSpMsg("ReportTailoredReportDel", Transaction as Transaction);
            spc.Params.Add(new Num(Id));
            DbPort.RunSp(spc);

            if (Global) ReportAdminLog.LogReportDelete(this);
        }

        #endregion

        #region Cache

        protected override void RemoveFromCache()
        {
            // Removal from the cache is by DbName, not by object identity.
            DbPort.DbCache.AllTailoredReports.RemoveByDBName(DbName);
        }

        protected override void AddToCache()
        {
            DbPort.DbCache.AllTailoredReports.Add(this);
            // The list is re-sorted after every add, so a new or renamed report lands in GuiName
            // order. CompareTo on strings is culture-sensitive.
            DbPort.DbCache.AllTailoredReports.Sort(
                delegate(TailoredReport t1, TailoredReport t2)
                {
                    return t1.GuiName.CompareTo(t2.GuiName);
                });
        }

        #endregion

        #region Import/Export

        /// <summary>
        /// Writes the report as XML: collection by collection_name, unit, layout and formats by
        /// name, terms by database name, formulas in internal representation.
        /// </summary>
        public void Export(string fileName)
        {
            // StatCollection and TimeUnit must be set; a missing Layout is written as an empty
            // name and missing InfoText as empty text. Boolean flags are written as "true" or
            // "false", which the bool? casts in Import read back.
            XElement root = new XElement("tailoredReport",
                new XAttribute("name", GuiName),
                new XAttribute("info", InfoText ?? ""),
                new XAttribute("collection", StatCollection.CollectionName),
                new XAttribute("timeUnit", TimeUnit.DbName),
                new XAttribute("layout", Layout == null ? "" : Layout.GuiName),
                new XAttribute("media", DatabaseCache.MediaListToString(Media)),
                new XAttribute("groupings", string.Join(",", Groupings.Select(t => t.DbName))),
                new XAttribute("disablePageHeader", DisablePageHeader),
                new XAttribute("disableGroupHeader", DisableGroupHeader),
                new XAttribute("disableGroupSeparator", DisableGroupSeparator),
                new XAttribute("disableGroupFooter", DisableGroupFooter),
                new XAttribute("enableGroupPageBreak", EnableGroupPageBreak),
                new XAttribute("disableTotaling", DisableTotaling),
                new XAttribute("disableDrillDown", DisableDrillDown),
                new XAttribute("wideColumns", WideColumns));
            foreach (TailoredReportFormula f in Formulas)
            {
                // Formulas are written as child elements in column order. Simple ones carry a
                // format attribute and a data element; complex ones carry data, group and totaling
                // elements.
                XElement e = new XElement("formula", new XAttribute("name", f.GuiDescription));
                TailoredReportSimpleFormula simple = f as TailoredReportSimpleFormula;
                if (simple != null)
                {
                    e.Add(new XAttribute("type", "simple"),
                        new XAttribute("format", simple.FormulaFormat == null ? "" : simple.FormulaFormat.DbName),
                        new XElement("data", simple.SimpleFormulaParser.InternalRepresentation));
                }
                else
                {
                    TailoredReportComplexFormula complex = f as TailoredReportComplexFormula;
                    e.Add(new XAttribute("type", "complex"),
                        new XElement("data", complex.DataFormula),
                        new XElement("group", complex.GroupFormula),
                        new XElement("totaling", complex.TotalingFormula));
                }
                root.Add(e);
            }
            // Save overwrites any existing file of that name.
            root.Save(fileName);
        }

        /// <summary>
        /// Reads a file written by Export into a new, unsaved personal report. A collection, unit,
        /// layout or term that the cache does not hold makes it throw.
        /// </summary>
        public static TailoredReport Import(string fileName)
        {
            // XElement.Load throws on a missing file or malformed XML.
            XElement root = XElement.Load(fileName);
            if (root.Name != "tailoredReport")
                throw new ReportException("TailoredReport", "Import", "Not a tailored report file: " + fileName);

            TailoredReport tr = new TailoredReport();
            tr.GuiName = (string)root.Attribute("name");
            tr.InfoText = (string)root.Attribute("info") ?? "";
            string collectionName = (string)root.Attribute("collection");
            // The collection is matched by CollectionName, not by Id, so the file can be loaded
            // into another database's cache.
            tr.StatCollection = DbPort.DbCache.AllCollections.Find(c => c.CollectionName == collectionName);
            if (tr.StatCollection == null)
                throw new ReportException("TailoredReport", "Import", "Unknown statistics collection " + collectionName);
            tr.TimeUnit = DatabaseCache.TimeUnits.Get((string)root.Attribute("timeUnit"));
            string layoutName = (string)root.Attribute("layout");
            // The layout is matched by GuiName, the name Export writes.
            tr.Layout = DbPort.DbCache.AllTailoredLayouts.Find(l => l.GuiName == layoutName);
            if (tr.Layout == null)
                throw new ReportException("TailoredReport", "Import", "Unknown layout " + layoutName);
            tr.Media = DatabaseCache.ParseMediaList((string)root.Attribute("media") ?? "");
            // A missing groupings attribute is read as empty text.
            foreach (string name in DatabaseCache.SplitList((string)root.Attribute("groupings") ?? ""))
            {
                // Terms must belong to the imported collection, which is stricter than the row
                // constructor's search of all cached terms.
                Term t = tr.StatCollection.Terms.Find(t1 => t1.DbName == name);
                if (t == null)
                    throw new ReportException("TailoredReport", "Import", "Unknown grouping term " + name);
                tr.Groupings.Add(t);
            }
            // A missing flag attribute defaults to false, so files without these flags still load.
            tr.DisablePageHeader = (bool?)root.Attribute("disablePageHeader") ?? false;
            tr.DisableGroupHeader = (bool?)root.Attribute("disableGroupHeader") ?? false;
            tr.DisableGroupSeparator = (bool?)root.Attribute("disableGroupSeparator") ?? false;
            tr.DisableGroupFooter = (bool?)root.Attribute("disableGroupFooter") ?? false;
            tr.EnableGroupPageBreak = (bool?)root.Attribute("enableGroupPageBreak") ?? false;
            tr.DisableTotaling = (bool?)root.Attribute("disableTotaling") ?? false;
            tr.DisableDrillDown = (bool?)root.Attribute("disableDrillDown") ?? false;
            tr.WideColumns = (bool?)root.Attribute("wideColumns") ?? false;
            // The report keeps the defaults Global false and Builtin false, so it becomes
            // personal. The creator is the current user, or empty when there is none.
            tr.CreatorAgentName = ReportUser.CurrentUser == null ? "" : ReportUser.CurrentUser.UserName;

            foreach (XElement e in root.Elements("formula"))
            {
                // DatabaseCache.MakeFormula builds each formula from its type text against the
                // imported collection; missing parts are passed as empty text.
                tr.Formulas.Add(DatabaseCache.MakeFormula((string)e.Attribute("name"), (string)e.Attribute("type"),
                    (string)e.Attribute("format") ?? "", (string)e.Element("data") ?? "", (string)e.Element("group") ?? "",
                    (string)e.Element("totaling") ?? "", tr.StatCollection));
            }
            return tr;
        }

        #endregion
    }
}
