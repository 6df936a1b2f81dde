/*
 * Parses one day (yyyyMMdd), ISO week (yyyyww) or month (yyyyMM) value into a comparable form, and
 * a parse failure throws from the constructor. IsLessThan compares only against the same subclass.
 */
using System;

namespace BriraTor.ReportLib
{
    public abstract class TimeSpecification
    {
        public abstract bool IsLessThan(TimeSpecification ts);
    }

    class TimeDaySpecification : TimeSpecification
    {
        public DateTime Day { get; private set; }

        public TimeDaySpecification(string sDay)
        {
            Day = CGDateTime.DbShortDateToDateTime(sDay);
        }

        /// <summary>
        /// Precondition: ts is the same subclass. AbsoluteTimePeriod meets this because both range
        /// ends come from one TimeUnit.
        /// </summary>
        public override bool IsLessThan(TimeSpecification ts)
        {
            TimeDaySpecification tds = ts as TimeDaySpecification;
            return Day < tds.Day;
        }
    }

    class TimeWeekSpecification : TimeSpecification
    {
        public Week Week { get; private set; }

        public TimeWeekSpecification(string sWeek)
        {
            Week = new Week(sWeek);
        }

        public override bool IsLessThan(TimeSpecification ts)
        {
            TimeWeekSpecification tws = ts as TimeWeekSpecification;
            return Week.LessThan(tws.Week);
        }
    }

    class TimeMonthSpecification : TimeSpecification
    {
        public DateTime Month { get; private set; }

        public TimeMonthSpecification(string sMonth)
        {
            // Stored as the first of the month at midnight, which the month loops and MonthToDays
            // rely on.
            Month = CGDateTime.DbMonthToDateTime(sMonth);
        }

        public override bool IsLessThan(TimeSpecification ts)
        {
            TimeMonthSpecification tms = ts as TimeMonthSpecification;
            return Month < tms.Month;
        }
    }
}
