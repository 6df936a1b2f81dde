/*
 * Checks time periods and schedules. AbsoluteTimePeriod parses comma-separated single units and
 * from-to ranges and expands them into unit lists and day lists, while NowTimePeriod and
 * PreviousTimePeriod follow the clock. Week numbers weeks in ISO fashion as a four-digit year plus
 * a two-digit week. Schedules compute the next start after a given moment. At and Repeat turn the
 * database date and time text forms into DateTime values, so each expected start can be written as
 * text.
 */
using System;
using System.Linq;
using BriraTor.ReportLib;
using Xunit;

namespace BriraTor.Tests
{
    public class TimeTests
    {
        static readonly TimeUnitList Units = DatabaseCache.TimeUnits;

        [Fact]
        public void AbsolutePeriodTextGivesDaysWeeksAndMonths()
        {
            // A range expands day by day across the month end, giving four days up to the 2nd; the
            // repeated 1st appears once in PeriodList, while ToString keeps the text as given.
            var days = new AbsoluteTimePeriod(Units.Day, "20260227-20260302,20260301,20260310");
            Assert.Equal(new[] { "20260227", "20260228", "20260301", "20260302", "20260310" }, days.PeriodList());
            Assert.Equal("20260227-20260302,20260301,20260310", days.ToString());

            // The year 2026 has 53 ISO weeks, so week 53 lies between week 52 and week 1 of 2027;
            // three weeks give 21 days, starting on the Monday of week 52.
            var weeks = new AbsoluteTimePeriod(Units.Week, "202652-202701");
            Assert.Equal(new[] { "202652", "202653", "202701" }, weeks.PeriodList());
            Assert.Equal(21, weeks.DayList().Count);
            Assert.Equal("20261221", weeks.DayList().First());

            var months = new AbsoluteTimePeriod(Units.Month, "202601-202603");
            Assert.Equal(new[] { "202601", "202602", "202603" }, months.PeriodList());
            // January, February and March give 31 + 28 + 31 days; WeekList is not supported for a
            // month period.
            Assert.Equal(31 + 28 + 31, months.DayList().Count);
            Assert.Throws<NotSupportedException>(() => months.WeekList());

            // A clone has the same content, but a period without the extra days does not.
            Assert.True(TimePeriod.SameContent(days, days.Clone()));
            Assert.False(TimePeriod.SameContent(days, new AbsoluteTimePeriod(Units.Day, "20260227-20260302")));
        }

        [Fact]
        public void ReversedOrMalformedIntervalsAreRefused()
        {
            // A range that runs backwards is refused, and so is one whose two ends are the same
            // month.
            Assert.Equal("Illegal time interval", Assert.Throws<Exception>(() => new AbsoluteTimePeriod(Units.Day, "20260305-20260301")).Message);
            Assert.Equal("Illegal time interval", Assert.Throws<Exception>(() => new AbsoluteTimePeriod(Units.Month, "202601-202601")).Message);
            // A trailing comma is a syntax error; a 30th of February and a week 54 throw as well.
            Assert.Equal("Illegal syntax", Assert.Throws<Exception>(() => new AbsoluteTimePeriod(Units.Day, "20260301,")).Message);
            Assert.ThrowsAny<Exception>(() => new AbsoluteTimePeriod(Units.Day, "20260230"));
            Assert.ThrowsAny<Exception>(() => new AbsoluteTimePeriod(Units.Week, "202654"));
        }

        [Fact]
        public void MaximumNumberOfDaysCountsDistinctDays()
        {
            // The 1st to the 10th plus a repeated 5th makes ten distinct days, so a limit of 10 is
            // not exceeded but a limit of 9 is.
            var period = new AbsoluteTimePeriod(Units.Day, "20260301-20260310,20260305");
            Assert.False(period.ExceedsMaxDaysAllowed(10));
            Assert.True(period.ExceedsMaxDaysAllowed(9));
            // A limit of 0 gives false, as do a twelve-month period and a Now period even with
            // small limits.
            Assert.False(period.ExceedsMaxDaysAllowed(0));
            Assert.False(new AbsoluteTimePeriod(Units.Month, "202601-202612").ExceedsMaxDaysAllowed(9));
            Assert.False(new NowTimePeriod(Units.Day).ExceedsMaxDaysAllowed(1));
        }

        [Fact]
        public void NowAndPreviousFollowTheClock()
        {
            var today = DateTime.Now;
            Assert.Equal(new[] { today.ToString("yyyyMMdd") }, new NowTimePeriod(Units.Day).PeriodList());
            Assert.Equal(new[] { today.AddDays(-1).ToString("yyyyMMdd") }, new PreviousTimePeriod(Units.Day).PeriodList());
            Assert.Equal(new[] { today.AddMonths(-1).ToString("yyyyMM") }, new PreviousTimePeriod(Units.Month).PeriodList());
            // The previous week covers 7 days, and its absolute form is the week of the date seven
            // days back.
            var previousWeek = new PreviousTimePeriod(Units.Week).DayList();
            Assert.Equal(7, previousWeek.Count);
            Assert.Equal(new Week(today.AddDays(-7)).WeekToDbWeek(), new PreviousTimePeriod(Units.Week).ToAbsoluteTimePeriod());
            // Now by month covers every day of the current month.
            Assert.Equal(DateTime.DaysInMonth(today.Year, today.Month), new NowTimePeriod(Units.Month).DayList().Count);
        }

        [Fact]
        public void IsoWeeksCrossTheYear()
        {
            // The 1st of January 2027 is a Friday and so belongs to week 53 of 2026; the 30th of
            // December 2024, a Monday, opens week 1 of 2025.
            Assert.Equal("202653", new Week(new DateTime(2027, 1, 1)).WeekToDbWeek());
            Assert.Equal("202701", new Week(new DateTime(2027, 1, 4)).WeekToDbWeek());
            Assert.Equal("202501", new Week(new DateTime(2024, 12, 30)).WeekToDbWeek());
            // Week 53 of 2026 begins on Monday the 28th of December.
            Assert.Equal(new DateTime(2026, 12, 28), new Week("202653").Days.First());
            // Weeks touched, both ends counted: Monday to the next Monday, Sunday 1 March to Monday 9 March 2026.
            Assert.Equal(2, Week.NumberOfWeeks(new DateTime(2026, 3, 2), new DateTime(2026, 3, 9)));
            Assert.Equal(3, Week.NumberOfWeeks(new DateTime(2026, 3, 1), new DateTime(2026, 3, 9)));
            // AddWeeks crosses years both ways: forward past week 53 of 2026, and back to week 52
            // of 2025.
            Assert.Equal("202701", new Week("202653").AddWeeks(1).WeekToDbWeek());
            Assert.Equal("202552", new Week("202601").AddWeeks(-1).WeekToDbWeek());
            Assert.Equal(53, Week.WeeksInYear(2026));
            // The year 2025 has only 52 ISO weeks, so week 53 is refused.
            Assert.Throws<ArgumentException>(() => new Week("202553"));
        }

        /// <summary>
        /// Parses the yyyyMMdd HH:mm:ss text form used throughout these tests.
        /// </summary>
        static DateTime At(string dbDateTime) => CGDateTime.DbDateTimeToDateTime(dbDateTime);

        /// <summary>
        /// First date the 2nd, first start 08:00, an optional stop time and last date, and a
        /// repetition that the tests show counts in minutes; the three flags are passed as true,
        /// false, false.
        /// </summary>
        static RepeatSchedule Repeat(ScheduleDayType days, string stop, int repetition, string lastDate = null)
        {
            return new RepeatSchedule(true, false, false, CGDateTime.DbShortDateToDateTime("20260302"),
                lastDate == null ? (DateTime?)null : CGDateTime.DbShortDateToDateTime(lastDate),
                CGDateTime.DbTimeToDateTime("08:00"), stop == null ? (DateTime?)null : CGDateTime.DbTimeToDateTime(stop),
                days, repetition);
        }

        [Fact]
        public void ScheduleGivesTheNextStart()
        {
            // A run-once schedule gives its single time until that time has passed, then null; a
            // manual schedule gives no time here.
            var once = new RunOnceSchedule { FirstDate = CGDateTime.DbShortDateToDateTime("20260310"), StartTimeInDay = CGDateTime.DbTimeToDateTime("14:30") };
            Assert.Equal(At("20260310 14:30:00"), once.GetNextScheduledTime(At("20260301 10:00:00")));
            Assert.Null(once.GetNextScheduledTime(At("20260310 14:31:00")));
            Assert.Null(new ManualSchedule().GetNextScheduledTime(At("20260301 10:00:00")));

            var daily = Repeat(new DailyScheduleDayType(), "09:00", 20);
            // Before the first date, the next start is the first date at 08:00.
            Assert.Equal(At("20260302 08:00:00"), daily.GetNextScheduledTime(At("20260201 12:00:00")));
            // Every 20 minutes from 08:00 to 09:00: at 08:41 the next start is 09:00, the stop
            // time itself; after 09:00 it moves to 08:00 the next day.
            Assert.Equal(At("20260305 09:00:00"), daily.GetNextScheduledTime(At("20260305 08:41:00")));
            Assert.Equal(At("20260306 08:00:00"), daily.GetNextScheduledTime(At("20260305 09:01:00")));
            // With no stop time and a repetition of 0 there is one start a day; 08:01 is past it,
            // so the next start is the following day at 08:00.
            Assert.Equal(At("20260305 08:00:00"), Repeat(new DailyScheduleDayType(), null, 0).GetNextScheduledTime(At("20260304 08:01:00")));
            // Seconds into a start minute (a run just started) give the next one.
            Assert.Equal(At("20260305 08:40:00"), daily.GetNextScheduledTime(At("20260305 08:20:30")));

            // Set through properties instead of the constructor; the same times give 08:20 as the
            // next start after 08:01.
            var set = new RepeatSchedule { FirstDate = CGDateTime.DbShortDateToDateTime("20260302"), StartTimeInDay = CGDateTime.DbTimeToDateTime("08:00"),
                StopTimeInDay = CGDateTime.DbTimeToDateTime("09:00"), DayRepetition = 20 };
            Assert.Equal(At("20260305 08:20:00"), set.GetNextScheduledTime(At("20260305 08:01:00")));
        }

        [Fact]
        public void ScheduleKeepsToWeekDaysNumberedDaysAndTheLastDate()
        {
            // 2026-03-06 is a Friday, 2026-03-09 a Monday.
            var weekDays = Repeat(new WeekDaysScheduleDayType("monday,friday"), null, 0);
            // Only Mondays and Fridays: from Tuesday the 3rd, the next start is Friday the 6th,
            // and one minute after that start it moves on to Monday the 9th.
            Assert.Equal(At("20260306 08:00:00"), weekDays.GetNextScheduledTime(At("20260303 09:00:00")));
            Assert.Equal(At("20260309 08:00:00"), weekDays.GetNextScheduledTime(At("20260306 08:01:00")));

            var numbered = Repeat(new NumberedDaysScheduleDayType("17,1,15-17"), null, 0);
            // The list 17, 1 and 15-17 overlaps itself: from the 2nd the next listed day is the
            // 15th, and after the 17th's start it is the 1st of April.
            Assert.Equal(At("20260315 08:00:00"), numbered.GetNextScheduledTime(At("20260302 09:00:00")));
            Assert.Equal(At("20260401 08:00:00"), numbered.GetNextScheduledTime(At("20260317 08:01:00")));
            // Of days 31 and 30, only the 30th exists in April, and it is the next start.
            Assert.Equal(At("20260430 08:00:00"), Repeat(new NumberedDaysScheduleDayType("31,30"), null, 0).GetNextScheduledTime(At("20260401 09:00:00")));

            var ending = Repeat(new DailyScheduleDayType(), "09:00", 30, "20260305");
            // Last date the 5th, every 30 minutes until 09:00: the 09:00 start on the last date is
            // still given, and after it nothing is.
            Assert.Equal(At("20260305 09:00:00"), ending.GetNextScheduledTime(At("20260305 08:31:00")));
            Assert.Null(ending.GetNextScheduledTime(At("20260305 09:01:00")));
        }
    }
}
