/*
 * Represents the day, ISO week or month before the current one, computed from DateTime.Now on
 * every call, so results shift as the clock crosses a boundary. It stores only the time unit and
 * mirrors NowTimePeriod with a step of minus one unit. ToString gives the keyword previous;
 * ToAbsoluteTimePeriod gives the concrete database key.
 */
using System;
using System.Collections.Generic;

namespace BriraTor.ReportLib
{
    public class PreviousTimePeriod : TimePeriod
    {
        /// <summary>
        /// Used by Clone, which then overwrites TimeUnit from the template.
        /// </summary>
        private PreviousTimePeriod()
        {
            TimeUnit = DatabaseCache.TimeUnits.Day;
        }

        public PreviousTimePeriod(TimeUnit timeUnit)
        {
            TimeUnit = timeUnit;
        }

        public override string ToString()
        {
            return "previous";
        }

        public override string ToAbsoluteTimePeriod()
        {
            if (TimeUnit == DatabaseCache.TimeUnits.Day)
            {
                return CGDateTime.DateTimeToDbShortDate(DateTime.Now.AddDays(-1));
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                // AddWeeks(-1) crosses year ends: from week 1 it moves to the previous year's last
                // week, 52 or 53.
                return (new Week(DateTime.Now).AddWeeks(-1).WeekToDbWeek());
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Month)
            {
                // AddMonths(-1) clamps the day when needed, for example from the 31st to the last
                // day of the previous month, so the result is always the month before.
                return CGDateTime.DateTimeToDbMonth(DateTime.Now.AddMonths(-1));
            }
            throw new ArgumentOutOfRangeException();
        }

        public override List<string> DayList()
        {
            List<string> L = new List<string>();
            List<DateTime> DaysOfWeek;
            List<DateTime> DaysOfMonth;

            if (TimeUnit == DatabaseCache.TimeUnits.Day)
            {
                L.Add(CGDateTime.DateTimeToDbShortDate(DateTime.Now.AddDays(-1)));
                return L;
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                DaysOfWeek = (new Week(DateTime.Now).AddWeeks(-1)).Days;
                foreach (DateTime D in DaysOfWeek)
                {
                    L.Add(CGDateTime.DateTimeToDbShortDate(D));
                }
                return L;
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Month)
            {
                // The format-and-parse round trip truncates to the first of the previous month at
                // midnight, as MonthToDays requires.
                DaysOfMonth = CGDateTime.MonthToDays(CGDateTime.DbMonthToDateTime(CGDateTime.DateTimeToDbMonth(DateTime.Now.AddMonths(-1))));
                foreach (DateTime D in DaysOfMonth)
                {
                    L.Add(CGDateTime.DateTimeToDbShortDate(D));
                }
                return L;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// The list holds exactly one week key; units other than week throw NotSupportedException.
        /// </summary>
        public override List<string> WeekList()
        {
            if (TimeUnit != DatabaseCache.TimeUnits.Week)
            {
                throw new NotSupportedException();
            }
            return new List<string> { (new Week(DateTime.Now).AddWeeks(-1)).WeekToDbWeek() };
        }

        public override List<string> MonthList()
        {
            if (TimeUnit != DatabaseCache.TimeUnits.Month)
            {
                throw new NotSupportedException();
            }
            return new List<string> { CGDateTime.DateTimeToDbMonth(DateTime.Now.AddMonths(-1)) };
        }

        /// <summary>
        /// Always false: a single previous period is never treated as exceeding the limit.
        /// </summary>
        public override bool ExceedsMaxDaysAllowed(int maxDaysAllowed)
        {
            return false;
        }

        public override TimePeriod Clone()
        {
            PreviousTimePeriod Clone = new PreviousTimePeriod();
            Clone.CopyFields(this);
            return Clone;
        }

        protected override void CopyFields(TimePeriod template)
        {
            base.CopyFields(template);
        }

        /// <summary>
        /// Equal whenever the other object is a PreviousTimePeriod with the same unit.
        /// </summary>
        public override bool SameContent(object obj)
        {
            PreviousTimePeriod that = obj as PreviousTimePeriod;
            if (!base.SameContent(that))
            {
                return false;
            }
            return true;
        }
    }
}
