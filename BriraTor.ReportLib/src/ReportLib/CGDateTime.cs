/*
 * Converts between DateTime and two string forms: fixed database formats (yyyyMMdd HH:mm:ss,
 * yyyyMMdd, yyyyMM, HH:mm) and culture-dependent display strings. Partial database strings are
 * padded to the full layout and parsed through DbDateTimeToDateTime, so one exact pattern governs
 * all database parsing. It also numbers weekdays Monday-first and lists a month's days.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BriraTor.ReportLib
{
    public static class CGDateTime
    {
        public static DateTime DbDateTimeToDateTime(string dbDateTime)
        {
            return DateTime.ParseExact(dbDateTime, "yyyyMMdd HH:mm:ss", CultureInfo.CurrentCulture);
        }

        public static DateTime GuiDateTimeToDateTime(string guiDateTime)
        {
            return DateTime.Parse(guiDateTime, CultureInfo.CurrentCulture);
        }

        public static string DbDateTimeToGuiDateTime(string dbDateTime)
        {
            var dt = DbDateTimeToDateTime(dbDateTime);
            // Substring(8) keeps the time part of the database string, including its leading
            // space, and appends it to the culture's short date.
            return dt.ToShortDateString() + dbDateTime.Substring(8);
        }

        public static DateTime DbShortDateToDateTime(string dbShortDate)
        {
            string datetime = dbShortDate + " 00:00:00";
            return DbDateTimeToDateTime(datetime);
        }

        public static DateTime GuiShortDateToDateTime(string guiShortDate)
        {
            string datetime = guiShortDate + " 00:00:00";
            return GuiDateTimeToDateTime(datetime);
        }

        public static string DbShortDateToGuiShortDate(string dbShortDate)
        {
            var dt = DbShortDateToDateTime(dbShortDate);
            return dt.ToShortDateString();
        }

        public static DateTime DbTimeToDateTime(string dbTime)
        {
            // A bare HH:mm gets a fixed base date and zero seconds so that it fits the full
            // pattern; only the time of day is meaningful.
            string datetime = "19000101 " + dbTime + ":00";
            return DbDateTimeToDateTime(datetime);
        }

        public static DateTime DbMonthToDateTime(string dbMonth)
        {
            // Appends day 01 and midnight, giving the first moment of the month.
            string datetime = dbMonth + "01 00:00:00";
            return DbDateTimeToDateTime(datetime);
        }

        public static string DateTimeToDbDateTime(DateTime dt)
        {
            return dt.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string DateTimeToGuiDateTime(DateTime dt)
        {
            return dt.ToShortDateString() + dt.ToString(" HH:mm", CultureInfo.InvariantCulture);
        }

        public static string DateTimeToDbShortDate(DateTime dt)
        {
            return dt.ToString("yyyyMMdd");
        }

        public static string DateTimeToGuiShortDate(DateTime dt)
        {
            return dt.ToShortDateString();
        }

        public static string DateTimeToDbMonth(DateTime dt)
        {
            return dt.ToString("yyyyMM");
        }

        public static string DateTimeToDbTime(DateTime dt)
        {
            return dt.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Monday 1 through Saturday 6 come straight from the enum; Sunday, which is 0 in
        /// DayOfWeek, becomes 7.
        /// </summary>
        public static int WeekDayNumber(DayOfWeek d)
        {
            if (d == DayOfWeek.Sunday)
            {
                return 7;
            }
            return (int)d;
        }

        /// <summary>
        /// Counts the month's length but steps from whatever day month holds, so the caller must
        /// pass the first of the month; a 30-day month gives 30 entries.
        /// </summary>
        internal static List<DateTime> MonthToDays(DateTime month)
        {
            List<DateTime> days = new List<DateTime>();
            var year = month.Year;
            var monthNo = month.Month;
            var d = month;
            for (int i = 0; i < DateTime.DaysInMonth(year, monthNo); i++)
            {
                days.Add(d);
                d = d.AddDays(1);
            }
            return days;
        }

    }
}
