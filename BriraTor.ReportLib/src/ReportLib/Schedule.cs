/*
 * Works out when a report job should next run. Schedule holds the run-state flags and a stored
 * next start time, and its subclasses answer GetNextScheduledTime in three ways. A manual schedule
 * never gives a time, a run-once schedule gives one fixed moment, and a repeating schedule
 * searches a MonthSchema of allowed days over two months together with a MinuteSchema of allowed
 * minutes in a day. The allowed days come from a ScheduleDayType: daily, chosen weekdays, or
 * numbered month days. Clone fills a new object through a CopyFields chain, and SameContent checks
 * the base fields first, then each subclass's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriraTor.ReportLib
{
    public abstract class Schedule
    {
        public Schedule()
        {
            this.ManualStartPending = false;
            this.ScheduleEnabled = false;
            this.InProgress = false;
            this.nextStartTime = null;
        }

        public bool ManualStartPending { get; set; }
        public bool ScheduleEnabled { get; set; }
        public bool InProgress { get; set; }

        private DateTime? nextStartTime;
        /// <summary>
        /// The setter stores the value unconditionally; the flags only gate what the getter
        /// returns. A stored time therefore reappears once the schedule is enabled and idle again.
        /// </summary>
        public DateTime? NextStartTime
        {
            get
            {
                // NextStartTime is the time at which the next run of this schedule should be started, if it is enabled.
                // It is null if the schedule is disabled, in progress, or manually started and awaiting execution.
                if (this.ScheduleEnabled && !this.InProgress && !this.ManualStartPending)
                {
                    return this.nextStartTime;
                }
                else
                {
                    return null;
                }
            }

            set
            {
                this.nextStartTime = value;
            }
        }

        public abstract DateTime? GetNextScheduledTime(DateTime pointInTime);

        public abstract Schedule Clone();

        /// <summary>
        /// Copies the raw field, not the property, so a clone keeps the stored time even while the
        /// template's getter hides it.
        /// </summary>
        protected virtual void CopyFields(Schedule template)
        {
            this.ScheduleEnabled = template.ScheduleEnabled;
            this.ManualStartPending = template.ManualStartPending;
            this.InProgress = template.InProgress;
            this.nextStartTime = template.nextStartTime;
        }

        public static bool SameContent(Schedule o1, Schedule o2)
        {
            if (o1 != null)
            {
                return o1.SameContent(o2);
            }
            else
            {
                return o2 == null;
            }
        }

        /// <summary>
        /// The stored next start time is not compared, so two schedules that differ only in it
        /// count as equal.
        /// </summary>
        public virtual bool SameContent(object obj)
        {
            Schedule o = obj as Schedule;
            if (o == null)
            {
                return false;
            }

            if (this.ScheduleEnabled != o.ScheduleEnabled)
            {
                return false;
            }

            if (this.ManualStartPending != o.ManualStartPending)
            {
                return false;
            }

            if (this.InProgress != o.InProgress)
            {
                return false;
            }

            return true;
        }
    }

    public class ManualSchedule : Schedule
    {
        public ManualSchedule() : base()
        {
        }

        /// <summary>
        /// A manual schedule has no timetable, so every call gives null whatever pointInTime is.
        /// </summary>
        public override DateTime? GetNextScheduledTime(DateTime pointInTime)
        {
            return null;
        }

        public override Schedule Clone()
        {
            ManualSchedule clone = new ManualSchedule();
            clone.CopyFields(this);
            return clone;
        }

        public override bool SameContent(object obj)
        {
            ManualSchedule ms = obj as ManualSchedule;
            if (!base.SameContent(ms))
            {
                return false;
            }

            return true;
        }
    }

    public class RunOnceSchedule : Schedule
    {
        /// <summary>
        /// The default first date is tomorrow, with a start time of 00:00. FirstDate keeps the
        /// current time of day, but only its date is used when the run moment is built.
        /// </summary>
        public RunOnceSchedule() : base()
        {
            this.FirstDate = DateTime.Now.AddDays(1);
            this.StartTimeInDay = CGDateTime.DbTimeToDateTime("00:00");
        }

        public DateTime FirstDate { get; set; }
        public DateTime StartTimeInDay { get; set; }

        public override Schedule Clone()
        {
            RunOnceSchedule clone = new RunOnceSchedule();
            clone.CopyFields(this);
            return clone;
        }

        /// <summary>
        /// template must be a RunOnceSchedule, as Clone always passes.
        /// </summary>
        protected override void CopyFields(Schedule template)
        {
            base.CopyFields(template);

            RunOnceSchedule t = template as RunOnceSchedule;
            this.FirstDate = t.FirstDate;
            this.StartTimeInDay = t.StartTimeInDay;
        }

        public override bool SameContent(object obj)
        {
            RunOnceSchedule ros = obj as RunOnceSchedule;
            if (!base.SameContent(ros))
            {
                return false;
            }

            if (this.FirstDate != ros.FirstDate)
            {
                return false;
            }

            if (this.StartTimeInDay != ros.StartTimeInDay)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines FirstDate's date with StartTimeInDay's time by formatting both as text and
        /// parsing them back with zero seconds. A moment equal to pointInTime still counts: for a
        /// run at 08:30, asking at 08:30 returns it and asking at 08:31 returns null.
        /// </summary>
        public override DateTime? GetNextScheduledTime(DateTime pointInTime)
        {
            DateTime rst = CGDateTime.DbDateTimeToDateTime(
                CGDateTime.DateTimeToDbShortDate(this.FirstDate) + " " +
                CGDateTime.DateTimeToDbTime(this.StartTimeInDay) + ":00");
            if (rst < pointInTime)
            {
                return null;
            }
            return rst;
        }
    }

    public class RepeatSchedule : Schedule
    {
        /// <summary>
        /// Rebuilt from the time properties by the constructors, by CopyFields and by every
        /// GetNextScheduledTime call.
        /// </summary>
        private MinuteSchema minuteSchema;
        /// <summary>
        /// Only GetNextScheduledTime and the search it starts build this. It stays null until
        /// GetNextScheduledTime is first called, which is why the search is reached only through
        /// that method.
        /// </summary>
        private MonthSchema monthSchema;

        /// <summary>
        /// A DayRepetition of 0 means a single start per day, and a null LastDate means the
        /// schedule never ends.
        /// </summary>
        public RepeatSchedule(): base()
        {
            this.FirstDate = DateTime.Now.AddDays(1);
            this.StartTimeInDay = CGDateTime.DbTimeToDateTime("00:00");
            this.LastDate = null;
            this.StopTimeInDay = null;
            this.DayValue = new DailyScheduleDayType();
            this.DayRepetition = 0;

            this.minuteSchema = new MinuteSchema(this.StartTimeInDay, this.StopTimeInDay, this.DayRepetition);
        }

        /// <summary>
        /// Takes the stored next start time as given; nothing is computed here.
        /// </summary>
        public RepeatSchedule(bool scheduleEnabled, bool manualStartPending, bool inProgress,
            DateTime? nextStartTime, DateTime firstDate, DateTime? lastDate,
            DateTime startTimeInDay, DateTime? stopTimeInDay, ScheduleDayType dayValue, int dayRepetition)
        {
            this.ScheduleEnabled = scheduleEnabled;
            this.ManualStartPending = manualStartPending;
            this.InProgress = inProgress;

            this.FirstDate = firstDate;
            this.NextStartTime = nextStartTime;
            this.LastDate = lastDate;
            this.StartTimeInDay = startTimeInDay;
            this.StopTimeInDay = stopTimeInDay;
            this.DayValue = dayValue;
            this.DayRepetition = dayRepetition;

            this.minuteSchema = new MinuteSchema(this.StartTimeInDay, this.StopTimeInDay, this.DayRepetition);
        }

        /// <summary>
        /// Unlike the constructor above, this one works out the next start time from the current
        /// moment.
        /// </summary>
        public RepeatSchedule(bool scheduleEnabled, bool manualStartPending, bool inProgress,
            DateTime firstDate, DateTime? lastDate,
            DateTime startTimeInDay, DateTime? stopTimeInDay, ScheduleDayType dayValue, int dayRepetition)
        {
            this.ScheduleEnabled = scheduleEnabled;
            this.ManualStartPending = manualStartPending;
            this.InProgress = inProgress;

            this.FirstDate = firstDate;
            this.LastDate = lastDate;
            this.StartTimeInDay = startTimeInDay;
            this.StopTimeInDay = stopTimeInDay;
            this.DayValue = dayValue;
            this.DayRepetition = dayRepetition;

            this.minuteSchema = new MinuteSchema(this.StartTimeInDay, this.StopTimeInDay, this.DayRepetition);
            // Must come after the fields are set, because GetNextScheduledTime builds its schemas from them.
            this.NextStartTime = this.GetNextScheduledTime(DateTime.Now);
        }

        public DateTime FirstDate { get; set; }
        public DateTime? LastDate { get; set; }
        public DateTime StartTimeInDay { get; set; }
        public DateTime? StopTimeInDay { get; set; }
        public ScheduleDayType DayValue { get; set; }
        public int DayRepetition { get; set; }

        public override Schedule Clone()
        {
            RepeatSchedule clone = new RepeatSchedule();
            clone.CopyFields(this);
            return clone;
        }

        /// <summary>
        /// template must be a RepeatSchedule. DayValue is cloned, so the copy's day type can change
        /// without touching the template's. monthSchema is rebuilt on the next
        /// GetNextScheduledTime.
        /// </summary>
        protected override void CopyFields(Schedule template)
        {
            base.CopyFields(template);

            RepeatSchedule t = template as RepeatSchedule;
            this.FirstDate = t.FirstDate;
            this.LastDate = t.LastDate;
            this.StartTimeInDay = t.StartTimeInDay;
            this.StopTimeInDay = t.StopTimeInDay;
            this.DayValue = t.DayValue.Clone();
            this.DayRepetition = t.DayRepetition;

            this.minuteSchema = new MinuteSchema(this.StartTimeInDay, this.StopTimeInDay, this.DayRepetition);
        }

        /// <summary>
        /// DayValue is compared by content through ScheduleDayType.SameContent, not by reference.
        /// </summary>
        public override bool SameContent(object obj)
        {
            RepeatSchedule rs = obj as RepeatSchedule;
            if (!base.SameContent(rs))
            {
                return false;
            }

            if (this.FirstDate != rs.FirstDate)
            {
                return false;
            }

            if (this.LastDate != rs.LastDate)
            {
                return false;
            }

            if (this.StartTimeInDay != rs.StartTimeInDay)
            {
                return false;
            }

            if (this.StopTimeInDay != rs.StopTimeInDay)
            {
                return false;
            }

            if (!ScheduleDayType.SameContent(this.DayValue, rs.DayValue))
            {
                return false;
            }

            if (this.DayRepetition != rs.DayRepetition)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both schemas are rebuilt from the current properties, so edits made since the last call
        /// take effect. The month schema covers pointInTime's month and the next one.
        /// </summary>
        public override DateTime? GetNextScheduledTime(DateTime pointInTime)
        {
            this.monthSchema = new MonthSchema(pointInTime, this.DayValue);
            this.minuteSchema = new MinuteSchema(this.StartTimeInDay, this.StopTimeInDay, this.DayRepetition);
            return this.GetNextScheduledTimeWork(pointInTime);
        }

        /// <summary>
        /// Recursive search. Each step either returns a result or moves pointInTime forward: to the
        /// schedule's first moment, to the next allowed day, or to the following day. Days are
        /// looked up only in the two months monthSchema covers, and a search that moves past them
        /// returns null.
        /// </summary>
        private DateTime? GetNextScheduledTimeWork(DateTime pointInTime)
        {
            DateTime firstPossibleDateTime = CGDateTime.DbDateTimeToDateTime(
                CGDateTime.DateTimeToDbShortDate(this.FirstDate) + " " +
                CGDateTime.DateTimeToDbTime(this.StartTimeInDay) + ":00");
            // Before the schedule's first moment, the search restarts at that moment, with the
            // month schema moved to that moment's months.
            if (pointInTime < firstPossibleDateTime)
            {
                this.monthSchema = new MonthSchema(firstPossibleDateTime, this.DayValue);
                return this.GetNextScheduledTimeWork(firstPossibleDateTime);
            }

            // Split pointInTime into its date and its minute of the day,
            // for easier comparisions with the schedule's time limitations.
            DateTime currentDate = CGDateTime.DbShortDateToDateTime(CGDateTime.DateTimeToDbShortDate(pointInTime));
#pragma warning disable 168, 219
            DateTime currentTime = CGDateTime.DbTimeToDateTime(CGDateTime.DateTimeToDbTime(pointInTime));
#pragma warning restore 168, 219
            // A time into a minute has passed that minute's start.
            int currentMinutes = (int)Math.Ceiling(pointInTime.TimeOfDay.TotalMinutes);

            // Pick the first possible date from the month schema. If this is after the given date, start over from that day.
            DateTime? firstPossibleDay = this.monthSchema.FindNextDay(currentDate);
            if (firstPossibleDay == null)
            {
                return null;
            }

            // FindNextDay never returns a day before currentDate, so after this check the two are
            // the same day.
            if (currentDate < firstPossibleDay)
            {
                return this.GetNextScheduledTimeWork(firstPossibleDay.Value);
            }

            // Choose the first valid minute of the day at or after the given time.
            int? minutes = this.minuteSchema.FindNextMinute(currentMinutes);

            // If no valid minute remains on this day, try from the next day.
            if (currentDate == firstPossibleDay && minutes == null)
            {
                // Moves one day ahead and repeats the day search from there. With starts at 08:00
                // and 12:00, asking at 12:01 gives 08:00 on the next allowed day.
                return this.GetNextScheduledTimeWork(firstPossibleDay.Value.AddDays(1));
            }
            
            // Splits the minute of the day into hour and minute, each written with two digits; 570
            // gives 09 and 30.
            int hour = minutes.Value / 60;
            int minute = minutes.Value % 60;
            DateTime rst = CGDateTime.DbDateTimeToDateTime(
                CGDateTime.DateTimeToDbShortDate(firstPossibleDay.Value) + " " + 
                hour.ToString("D2") + ":" + minute.ToString("D2") + ":00");

            // Check if schedule end date has passed.
            if (this.LastDate == null)
            {
                return rst;
            }
            // LastDate is inclusive: runs are allowed up to, but not at, the same time of day one
            // day after it. With LastDate at 00:00 on the 31st, 23:45 on the 31st passes and 00:00
            // on the 1st gives null.
            if (rst >= this.LastDate.Value.AddDays(1))
            {
                return null;
            }
            return rst;
        }
    }

    /// <summary>
    /// Lists, in ascending order, the minutes after midnight at which a repeating schedule may
    /// start within a day.
    /// </summary>
    public class MinuteSchema
    {
        public MinuteSchema(DateTime startTimeInDay, DateTime? stopTimeInDay, int dayRepetition)
        {
            this.Minutes = new List<int>();
            // The start minute is always included; 08:00 gives 8 × 60 + 0 = 480.
            int startMinutes = startTimeInDay.Hour * 60 + startTimeInDay.Minute;
            this.Minutes.Add(startMinutes);
            // A repetition of zero or less keeps only the start minute.
            if (dayRepetition > 0)
            {
                int stopMinutes;
                if (stopTimeInDay != null)
                {
                    stopMinutes = stopTimeInDay.Value.Hour * 60 + stopTimeInDay.Value.Minute;
                }
                else
                {
                    // Without a stop time, the repetitions run up to 23:59, the last minute of the
                    // day.
                    stopMinutes = 24 * 60 - 1;
                }
                // Steps from start to stop inclusive. Start 480, stop 600 and repetition 45 give
                // 480, 525 and 570, as 615 is past the stop. A stop before the first step adds
                // nothing.
                for (int i = startMinutes + dayRepetition; i <= stopMinutes; i += dayRepetition)
                {
                    this.Minutes.Add(i);
                }
            }
        }

        private List<int> Minutes { get; set; }

        /// <summary>
        /// Returns the first listed minute at or after minutePart, or null once the day's last
        /// start has passed. With the list 480, 525, 570, asking for 530 gives 570 and asking for
        /// 571 gives null.
        /// </summary>
        internal int? FindNextMinute(int minutePart)
        {
            foreach (int m in this.Minutes)
            {
                if (minutePart <= m)
                {
                    return m;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Holds allowed days over two consecutive months, so a search near the end of a month can
    /// still find a day in the next one.
    /// </summary>
    public class MonthSchema
    {
        public MonthSchema(DateTime dtMonth, ScheduleDayType dayValue)
        {
            // m1 covers dtMonth's month and m2 the month after. AddMonths keeps the date valid, so
            // January 31 moves to the last day of February.
            m1 = new OneMonthSchema(dtMonth, dayValue);
            m2 = new OneMonthSchema(dtMonth.AddMonths(1), dayValue);
        }

        public DateTime? FindNextDay(DateTime pointInTime)
        {
            // Drops the time of day through a date-text round trip, so any moment on a day matches
            // that day itself.
            DateTime dayPart = CGDateTime.DbShortDateToDateTime(CGDateTime.DateTimeToDbShortDate(pointInTime));
            DateTime? result = this.m1.FindNextDay(dayPart);
            // The second month is consulted only when the first has no day at or after dayPart. A
            // search from January 31 with numbered days "15" therefore gives February 15.
            if (result == null)
            {
                return this.m2.FindNextDay(dayPart);
            }
            return result;
        }

        private OneMonthSchema m1 { get; set; }

        private OneMonthSchema m2 { get; set; }
    }

    /// <summary>
    /// Builds the allowed dates within one month for the given day type. Any day type that is
    /// neither daily nor weekdays is read as numbered days.
    /// </summary>
    public class OneMonthSchema
    {
        public OneMonthSchema(DateTime dtMonth, ScheduleDayType dayValue)
        {
            this.Days = new List<DateTime>();
            int year = dtMonth.Year;
            int month = dtMonth.Month;
            int days = DateTime.DaysInMonth(year, month);
            // Date text made of the year, the month and day 01, giving the month's first day to
            // step forward from.
            DateTime dt = CGDateTime.DbShortDateToDateTime(year.ToString("D4") + month.ToString("D2") + "01");
            if (dayValue is DailyScheduleDayType)
            {
                for (int i = 0; i < days; i++)
                {
                    this.Days.Add(dt);
                    dt = dt.AddDays(1);
                }
            }
            else
            {
                if (dayValue is WeekDaysScheduleDayType)
                {
                    WeekDaysScheduleDayType dv = dayValue as WeekDaysScheduleDayType;
                    for (int i = 0; i < days; i++)
                    {
                        foreach (ScheduleWeekDays wd in dv.WeekDays)
                        {
                            // A day matches only when the enum member's name equals the lowercased
                            // English DayOfWeek name, such as "monday".
                            if (dt.DayOfWeek.ToString().ToLower() == wd.ToString())
                            {
                                this.Days.Add(dt);
                                break;
                            }
                        }
                        dt = dt.AddDays(1);
                    }
                }
                else
                {
                    NumberedDaysScheduleDayType dv = dayValue as NumberedDaysScheduleDayType;
                    // NumberedDays is a comma-separated list of day numbers and from-to ranges.
                    // Days outside 1 to the month's length are skipped, so "1,15-17,31" in a
                    // 28-day February gives 1, 15, 16 and 17. A part that is not a number makes
                    // int.Parse throw.
                    string[] parts = dv.NumberedDays.Split(',');
                    foreach (string part in parts)
                    {
                        if (part.Contains('-'))
                        {
                            string partl = part.Substring(0, part.IndexOf('-'));
                            string partr = part.Substring(part.IndexOf('-') + 1);
                            int l = int.Parse(partl);
                            int r = int.Parse(partr);
                            // A range whose left number is greater than its right adds no days.
                            for (int i = l; i <= r; i++)
                            {
                                if (i >= 1 && i <= days)
                                {
                                    dt = CGDateTime.DbShortDateToDateTime(year.ToString("D4") + month.ToString("D2") + i.ToString("D2"));
                                    this.Days.Add(dt);
                                }
                            }
                        }
                        else
                        {
                            int i = int.Parse(part);
                            if (i >= 1 && i <= days)
                            {
                                dt = CGDateTime.DbShortDateToDateTime(year.ToString("D4") + month.ToString("D2") + i.ToString("D2"));
                                this.Days.Add(dt);
                            }
                        }
                    }
                    // Sorting is needed because numbers and ranges may be listed in any order, and
                    // FindNextDay takes the first match.
                    this.Days.Sort();
                }
            }
            // Removes repeated dates, such as the 5th that "5,3-6" would otherwise list twice.
            this.Days = this.Days.Distinct().ToList();
        }

        public List<DateTime> Days { get; set; }

        /// <summary>
        /// Relies on Days being ascending, so the first date at or after dayPart is the nearest
        /// one. Returns null when the month has no allowed day left.
        /// </summary>
        internal DateTime? FindNextDay(DateTime dayPart)
        {
            foreach (DateTime d in this.Days)
            {
                if (dayPart <= d)
                {
                    return d;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Decides which days of a month a repeating schedule may run on. The base holds no data, so
    /// its SameContent checks only that the other side is a ScheduleDayType.
    /// </summary>
    public abstract class ScheduleDayType
    {
        public abstract ScheduleDayType Clone();

        protected virtual void CopyFields(ScheduleDayType template)
        {
       }

        public static bool SameContent(ScheduleDayType o1, ScheduleDayType o2)
        {
            if (o1 != null)
            {
                return o1.SameContent(o2);
            }
            else
            {
                return o2 == null;
            }
        }

        public virtual bool SameContent(object obj)
        {
            ScheduleDayType o = obj as ScheduleDayType;
            if (o == null)
            {
                return false;
            }

            return true;
        }
    }

    public class DailyScheduleDayType : ScheduleDayType
    {
        public override ScheduleDayType Clone()
        {
            DailyScheduleDayType clone = new DailyScheduleDayType();
            clone.CopyFields(this);
            return clone;
        }

        /// <summary>
        /// Daily types have no fields, so any two of them are equal.
        /// </summary>
        public override bool SameContent(object obj)
        {
            DailyScheduleDayType d = obj as DailyScheduleDayType;
            if (!base.SameContent(d))
            {
                return false;
            }

            return true;
        }
    }

    public class NumberedDaysScheduleDayType : ScheduleDayType
    {
        public NumberedDaysScheduleDayType(string numberedDays) : base()
        {
            this.NumberedDays = numberedDays;
        }

        public string NumberedDays { get; private set; }

        /// <summary>
        /// Used only by Clone, which then sets NumberedDays through CopyFields.
        /// </summary>
        private NumberedDaysScheduleDayType(): base()
        {
        }

        public override ScheduleDayType Clone()
        {
            NumberedDaysScheduleDayType clone = new NumberedDaysScheduleDayType();
            clone.CopyFields(this);
            return clone;
        }

        protected override void CopyFields(ScheduleDayType template)
        {
            base.CopyFields(template);

            NumberedDaysScheduleDayType t = template as NumberedDaysScheduleDayType;
            this.NumberedDays = t.NumberedDays;
        }

        public override bool SameContent(object obj)
        {
            NumberedDaysScheduleDayType nd = obj as NumberedDaysScheduleDayType;
            if (!base.SameContent(nd))
            {
                return false;
            }

            // Compares the raw text, so "1,2" and "1-2" count as different even though they select
            // the same days.
            if (this.NumberedDays != nd.NumberedDays)
            {
                return false;
            }

            return true;
        }
    }
    
    public class WeekDaysScheduleDayType : ScheduleDayType
    {
        /// <summary>
        /// Leaves WeekDays null; Clone relies on CopyFields to assign a list afterwards.
        /// </summary>
        public WeekDaysScheduleDayType() : base()
        {
        }

        /// <summary>
        /// Each comma-separated name is parsed with Enum.Parse, which throws on a name that is not
        /// a ScheduleWeekDays member.
        /// </summary>
        public WeekDaysScheduleDayType(string weekDays) : base()
        {
            this.WeekDays = new List<ScheduleWeekDays>();
            string[] days = weekDays.Split(',');
            foreach (string day in days)
            {
                this.WeekDays.Add((ScheduleWeekDays)Enum.Parse(typeof(ScheduleWeekDays), day));
            }
        }

        public List<ScheduleWeekDays> WeekDays { get; set; }

        public override ScheduleDayType Clone()
        {
            WeekDaysScheduleDayType clone = new WeekDaysScheduleDayType();
            clone.CopyFields(this);
            return clone;
        }

        protected override void CopyFields(ScheduleDayType template)
        {
            base.CopyFields(template);

            WeekDaysScheduleDayType t = template as WeekDaysScheduleDayType;
            // A new list is built, so the clone and the template do not share one.
            this.WeekDays = new List<ScheduleWeekDays>();
            foreach (ScheduleWeekDays wd in t.WeekDays)
            {
                this.WeekDays.Add(wd);
            }
        }

        public override bool SameContent(object obj)
        {
            WeekDaysScheduleDayType wd = obj as WeekDaysScheduleDayType;
            if (!base.SameContent(wd))
            {
                return false;
            }

            // Order matters: the same days listed in a different order compare unequal.
            if (this.WeekDays.Count() != wd.WeekDays.Count())
            {
                return false;
            }

            for (int i = 0; i < this.WeekDays.Count(); i++)
            {
                if (this.WeekDays[i] != wd.WeekDays[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
