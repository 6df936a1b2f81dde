/*
 * Models an ISO 8601 week as a year plus a week number. It parses yyyyww text, converts from a
 * date, orders weeks, does week arithmetic across year ends and expands a week to its
 * Monday-to-Sunday dates. Week numbers come from the invariant calendar's GetWeekOfYear, corrected
 * for early January. WeeksInYear reuses that routine, and the constructors and AddWeeks rely on it
 * to keep WeekNo in range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BriraTor.ReportLib
{
    public class Week
    {
        public int Year { get; private set; }
        public int WeekNo { get; private set; }

        /// <summary>
        /// Rejects week 0, or a week beyond the year's ISO count, such as week 53 in a 52-week
        /// year.
        /// </summary>
        public Week(int y, int w)
        {
            Year = y;
            WeekNo = w;
            if (WeekNo < 1 || WeekNo > WeeksInYear(Year))
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Takes the ISO week-based year, which can differ from dt.Year near the year's ends.
        /// </summary>
        public Week(DateTime dt)
        {
            int week1, year1;
            week1 = GetIso8601WeekOfYear(dt, out year1);
            WeekNo = week1;
            Year = year1;
        }

        /// <summary>
        /// Expects exactly six characters. Shorter text, non-digits, extra characters or an
        /// out-of-range week all surface as ArgumentException.
        /// </summary>
        public Week(string s)
        {
            try
            {
                Year = Int32.Parse(s.Substring(0, 4));
                WeekNo = Int32.Parse(s.Substring(4, 2));
                if ((s.Length > 6) || (WeekNo < 1) || (WeekNo > WeeksInYear(Year)))
                {
                    throw new ArgumentException();
                }
            }
            catch
            {
                throw new ArgumentException();
            }
        }

        public List<DateTime> Days
        {
            get
            {
                List<DateTime> L = new List<DateTime>();
                // Starts from the week's Monday; the seven dates may span two calendar years.
                DateTime D = FirstDateOfWeek();
                for (int i = 1; i <= 7; i++)
                {
                    L.Add(D);
                    D = D.AddDays(1);
                }
                return L;
            }
        }

        public string WeekToDbWeek()
        {
            return Year.ToString("D4") + WeekNo.ToString("D2");
        }

        public bool Equals(Week w)
        {
            return (Year == w.Year) && (WeekNo == w.WeekNo);
        }

        public bool LessThan(Week w)
        {
            if (Year < w.Year)
            {
                return true;
            }
            if (Year > w.Year)
            {
                return false;
            }
            return (WeekNo < w.WeekNo);
        }

        public static int GetIso8601WeekOfYear(DateTime date, out int year)
        {
            // Seriously cheat.  If it's Monday, Tuesday or Wednesday, then it'll 
            // be the same week# as whatever Thursday, Friday or Saturday are,
            // and we always get those right
            var calendar = CultureInfo.InvariantCulture.Calendar;
            DayOfWeek day = calendar.GetDayOfWeek(date);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                date = date.AddDays(3);
            }

            // Return the week of our adjusted day
            year = date.Year;
            // The year is read after the shift, so a late-December Monday that moves into January
            // reports the new year.
            var w = calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            // Week 52 or 53 outside December means an early-January date belongs to the previous
            // year's last week. For example, a Friday 1 January in week 53 reports the prior year.
            if (w >= 52 && date.Month < 12)
            {
                year--;
            }
            return w;
        }

        /// <summary>
        /// Returns a new Week, and incr may be negative. Example: from week 51 of a 52-week year,
        /// incr 3 spends 2 steps to reach week 1 of the next year, then adds 1 to give week 2.
        /// </summary>
        public Week AddWeeks(Int32 incr)
        {
            Week W = new Week(Year, WeekNo);
            if (incr >= 0)
            {
                do
                {
                    int WeeksInThisYear = WeeksInYear(W.Year);
                    if (W.WeekNo + incr > WeeksInThisYear)
                    {
                        incr -= (WeeksInThisYear - W.WeekNo + 1);
                        W.Year += 1;
                        W.WeekNo = 1;
                    }
                    else
                    {
                        W.WeekNo += incr;
                        incr = 0;
                    }
                } while (incr > 0);
            }
            else
            {
                do
                {
                    // Backwards, reaching the previous year's last week consumes WeekNo steps.
                    // Week 2 with incr -3 becomes incr -1 at week 52 or 53, then one more step
                    // back.
                    if (W.WeekNo + incr < 1)
                    {
                        int WeeksInThePreviousYear = WeeksInYear(W.Year - 1);
                        incr += W.WeekNo;
                        W.Year -= 1;
                        W.WeekNo = WeeksInThePreviousYear;
                    }
                    else
                    {
                        W.WeekNo += incr;
                        incr = 0;
                    }
                } while (incr < 0);
            }
            return W;
        }

        public static int WeekNumber(DateTime date)
        {
            int year;

            return GetIso8601WeekOfYear(date, out year);
        }

        public DateTime FirstDateOfWeek()
        {
            int year = Year;
            int weekOfYear = WeekNo;

            DateTime jan1 = new DateTime(year, 1, 1);

            // Monday-first numbering makes this 1 minus Jan 1's weekday: -2 when 1 January is a
            // Wednesday, giving the Monday two days earlier.
            int daysOffset = CGDateTime.WeekDayNumber(DayOfWeek.Monday) - CGDateTime.WeekDayNumber(jan1.DayOfWeek);

            DateTime firstMonday = jan1.AddDays(daysOffset);

            // Iso8601 allows first week to be a partial week
            int year1, firstWeek = GetIso8601WeekOfYear(jan1, out year1);
            // If 1 January is in week 1, firstMonday already starts week 1, so week N is N-1 weeks
            // on. Otherwise firstMonday starts the prior year's last week, and week 1 is seven
            // days later.
            if (firstWeek <= 1)
            {
                weekOfYear -= 1;
            }

            DateTime result = firstMonday.AddDays(weekOfYear * 7);

            return result;
        }

        /// <summary>
        /// Counts the Monday-to-Sunday weeks touched by the range. Under 7 days, the range spans
        /// two weeks only if it wraps past Sunday. Example: Monday to the following Monday gives
        /// WeekDays 7 - 7 + 1 = 1, one loop pass, and a result of 2.
        /// </summary>
        public static int NumberOfWeeks(DateTime dateFrom, DateTime dateTo)
        {
            TimeSpan Duration = dateTo.Subtract(dateFrom);
            if (Duration.Days < 7)
            {
                if (CGDateTime.WeekDayNumber(dateFrom.DayOfWeek) > CGDateTime.WeekDayNumber(dateTo.DayOfWeek))
                {
                    return 2;
                }
                return 1;
            }
            int WeekDays = Duration.Days - 7 + CGDateTime.WeekDayNumber(dateFrom.DayOfWeek);
            int Weeks = 1;
            int Days = 0;
            Weeks = 1;
            while (Days < WeekDays)
            {
                Days += 7;
                Weeks++;
            }
            return Weeks;
        }

        /// <summary>
        /// 28 December always falls in its year's last ISO week, so its week number is the count,
        /// 52 or 53.
        /// </summary>
        public static int WeeksInYear(int year)
        {
            int year1;
            return GetIso8601WeekOfYear(new DateTime(year, 12, 28), out year1);
        }
    }
}
