/*
 * Abstract base that keeps the time unit and routes PeriodList to the day, week or month list for
 * that unit. Subclasses extend CopyFields and SameContent by calling the base first, so the unit
 * is copied and compared in one place.
 */
using System.Collections.Generic;

namespace BriraTor.ReportLib
{
    public abstract class TimePeriod
    {
        protected TimePeriod() 
        {
        }

        protected TimeUnit TimeUnit { get; set; }

        public abstract string ToAbsoluteTimePeriod();

        public virtual List<string> PeriodList()
        {
            if (TimeUnit == DatabaseCache.TimeUnits.Day)
            {
                return DayList();
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                return WeekList();
            }
            if (TimeUnit == DatabaseCache.TimeUnits.Month)
            {
                return MonthList();
            }
            // A unit other than day, week or month yields a list holding one empty string, not an
            // empty list or an exception.
            return new List<string> { "" };
        }

        public abstract List<string> DayList();

        public abstract List<string> WeekList();

        public abstract List<string> MonthList();

        public abstract bool ExceedsMaxDaysAllowed(int maxDaysAllowed);

        public abstract TimePeriod Clone();

        protected virtual void CopyFields(TimePeriod template)
        {
            TimeUnit = template.TimeUnit;
        }

        /// <summary>
        /// Null-safe comparison: two nulls are equal.
        /// </summary>
        public static bool SameContent(TimePeriod o1, TimePeriod o2)
        {
            if (o1 == null)
            {
                return o2 == null;
            }
            return o1.SameContent(o2);
        }

        /// <summary>
        /// Returns false for null or for any object that is not a TimePeriod; beyond that, only
        /// TimeUnit is compared here.
        /// </summary>
        public virtual bool SameContent(object obj)
        {
            TimePeriod that = obj as TimePeriod;

            if (that == null)
            {
                return false;
            }
            if (this.TimeUnit != that.TimeUnit)
            {
                return false;
            }
            return true;
        }

    }
}
