/*
 * Represents one scheduled report job and moves it between the object, the database and the shared
 * job cache. A job is built either with defaults taken from the current report user or from a
 * database row. Text columns in that row are parsed into time-period, export and schedule objects.
 * Clone copies a job and keeps a reference to its source, and SameContent compares the fields that
 * define a job. AddToDb and ChangeInDb send positional stored-procedure calls whose parameter
 * blocks must keep one fixed order, while AddToCache and RemoveFromCache keep the AllJobs cache in
 * step with the object.
 */
using System;
using System.Linq;
using System.Text;

using BriraTor.ReportProtocol;
using BriraTor.InformantAPI;


namespace BriraTor.ReportLib
{
    /// <summary>
    /// Plugs into CGCommon.CGObject by overriding its copy, comparison, database and cache hooks.
    /// Id, GuiName, DbName and Original are used here but are not declared in this class.
    /// </summary>
    public class ReportJob : CGCommon.CGObject
    {
        /// <summary>
        /// Size limit passed to Filter.assignSubString when an ad hoc filter's value string is
        /// split across the eight text parameters of the job procedures. Eight parameters of this
        /// size give room for 8 × 8000 = 64000 characters.
        /// </summary>
        private const int stringTypeSize = 8000;

        /// <summary>
        /// Set to the local clock by the default constructor, read from create_time when loaded,
        /// and reset to DateTime.Now after AddToDb has run its procedure.
        /// </summary>
        public DateTime CreateTime { get; private set; }
        public DateTime LastChangedTime { get; private set; }
        public string CreatorAgentName { get; set; }
        public string CreatorAgentFirstName { get; set; }
        public string CreatorAgentLastName { get;  set; }
        /// <summary>
        /// Built on every read from the two name parts joined by one space, so two empty or null
        /// parts yield " " rather than an empty string.
        /// </summary>
        public string CreatorFirstLastName
        {
            get { return CreatorAgentFirstName + " " + CreatorAgentLastName; }
        }
        /// <summary>
        /// The three LastChanged name fields and LastChangedTime are refreshed from the current
        /// user only after ChangeInDb has run its procedure.
        /// </summary>
        public string LastChangedAgentName { get; set; }
        public string LastChangedAgentFirstName { get; set; }
        public string LastChangedAgentLastName { get; set; }
        public string OrgAreaName { get; set; }
        /// <summary>
        /// Empty for a new job. It is filled from the agent_orgarea_gui_desc output parameter of
        /// the add procedure, or from the column of that name when the job is loaded.
        /// </summary>
        public string AgentOrgAreaGuiDesc { get; set; }
        /// <summary>
        /// Both constructors leave this null. AddToDb and ChangeInDb read Report.Id, and Complete
        /// returns false while it is null.
        /// </summary>
        public Report Report { get; set; }
        public TimeUnit TimeUnit { get; set; }
        /// <summary>
        /// Holds one of three cases: null, a NamedFilter referenced only by its Id, or any other
        /// Filter whose content is written inline as value and interval strings.
        /// </summary>
        public Filter Filter { get; set; }
        public TimePeriod TimePeriod { get; set; }
        public string Comment { get; set; }
        public string LangName { get; set; }
        public ExportParameters ExportParameters { get; set; }
        /// <summary>
        /// The concrete type (ManualSchedule, RunOnceSchedule or RepeatSchedule) decides which
        /// values AddToDb and ChangeInDb write into the schedule parameter block.
        /// </summary>
        public Schedule Schedule { get; set; }
        /// <summary>
        /// Null for a new job and when last_stop_time is empty. LastRunOk starts true for a new job
        /// and otherwise mirrors job_status.
        /// </summary>
        public DateTime? LastRun { get; private set; }
        public bool LastRunOk { get; private set; }

        /// <summary>
        /// Creates an unsaved job attributed to ReportUser.CurrentUser, with both the creator and
        /// last-changed fields set to that user and both timestamps set to now. The defaults are a
        /// day time unit, the previous period, e-mail export and a repeat schedule. GuiName is
        /// empty and Report is null, so Complete stays false until both are set.
        /// </summary>
        public ReportJob()
            : base("", "")
        {
            CreateTime = DateTime.Now;
            LastChangedTime = DateTime.Now;
            CreatorAgentName = ReportUser.CurrentUser.UserName;
            CreatorAgentFirstName = ReportUser.CurrentUser.FirstName;
            CreatorAgentLastName = ReportUser.CurrentUser.LastName;
            LastChangedAgentName = ReportUser.CurrentUser.UserName;
            LastChangedAgentFirstName = ReportUser.CurrentUser.FirstName;
            LastChangedAgentLastName = ReportUser.CurrentUser.LastName;
            OrgAreaName = ReportUser.CurrentUser.OrgAreaName;
            AgentOrgAreaGuiDesc = "";
            Report = null;
            TimeUnit = DatabaseCache.TimeUnits.Day;
            Filter = null;
            // Must follow the TimeUnit assignment, because the period object is built from the
            // unit assigned just above.
            TimePeriod = new PreviousTimePeriod(TimeUnit);
            Comment = "";
            LangName = ReportUser.CurrentUser.LangName;
            ExportParameters = new EmailExportParameters();
            Schedule = new RepeatSchedule();
            LastRun = null;
            LastRunOk = true;
        }

        /// <summary>
        /// Loads a job from a row keyed by column name. Enum columns go through Enum.Parse, which
        /// throws for a name that matches no member. The switches throw ArgumentOutOfRangeException
        /// for a parsed value they have no branch for. Report and Filter are not read from the row
        /// and stay null.
        /// </summary>
        public ReportJob(KeyValueList dbRow)
            : base(dbRow["job_id"].ToInt(), dbRow["job_gui_description"].ToString())
        {
            CreateTime = CGDateTime.DbDateTimeToDateTime(dbRow["create_time"].ToString());
            LastChangedTime = CGDateTime.DbDateTimeToDateTime(dbRow["last_changed_time"].ToString());

            CreatorAgentName = dbRow["creator_agent_name"].ToString();
            CreatorAgentFirstName = dbRow["creator_first_name"].ToString();
            CreatorAgentLastName = dbRow["creator_last_name"].ToString();

            LastChangedAgentName = dbRow["last_changed_agent_name"].ToString();
            LastChangedAgentFirstName = dbRow["last_changed_first_name"].ToString();
            LastChangedAgentLastName = dbRow["last_changed_last_name"].ToString();

            OrgAreaName = dbRow["agent_orgarea_name"].ToString();
            AgentOrgAreaGuiDesc = dbRow["agent_orgarea_gui_desc"].ToString();

            Report = null;
            // Resolved before the input_interval switch below, which passes it to whichever period
            // constructor it picks.
            TimeUnit = DatabaseCache.TimeUnits.Get(dbRow["time_unit"].ToString());
            Filter = null;
            Comment = dbRow["comment"].ToString();
            LangName = dbRow["langname"].ToString();

            // An empty last_stop_time becomes a null LastRun instead of being handed to the date
            // parser.
            if (dbRow["last_stop_time"].ToString() == "")
            {
                LastRun = null;
            }
            else
            {
                LastRun = CGDateTime.DbDateTimeToDateTime(dbRow["last_stop_time"].ToString());
            }

            // job_status is read as a boolean, so LastRunOk is true or false and never unknown.
            LastRunOk = dbRow["job_status"].ToBool();

            // "now" and "previous" are keywords. Any other text, including an empty string, is
            // passed whole to AbsoluteTimePeriod together with the unit.
            switch (dbRow["input_interval"].ToString())
            {
                case "now":
                    TimePeriod = new NowTimePeriod(TimeUnit);
                    break;
                case "previous":
                    TimePeriod = new PreviousTimePeriod(TimeUnit);
                    break;
                default:
                    TimePeriod = new AbsoluteTimePeriod(TimeUnit, dbRow["input_interval"].ToString());
                    break;
            }

            // output_type selects the export class. The columns of the other export type are not
            // read, just as AddToDb sends empty strings for them.
            switch ((ReportExportType)Enum.Parse(typeof(ReportExportType), dbRow["output_type"].ToString()))
            {
                case ReportExportType.file:
                    ExportParameters = new FileExportParameters
                                           {
                                               Format = (ReportExportFormat)Enum.Parse(typeof(ReportExportFormat), dbRow["output_format"].ToString()),
                                               FileDirType = (ReportExportFileDirType)Enum.Parse(typeof(ReportExportFileDirType), dbRow["output_file_dir_type"].ToString()),
                                               FileDirName = dbRow["output_file_dir_name"].ToString(),
                                               FileName = dbRow["output_file_name"].ToString()
                                           };
                    break;
                case ReportExportType.email:
                    ExportParameters = new EmailExportParameters
                    {
                        Format = (ReportExportFormat)Enum.Parse(typeof(ReportExportFormat), dbRow["output_format"].ToString()),
                        EmailToList = dbRow["output_email_to_list"].ToString(),
                        EmailBodyText = dbRow["output_email_body_text"].ToString()
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            // These four state values are common to every schedule kind, so they are read once and
            // passed to whichever branch runs. An empty next_start_time gives a null
            // NextStartTime.
            bool scheduleEnabled = dbRow["schedule_enabled"].ToBool();
            bool manualStartPending = dbRow["manual_start_pending"].ToBool();
            bool inProgress = dbRow["in_progress"].ToBool();
            DateTime? nextStartTime = dbRow["next_start_time"].ToString() == "" ? null : (DateTime?)CGDateTime.DbDateTimeToDateTime(dbRow["next_start_time"].ToString());

            switch ((ScheduleRepetitionType)Enum.Parse(typeof(ScheduleRepetitionType), dbRow["schedule_repetition_type"].ToString()))
            {
                case ScheduleRepetitionType.manual:
                    // A manual schedule reads no date or time columns; only the four shared state
                    // values are set.
                    Schedule = new ManualSchedule
                                   {
                                       ScheduleEnabled = scheduleEnabled,
                                       ManualStartPending = manualStartPending,
                                       InProgress = inProgress,
                                       NextStartTime = nextStartTime
                                   };
                    break;
                case ScheduleRepetitionType.runOnce:
                    // A run-once schedule reads its start date and its time of day from separate
                    // columns, each with its own parser.
                    RunOnceSchedule rs = new RunOnceSchedule
                                             {
                                                 ScheduleEnabled = scheduleEnabled,
                                                 ManualStartPending = manualStartPending,
                                                 InProgress = inProgress,
                                                 NextStartTime = nextStartTime,
                                                 FirstDate = CGDateTime.DbShortDateToDateTime(dbRow["schedule_start_date"].ToString()),
                                                 StartTimeInDay = CGDateTime.DbTimeToDateTime(dbRow["schedule_start_time"].ToString())
                                             };
                    Schedule = rs;
                    break;
                case ScheduleRepetitionType.repeat:
                    DateTime firstDate = CGDateTime.DbShortDateToDateTime(dbRow["schedule_start_date"].ToString());
                    DateTime startInTime = CGDateTime.DbTimeToDateTime(dbRow["schedule_start_time"].ToString());
                    int dayRepetition = dbRow["schedule_day_repetition"].ToInt();
                    // Stop date and stop time are optional; an empty column gives null for either
                    // of them.
                    DateTime? lastDate = dbRow["schedule_stop_date"].ToString() == "" ? null : (DateTime?)CGDateTime.DbShortDateToDateTime(dbRow["schedule_stop_date"].ToString());
                    DateTime? stopInTime = dbRow["schedule_stop_time"].ToString() == "" ? null : (DateTime?)CGDateTime.DbTimeToDateTime(dbRow["schedule_stop_time"].ToString());
                    ScheduleDayType dayValue;
                    // schedule_day_type decides how schedule_day_value is used: it is ignored for
                    // daily, and passed as text to the numbered-days or weekdays type.
                    switch ((ScheduleDayTypeEnum)Enum.Parse(typeof(ScheduleDayTypeEnum), dbRow["schedule_day_type"].ToString()))
                    {
                        case ScheduleDayTypeEnum.daily:
                            dayValue = new DailyScheduleDayType();
                            break;
                        case ScheduleDayTypeEnum.numberedDays:
                            dayValue = new NumberedDaysScheduleDayType(dbRow["schedule_day_value"].ToString());
                            break;
                        case ScheduleDayTypeEnum.weekDays:
                            dayValue = new WeekDaysScheduleDayType(dbRow["schedule_day_value"].ToString());
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    Schedule = new RepeatSchedule(scheduleEnabled, manualStartPending, inProgress, nextStartTime,
                        firstDate, lastDate, startInTime, stopInTime, dayValue, dayRepetition);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs the default constructor and then lets CopyFields overwrite every property that
        /// constructor set. The current-user defaults are therefore all replaced by this job's
        /// values, and the copy refers back to this job through Original.
        /// </summary>
        public ReportJob Clone()
        {
            ReportJob clone = new ReportJob();
            clone.CopyFields(this);
            clone.Original = this;
            return clone;
        }

        /// <summary>
        /// Copies every field from another ReportJob. The template must be a ReportJob, since
        /// typedTemplate is used without a null check.
        /// </summary>
        protected override void CopyFields(CGCommon.CGObject template)
        {
            ReportJob typedTemplate = template as ReportJob;
            base.CopyFields(template);
            CreatorAgentName = typedTemplate.CreatorAgentName;
            CreatorAgentFirstName = typedTemplate.CreatorAgentFirstName;
            CreatorAgentLastName = typedTemplate.CreatorAgentLastName;
            CreateTime = typedTemplate.CreateTime;
            LastChangedAgentName = typedTemplate.LastChangedAgentName;
            LastChangedAgentFirstName = typedTemplate.LastChangedAgentFirstName;
            LastChangedAgentLastName = typedTemplate.LastChangedAgentLastName;
            LastChangedTime = typedTemplate.LastChangedTime;
            OrgAreaName = typedTemplate.OrgAreaName;
            AgentOrgAreaGuiDesc = typedTemplate.AgentOrgAreaGuiDesc;
            // Report and TimeUnit are shared by reference with the template, not copied.
            Report = typedTemplate.Report;
            TimeUnit = typedTemplate.TimeUnit;
            // A NamedFilter is shared, like a null filter, since the job stores only its Id. Any
            // other filter is cloned so that editing the copy leaves the template's filter as it
            // was.
            if (typedTemplate.Filter == null || typedTemplate.Filter is NamedFilter)
            {
                Filter = typedTemplate.Filter;
            }
            else
            {
                Filter = typedTemplate.Filter.Clone();
            }
            Comment = typedTemplate.Comment;
            LangName = typedTemplate.LangName;
            // Schedule, TimePeriod and ExportParameters are cloned for the same reason. Each is
            // dereferenced here, so the template must have all three set.
            Schedule = typedTemplate.Schedule.Clone();
            LastRun = typedTemplate.LastRun;
            LastRunOk = typedTemplate.LastRunOk;
            TimePeriod = typedTemplate.TimePeriod.Clone();
            ExportParameters = typedTemplate.ExportParameters.Clone();
        }

        /// <summary>
        /// Returns false as soon as the base content differs. After that it requires all nine
        /// fields below to agree: Report and TimeUnit are compared with !=, and filter, schedule,
        /// period and export use their types' static SameContent helpers. Timestamps, the
        /// last-changed agent, creator first and last names, the org-area fields and the last-run
        /// state are not compared. Two jobs differing only in those fields count as the same.
        /// </summary>
        public override bool SameContent(object obj)
        {
            ReportJob second = obj as ReportJob;

            if (!base.SameContent(second))
                return false;

            bool repDifferent = Report != second.Report;
            bool ttDifferent = TimeUnit != second.TimeUnit;
            bool fltDifferent = !CGCommon.CGObject.SameContent(Filter, second.Filter);
            bool langDifferent = LangName != second.LangName;
            bool schDifferent = !ReportLib.Schedule.SameContent(Schedule, second.Schedule);
            bool ttiDifferent = !ReportLib.TimePeriod.SameContent(TimePeriod, second.TimePeriod);
            bool epDifferent = !ReportLib.ExportParameters.SameContent(ExportParameters, second.ExportParameters);
            bool CommentDifferent = Comment != second.Comment;
            bool CreatorDifferent = CreatorAgentName != second.CreatorAgentName;

            if (repDifferent || ttDifferent || fltDifferent || langDifferent || schDifferent || ttiDifferent || epDifferent || CommentDifferent || CreatorDifferent)
                return false;

            return true;
        }

        /// <summary>
        /// True when the job has a non-blank GuiName, a report, a time unit and a time period, plus
        /// the two conditional checks below. For example, a job whose report collection is org-area
        /// based, with file export and no filter, is complete.
        /// </summary>
        public bool Complete
        {
            get
            {
                if (string.IsNullOrWhiteSpace(GuiName) ||
                    Report == null ||
                    TimeUnit == null ||
                    TimePeriod == null)
                {
                    return false;
                }
                // When the report's StatCollection is not an org-area collection, a filter is
                // required and it must contain a term whose DbName is "org_gui_description".
                if (!Report.StatCollection.OrgAreaCollection)
                {
                    if (Filter == null)
                    {
                        return false;
                    }
                    if (Filter.FilterTerms.Find(ft => ft.Term.DbName == "org_gui_description") == null)
                    {
                        return false;
                    }
                }
                // An e-mail export needs a non-blank recipient list; a file export has no further
                // check here.
                if (ExportParameters is EmailExportParameters && string.IsNullOrWhiteSpace((ExportParameters as EmailExportParameters).EmailToList))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Inserts the job through RptSrvJobAdd3, whose parameters are positional. The order is
        /// name, report id, time unit, a ten-slot filter block, period, comment, language, a
        /// seven-slot export block, the enable flag and a nine-slot schedule block. Every branch of
        /// a block adds the same number of slots, filling unused ones with empty strings or 0.
        /// Dropping or reordering one Add shifts every later parameter. The new Id and org-area
        /// description come back through output parameters.
        /// </summary>
        protected override void AddToDb()
        {
            // Captured before the call and written to CreatorAgentName afterwards, along with a
            // fresh CreateTime, so the local creator is the user who ran the insert.
            string localAgentName = ReportUser.CurrentUser.UserName;

            // ScheduleEnabled is sent as the number 1 or 0, not as a boolean.
            byte enableByte = Schedule.ScheduleEnabled ? (byte)1 : (byte)0;

            CallSpMsg msg = new CallSpMsg("RptSrvJobAdd3", null, null);
            msg.Params.Add(new Literal(GuiName));
            msg.Params.Add(new Num(Report.Id));
            msg.Params.Add(new Literal(TimeUnit.ToString()));

            if (Filter == null)
            {
                // No filter: the filter id slot is 0 and all nine text slots are empty.
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else if (Filter is NamedFilter)
            {
                // A named filter sends only its Id; its content is not sent, so the nine text
                // slots stay empty.
                msg.Params.Add(new Num(Filter.Id));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else
            {                
                // An ad hoc filter sends id 0 plus its value and interval strings. Each
                // assignSubString call receives the offset returned by the one before, so v1 to v8
                // are filled in order from the value. If each call takes at most stringTypeSize
                // characters, a 20000-character value fills v1 and v2 with 8000 characters each
                // and v3 with 4000, leaving v4 to v8 empty.
                string value = Filter.ToValueString();

                int offset = 0;
                string v1 = "", v2 = "", v3 = "", v4 = "", v5 = "", v6 = "", v7 = "", v8 = "";
                offset = ReportLib.Filter.assignSubString(ref v1, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v2, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v3, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v4, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v5, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v6, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v7, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v8, value, offset, stringTypeSize);

                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(v1));
                msg.Params.Add(new Literal(v2));
                msg.Params.Add(new Literal(v3));
                msg.Params.Add(new Literal(v4));
                msg.Params.Add(new Literal(v5));
                msg.Params.Add(new Literal(v6));
                msg.Params.Add(new Literal(v7));
                msg.Params.Add(new Literal(v8));
                msg.Params.Add(new Literal(Filter.ToIntervalString()));
            }

            msg.Params.Add(new Literal(TimePeriod.ToString()));
            msg.Params.Add(new Literal(Comment));
            msg.Params.Add(new Literal(LangName));

            // Export block: type name, format, three file slots and two e-mail slots, with the
            // slots of the other type sent empty. Any ExportParameters that is not a
            // FileExportParameters is treated as e-mail here.
            if (ExportParameters is FileExportParameters)
            {
                FileExportParameters efp = ExportParameters as FileExportParameters;

                msg.Params.Add(new Literal(ReportExportType.file.ToString()));
                msg.Params.Add(new Literal(ExportParameters.Format.ToString()));

                msg.Params.Add(new Literal(efp.FileDirType.ToString()));
                msg.Params.Add(new Literal(efp.FileDirName));
                msg.Params.Add(new Literal(efp.FileName));

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else
            {
                EmailExportParameters eep = ExportParameters as EmailExportParameters;
                
                msg.Params.Add(new Literal(ReportExportType.email.ToString()));
                msg.Params.Add(new Literal(ExportParameters.Format.ToString()));

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));

                msg.Params.Add(new Literal(eep.EmailToList));
                msg.Params.Add(new Literal(eep.EmailBodyText));
            }

            msg.Params.Add(new Num(enableByte));

            if (Schedule is ManualSchedule)
            {
                ManualSchedule m = Schedule as ManualSchedule;

                // Manual schedule: only the repetition type is given. The dates, day type, day
                // value and next start are empty, and the repetition count is 0.
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(ScheduleRepetitionType.manual.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else if (Schedule is RunOnceSchedule)
            {
                RunOnceSchedule r = Schedule as RunOnceSchedule;
                // The next start is computed from the current time at the moment of saving rather
                // than taken from the object; a null result is sent as an empty string.
                DateTime? nextStart = r.GetNextScheduledTime(DateTime.Now);

                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbShortDate(r.FirstDate)));
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbTime(r.StartTimeInDay)));
                msg.Params.Add(new Literal(ScheduleRepetitionType.runOnce.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(nextStart == null ? "" : CGDateTime.DateTimeToDbDateTime(nextStart.Value)));
            }            
            else // Schedule is RepeatSchedule
            {
                // Any schedule that is neither manual nor run-once is handled as a repeat
                // schedule.
                RepeatSchedule r = Schedule as RepeatSchedule;
                DateTime? nextStart = r.GetNextScheduledTime(DateTime.Now);

                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbShortDate(r.FirstDate)));
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbTime(r.StartTimeInDay)));
                msg.Params.Add(new Literal(ScheduleRepetitionType.repeat.ToString()));

                // Day type and value: daily sends an empty value, weekdays sends a comma-separated
                // list, and numbered days sends the NumberedDays text unchanged.
                if (r.DayValue is DailyScheduleDayType)
                {
                    msg.Params.Add(new Literal(ScheduleDayTypeEnum.daily.ToString()));
                    msg.Params.Add(new Literal(""));
                }
                else
                {
                    if (r.DayValue is WeekDaysScheduleDayType)
                    {
                        WeekDaysScheduleDayType w = r.DayValue as WeekDaysScheduleDayType;

                        msg.Params.Add(new Literal(ScheduleDayTypeEnum.weekDays.ToString()));
                        // The counter puts a comma before every entry except the first. Two days
                        // give "first,second" with no leading or trailing comma, and an empty
                        // WeekDays collection gives an empty string.
                        StringBuilder sb = new StringBuilder();
                        int i = 0;
                        foreach (ScheduleWeekDays wd in w.WeekDays)
                        {
                            if (i > 0)
                            {
                                sb.Append(",");
                            }
                            sb.Append(wd.ToString());
                            i++;
                        }
                        msg.Params.Add(new Literal(sb.ToString()));
                    }
                    else
                    {
                        NumberedDaysScheduleDayType n = r.DayValue as NumberedDaysScheduleDayType;

                        msg.Params.Add(new Literal(ScheduleDayTypeEnum.numberedDays.ToString()));
                        msg.Params.Add(new Literal(n.NumberedDays));
                    }
                }
                msg.Params.Add(new Num(r.DayRepetition));
                // A missing stop date or stop time is sent as an empty string, which the loading
                // constructor turns back into null.
                msg.Params.Add(new Literal(r.LastDate == null ? "" : CGDateTime.DateTimeToDbShortDate(r.LastDate.Value)));
                msg.Params.Add(new Literal(r.StopTimeInDay == null ? "" : CGDateTime.DateTimeToDbTime(r.StopTimeInDay.Value)));
                msg.Params.Add(new Literal(nextStart == null ? "" : CGDateTime.DateTimeToDbDateTime(nextStart.Value)));
            }
            // Output parameters are declared after all inputs, and their names are the keys used
            // to read the result below.
            msg.AddOutParam("Id", DbType.INT);
            msg.AddOutParam("agent_orgarea_gui_desc", DbType.gui_description_type);

            SpResult result = DbPort.RunSp(msg);

            // Id is only known after the insert, so it is assigned here from the procedure's
            // output rather than earlier.
            Id = result["Id"].ToInt();
            AgentOrgAreaGuiDesc = result["agent_orgarea_gui_desc"].ToString();
            CreatorAgentName = localAgentName;
            CreateTime = DateTime.Now;

            // Logged after Id has been assigned, so the log entry sees the job's new Id.
            ReportAdminLog.LogScheduledJobCreate(this);
        }

        /// <summary>
        /// Updates the row identified by Id through RptSrvJobChange3. Its parameter list is the
        /// AddToDb list with Id put first and CreatorAgentName appended last, and it declares no
        /// output parameters. The filter, export and schedule blocks are built by code identical to
        /// AddToDb's, so both layouts stay in the same order.
        /// </summary>
        protected override void ChangeInDb()
        {
            byte enableByte = Schedule.ScheduleEnabled ? (byte)1 : (byte)0;

            CallSpMsg msg = new CallSpMsg("RptSrvJobChange3", null, null);
            msg.Params.Add(new Num(Id));
            msg.Params.Add(new Literal(GuiName));
            msg.Params.Add(new Num(Report.Id));
            msg.Params.Add(new Literal(TimeUnit.ToString()));

            if (Filter == null)
            {
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else if (Filter is NamedFilter)
            {
                msg.Params.Add(new Num(Filter.Id));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else
            {
                string value = Filter.ToValueString();

                int offset = 0;
                string v1 = "", v2 = "", v3 = "", v4 = "", v5 = "", v6 = "", v7 = "", v8 = "";
                offset = ReportLib.Filter.assignSubString(ref v1, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v2, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v3, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v4, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v5, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v6, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v7, value, offset, stringTypeSize);
                offset = ReportLib.Filter.assignSubString(ref v8, value, offset, stringTypeSize);

                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(v1));
                msg.Params.Add(new Literal(v2));
                msg.Params.Add(new Literal(v3));
                msg.Params.Add(new Literal(v4));
                msg.Params.Add(new Literal(v5));
                msg.Params.Add(new Literal(v6));
                msg.Params.Add(new Literal(v7));
                msg.Params.Add(new Literal(v8));
                msg.Params.Add(new Literal(Filter.ToIntervalString()));
            }

            msg.Params.Add(new Literal(TimePeriod.ToString()));
            msg.Params.Add(new Literal(Comment));
            msg.Params.Add(new Literal(LangName));

            // Same seven-slot export block as in AddToDb, with any non-file export treated as
            // e-mail.
            if (ExportParameters is FileExportParameters)
            {
                FileExportParameters efp = ExportParameters as FileExportParameters;

                msg.Params.Add(new Literal(ReportExportType.file.ToString()));
                msg.Params.Add(new Literal(ExportParameters.Format.ToString()));

                msg.Params.Add(new Literal(efp.FileDirType.ToString()));
                msg.Params.Add(new Literal(efp.FileDirName));
                msg.Params.Add(new Literal(efp.FileName));

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else
            {
                EmailExportParameters eep = ExportParameters as EmailExportParameters;

                msg.Params.Add(new Literal(ReportExportType.email.ToString()));
                msg.Params.Add(new Literal(ExportParameters.Format.ToString()));

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));

                msg.Params.Add(new Literal(eep.EmailToList));
                msg.Params.Add(new Literal(eep.EmailBodyText));
            }

            msg.Params.Add(new Num(enableByte));

            // Same nine-slot schedule block as in AddToDb, with the next start again computed from
            // the current time.
            if (Schedule is ManualSchedule)
            {
                ManualSchedule m = Schedule as ManualSchedule;

                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(ScheduleRepetitionType.manual.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
            }
            else if (Schedule is RunOnceSchedule)
            {
                RunOnceSchedule r = Schedule as RunOnceSchedule;
                DateTime? nextStart = r.GetNextScheduledTime(DateTime.Now);

                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbShortDate(r.FirstDate)));
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbTime(r.StartTimeInDay)));
                msg.Params.Add(new Literal(ScheduleRepetitionType.runOnce.ToString()));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Num(0));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(""));
                msg.Params.Add(new Literal(nextStart == null ? "" : CGDateTime.DateTimeToDbDateTime(nextStart.Value)));
            }  
            else // Schedule is RepeatSchedule
            {
                RepeatSchedule r = Schedule as RepeatSchedule;
                DateTime? nextStart = r.GetNextScheduledTime(DateTime.Now);

                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbShortDate(r.FirstDate)));
                msg.Params.Add(new Literal(CGDateTime.DateTimeToDbTime(r.StartTimeInDay)));
                msg.Params.Add(new Literal(ScheduleRepetitionType.repeat.ToString()));

                if (r.DayValue is DailyScheduleDayType)
                {
                    msg.Params.Add(new Literal(ScheduleDayTypeEnum.daily.ToString()));
                    msg.Params.Add(new Literal(""));
                }
                else
                {
                    if (r.DayValue is WeekDaysScheduleDayType)
                    {
                        WeekDaysScheduleDayType w = r.DayValue as WeekDaysScheduleDayType;

                        msg.Params.Add(new Literal(ScheduleDayTypeEnum.weekDays.ToString()));
                        StringBuilder sb = new StringBuilder();
                        int i = 0;
                        foreach (ScheduleWeekDays wd in w.WeekDays)
                        {
                            if (i > 0)
                            {
                                sb.Append(",");
                            }
                            sb.Append(wd.ToString());
                            i++;
                        }
                        msg.Params.Add(new Literal(sb.ToString()));
                    }
                    else
                    {
                        NumberedDaysScheduleDayType n = r.DayValue as NumberedDaysScheduleDayType;

                        msg.Params.Add(new Literal(ScheduleDayTypeEnum.numberedDays.ToString()));
                        msg.Params.Add(new Literal(n.NumberedDays));
                    }
                }
                msg.Params.Add(new Num(r.DayRepetition));
                msg.Params.Add(new Literal(r.LastDate == null ? "" : CGDateTime.DateTimeToDbShortDate(r.LastDate.Value)));
                msg.Params.Add(new Literal(r.StopTimeInDay == null ? "" : CGDateTime.DateTimeToDbTime(r.StopTimeInDay.Value)));
                msg.Params.Add(new Literal(nextStart == null ? "" : CGDateTime.DateTimeToDbDateTime(nextStart.Value)));
            }

            // Appended after the schedule block; together with the leading Id it is what this call
            // has beyond the add call.
            msg.Params.Add(new Literal(CreatorAgentName));

            DbPort.RunSp(msg);

            // Only the last-changed fields are refreshed locally after the update; the creator
            // fields and CreateTime keep their loaded values.
            LastChangedAgentName = ReportUser.CurrentUser.UserName;
            LastChangedAgentFirstName = ReportUser.CurrentUser.FirstName;
            LastChangedAgentLastName = ReportUser.CurrentUser.LastName;
            LastChangedTime = DateTime.Now;
            ReportAdminLog.LogScheduledJobModify(this);
        }

        /// <summary>
        /// Deletes by Id alone and writes the delete log entry after the procedure returns.
        /// </summary>
        protected override void DelInDb()
        {
            CallSpMsg msg = new CallSpMsg("RptSrvJobDel", null, null);
            msg.Params.Add(new Num(Id));

            DbPort.RunSp(msg);

            ReportAdminLog.LogScheduledJobDelete(this);
        }

        protected override void RemoveFromCache()
        {
            // Removes the cached entry by DbName from the shared AllJobs collection.
            DbPort.DbCache.AllJobs.RemoveByDBName(DbName);
        }

        protected override void AddToCache()
        {
            // Adds this instance itself to AllJobs, not a copy, so later changes to the object are
            // visible through the cache.
            DbPort.DbCache.AllJobs.Add(this);
        }

    }

}
