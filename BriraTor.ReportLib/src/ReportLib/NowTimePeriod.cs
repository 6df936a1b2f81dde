/*
 * Represents the current day, ISO week or month, read from DateTime.Now on every call rather than
 * at construction. Two calls that straddle a day, week or month boundary can therefore differ.
 * Only the time unit is stored, so cloning and comparison concern the unit alone. ToString gives
 * the keyword now, while ToAbsoluteTimePeriod gives the concrete database key.
 */
using System;
using System.Collections.Generic;

namespace BriraTor.ReportLib
{
    public class NowTimePeriod : TimePeriod
    {
        /// <summary>
        /// Used by Clone, which then overwrites TimeUnit from the template.
        /// </summary>
        private NowTimePeriod() 
        {
            TimeUnit = DatabaseCache.TimeUnits.Day;
        }

        public NowTimePeriod(TimeUnit timeUnit)
        {
            TimeUnit = timeUnit;
        }

        public override string ToString()
        {
            return "now";
        }

        /// <summary>
        /// Gives yyyyMMdd, yyyyww or yyyyMM according to the unit; any other unit throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override string ToAbsoluteTimePeriod()
        {
            if (TimeUnit == DatabaseCache.TimeUnits.Day)
            {
                return CGDateTime.DateTimeToDbShortDate(DateTime.Now);
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                return (new Week(DateTime.Now).WeekToDbWeek());
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Month)
            {
                return CGDateTime.DateTimeToDbMonth(DateTime.Now);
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
                L.Add(CGDateTime.DateTimeToDbShortDate(DateTime.Now));
                return L;
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                // The ISO week containing now, expanded from Monday to Sunday.
                DaysOfWeek = (new Week(DateTime.Now)).Days;
                foreach (DateTime D in DaysOfWeek)
                {
                    L.Add(CGDateTime.DateTimeToDbShortDate(D));
                }
                return L;
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Month)
            {
                // Formatting to yyyyMM and parsing back truncates now to the first of the month at
                // midnight, which MonthToDays needs as its starting day.
                DaysOfMonth = CGDateTime.MonthToDays(CGDateTime.DbMonthToDateTime(CGDateTime.DateTimeToDbMonth(DateTime.Now)));
                foreach (DateTime D in DaysOfMonth)
                {
                    L.Add(CGDateTime.DateTimeToDbShortDate(D));
                }
                return L;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Returns a one-element list; unlike DayList, it throws NotSupportedException for units
        /// other than week.
        /// </summary>
        public override List<string> WeekList()
        {
            if (TimeUnit != DatabaseCache.TimeUnits.Week)
            {
                throw new NotSupportedException();
            }
            return new List<string> { new Week(DateTime.Now).WeekToDbWeek() };
        }

        public override List<string> MonthList()
        {
            if (TimeUnit != DatabaseCache.TimeUnits.Month)
            {
                throw new NotSupportedException();
            }
            return new List<string> { CGDateTime.DateTimeToDbMonth(DateTime.Now) };
        }

        /// <summary>
        /// A single current period is never reported as exceeding the limit, whatever the limit is.
        /// </summary>
        public override bool ExceedsMaxDaysAllowed(int maxDaysAllowed)
        {
            return false;
        }

        public override TimePeriod Clone()
        {
            NowTimePeriod Clone = new NowTimePeriod();
            Clone.CopyFields(this);
            return Clone;
        }

        protected override void CopyFields(TimePeriod template)
        {
            base.CopyFields(template);
        }

        /// <summary>
        /// Any two NowTimePeriod objects with the same unit are equal; other types fail in
        /// base.SameContent.
        /// </summary>
        public override bool SameContent(object obj)
        {
            NowTimePeriod that = obj as NowTimePeriod;

            if (!base.SameContent(that))
            {
                return false;
            }
            return true;
        }
    }
}
