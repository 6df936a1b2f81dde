/*
 * Plain data classes for the report library, mostly filled from database rows: log entries, job
 * owners, application parameters, and statistics collections with their units, media and terms.
 * Constructors that take a KeyValueList read named columns and convert them with ToString, ToInt,
 * ToBool or Enum.Parse, so each row must carry those columns with convertible values. ParamList
 * loads itself through a stored-procedure call on DbPort. Term.FilterGetValueSet either builds
 * values from a TimePeriod or asks DbPort for them.
 */
using System;
using System.Collections.Generic;
using InformantAPI = BriraTor.InformantAPI;
using ReportProtocol = BriraTor.ReportProtocol;
using CGCommon = BriraTor.CGCommon;
using System.Data.Common;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// Read-only record of one job log event; the constructor sets every property once.
    /// </summary>
    public class ReportJobLogItem
    {
        public JobLogEventType EventType { get; private set; }
        public DateTime EventTime { get; private set; }
        public string EventText { get; private set; }
        public string JobGuiDesc { get; private set; }
        public string CreatorAgentName { get; private set; }
        public bool LastRunOk { get; private set; }

        public ReportJobLogItem(JobLogEventType eventType, DateTime eventTime, string eventText, string jobGuiDesc, string creatorAgentName, bool lastRunOk)
        {
            this.EventType = eventType;
            this.EventTime = eventTime;
            this.EventText = eventText;
            this.JobGuiDesc = jobGuiDesc;
            this.CreatorAgentName = creatorAgentName;
            this.LastRunOk = lastRunOk;
        }
    }

    public class ReportJobValidOwner
    {
        public string UserName { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        /// <summary>
        /// Joins the owner's fields into one display text of the form UserName, FirstName LastName
        /// (OrgAreaGuiDesc).
        /// </summary>
        public string AggregateName
        {
            get
            {
                return this.UserName + ", " + this.FirstName + " " + this.LastName + " (" + this.OrgAreaGuiDesc + ")";
            }
        }
        public string OrgAreaName { get; private set; }
        public string OrgAreaGuiDesc { get; private set; }

        public ReportJobValidOwner(string userName, string firstName, string lastName, string orgAreaName, string orgAreaGuiDesc)
        {
            this.UserName = userName;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.OrgAreaName = orgAreaName;
            this.OrgAreaGuiDesc = orgAreaGuiDesc;
        }
    }

    public class ParamList : InformantAPI.KeyValueList
    {
        public ParamList(): base()
        {
        }

        /// <summary>
        /// Calls the ParamGetByAppCurrent procedure with the single argument "report" and stores
        /// each returned row's param_value under its param_name.
        /// </summary>
        public void FillFromDb()
        {
            ReportProtocol.CallSpMsg getListMsg = new ReportProtocol.CallSpMsg("ParamGetByAppCurrent", null, null);
            getListMsg.Params.Add(new InformantAPI.Literal("report"));
            InformantAPI.MetaList dbRows = DbPort.GetDataSet(getListMsg);

            foreach (InformantAPI.KeyValueList row in dbRows)
            {
                row.AllowNonExistingKeys = false;
                // Written through base because the new indexer below has only a getter.
                base[row["param_name"].ToString()] = row["param_value"];
            }
        }

        /// <summary>
        /// Hides the base indexer so that reads return text. Callers that need a number or a flag
        /// use AsInt or AsBool on the same key.
        /// </summary>
        public new string this[string key]
        {
            get
            {
                return base[key].ToString();
            }
        }

        public int AsInt(string key)
        {
            return base[key].ToInt();
        }

        public bool AsBool(string key)
        {
            return base[key].ToBool();
        }
    }

    public class StatCollection : CGCommon.CGObject
    {
        public string CollectionName { get; set; } 
        public StatisticsPerspective StatPerspective { get; set; }
        public string InfoText { get; set; }
        public bool OrgAreaCollection { get; set; } 
        public bool HasArealistParam { get; set; } 
        public bool HasErrandlistParam { get; set; } 
        public bool HasLanguageParam { get; set; }

        public List<StatCollectionUnit> Units { get; set; }
        public List<ReportMedia> Media { get; set; }
        public List<Term> Terms { get; set; }
        public bool SupportsTailoredReports { get; set; }

        /// <summary>
        /// CGObject receives collection_id and gui_description; the other columns fill the
        /// properties below.
        /// </summary>
        public StatCollection(InformantAPI.KeyValueList dbRow)
            : base(dbRow["collection_id"].ToInt(), dbRow["gui_description"].ToString())
        {
            this.CollectionName = dbRow["collection_name"].ToString();
            this.InfoText = dbRow["info_text"].ToString();
            // Enum.Parse matches the column text against the StatisticsPerspective member names
            // and throws when none fits.
            this.StatPerspective = (StatisticsPerspective)Enum.Parse(typeof(StatisticsPerspective), dbRow["stat_perspective"].ToString());
            this.OrgAreaCollection = dbRow["orgarea_collection"].ToBool();
            this.HasArealistParam = dbRow["has_arealist_param"].ToBool();
            this.HasErrandlistParam = dbRow["has_errandlist_param"].ToBool();
            this.HasLanguageParam = dbRow["has_language_param"].ToBool();

            // The three lists start empty for every collection built from a row.
            this.Units = new List<StatCollectionUnit>();
            this.Media = new List<ReportMedia>();
            this.Terms = new List<Term>();

            this.SupportsTailoredReports = dbRow["supports_tailored_reports"].ToBool();
        }
    }

    public class StatCollectionUnit
    {
        public TimeUnit TimeUnit { get; set; }
        public string SpName { get; set; }

        public StatCollectionUnit()
        {
        }
    }

    public class ReportMedia
    {
        public Media Media { get; set; }
        public Direction Direction { get; set; }

        /// <summary>
        /// Without arguments, the media defaults to an incoming call.
        /// </summary>
        public ReportMedia()
        {
            this.Media = Media.call;
            this.Direction = Direction.incoming;
        }

        public ReportMedia(Media media, Direction direction)
        {
            this.Media = media;
            this.Direction = direction;
        }
    }

    public class Term : CGCommon.CGObject
    {
        public bool ColumnTerm { get; private set; }
        public bool DimensionalTerm { get; private set; }
        public TermDataType TermDatatype { get; private set; }
        public TimeUnit TimeUnitRestriction { get; private set; }
        public bool CurrentConfigFiltering { get; private set; }
        public bool HistoricConfigFiltering { get; private set; }
        public bool ManualConfigFiltering { get; private set; }
        public string DetailFormulaMacro { get; private set; }
        public string GroupingFormulaMacro { get; private set; }
        public string SummaryFormulaMacro { get; private set; }
        public TermCategory? TermCategory { get; private set; }
        public FormulaFormat DefaultFormulaFormat { get;private set; }

        /// <summary>
        /// ff is kept as the default formula format; it does not come from the row.
        /// </summary>
        public Term(InformantAPI.KeyValueList dbRow, FormulaFormat ff)
            : base(dbRow["term_name"].ToString(), dbRow["gui_description"].ToString())
        {
            this.ColumnTerm = dbRow["column_term"].ToBool();
            this.DimensionalTerm = dbRow["dimensional_term"].ToBool();
            this.TermDatatype = getTermDataType(dbRow["term_datatype"].ToString());
            // An empty time_unit means no restriction and leaves null. Any other value is looked
            // up in DatabaseCache.TimeUnits.
            this.TimeUnitRestriction = dbRow["time_unit"].ToString() == "" ? null : DatabaseCache.TimeUnits.Get(dbRow["time_unit"].ToString());
            this.CurrentConfigFiltering = dbRow["current_config_filtering"].ToBool();
            this.HistoricConfigFiltering = dbRow["historic_config_filtering"].ToBool();
            this.ManualConfigFiltering = dbRow["manual_config_filtering"].ToBool();
            this.DetailFormulaMacro = dbRow["data_formula_macro"].ToString();
            this.GroupingFormulaMacro = dbRow["group_formula_macro"].ToString();
            this.SummaryFormulaMacro = dbRow["totaling_formula_macro"].ToString();
            // An empty term_category leaves the nullable property null; any other text is parsed
            // as a TermCategory member name.
            this.TermCategory = (dbRow["term_category"].ToString() == "") ? null : (TermCategory?)Enum.Parse(typeof(TermCategory), dbRow["term_category"].ToString());
            this.DefaultFormulaFormat = ff;
        }

        /// <summary>
        /// Only the four texts string, boolean, integer and real are accepted. Any other value,
        /// including an empty one, throws.
        /// </summary>
        private static TermDataType getTermDataType(string stringValue)
        {
            switch (stringValue)
            {
                case "string":
                    return TermDataType.StringTerm;

                case "boolean":
                    return TermDataType.BooleanTerm;

                case "integer":
                    return TermDataType.IntegerTerm;

                case "real":
                    return TermDataType.RealTerm;

                default:
                    throw new ArgumentOutOfRangeException("Invalid term datatype: " + stringValue);
            }
        }

        /// <summary>
        /// Serves a filter only in a mode the term allows: "now" needs CurrentConfigFiltering and
        /// "ever" needs HistoricConfigFiltering. Any other combination, including an unknown mode,
        /// throws.
        /// </summary>
        public List<string> FilterGetValueSet(List<string> orgAreas, List<string> subAreas, TimePeriod timePeriod, string filterMode)
        {
            if ((this.CurrentConfigFiltering && (filterMode == "now")) || (this.HistoricConfigFiltering && (filterMode == "ever")))
            {
                // Date-like terms take their values from the time period itself rather than from
                // the database.
                if ((this.DbName == "interval_start_date")
                    || (this.DbName == "week")
                    || (this.DbName == "month"))
                {
                    switch (this.DbName)
                    {
                        case "interval_start_date":
                            return timePeriod.DayList();

                        case "week":
                            return timePeriod.WeekList();

                        case "month":
                            return timePeriod.MonthList();

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    // An area list is passed on only when it holds exactly one entry. Null, empty
                    // or several entries all send "", so ["A","B"] gives "".
                    return DbPort.ReportFilterGetValueSet(
                        (orgAreas != null) && (orgAreas.Count == 1) ? orgAreas[0] : "",
                        (subAreas != null) && (subAreas.Count == 1) ? subAreas[0] : "",
                        filterMode,
                        this.DbName);
                }
            }
            else
            {
                throw new Exception("Term does not support requested filtering operation");
            }
        }
    }

    /// <summary>
    /// Starts with an empty name and description; ToString returns DbName as the base class holds
    /// it.
    /// </summary>
    public class TimeUnit : CGCommon.CGObject
    {
        public TimeUnit()
            : base("", "")
        {
        }

        public override string ToString()
        {
            return this.DbName;
        }
    }
}
