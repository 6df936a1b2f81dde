// Stand-in for the Actipro WPF controls: MonthCalendar over WPF's Calendar; its SelectedDates are the
// selected days joined into runs of consecutive days (DateRange), earliest first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Editors
{
    public enum CalendarSelectionMode
    {
        SingleDate,
        SingleRange,
        MultipleRanges
    }

    public class MonthCalendar : Calendar
    {
        public MonthCalendar()
        {
            base.SelectionMode = System.Windows.Controls.CalendarSelectionMode.MultipleRange;
        }

        /// <summary>
        /// Kept only: WPF's Calendar shows no week numbers to click.
        /// </summary>
        public bool IsWeekNumberSelectionEnabled { get; set; }

        public new CalendarSelectionMode SelectionMode
        {
            get
            {
                switch (base.SelectionMode)
                {
                    case System.Windows.Controls.CalendarSelectionMode.SingleDate:
                        return CalendarSelectionMode.SingleDate;
                    case System.Windows.Controls.CalendarSelectionMode.SingleRange:
                        return CalendarSelectionMode.SingleRange;
                    default:
                        return CalendarSelectionMode.MultipleRanges;
                }
            }
            set
            {
                switch (value)
                {
                    case CalendarSelectionMode.SingleDate:
                        base.SelectionMode = System.Windows.Controls.CalendarSelectionMode.SingleDate;
                        break;
                    case CalendarSelectionMode.SingleRange:
                        base.SelectionMode = System.Windows.Controls.CalendarSelectionMode.SingleRange;
                        break;
                    default:
                        base.SelectionMode = System.Windows.Controls.CalendarSelectionMode.MultipleRange;
                        break;
                }
            }
        }

        /// <summary>
        /// Setting a date also shows its month.
        /// </summary>
        public new DateTime? SelectedDate
        {
            get { return base.SelectedDate; }
            set
            {
                base.SelectedDate = value;
                if (value.HasValue)
                {
                    DisplayDate = value.Value;
                }
            }
        }

        public new IList<DateRange> SelectedDates
        {
            get
            {
                List<DateRange> ranges = new List<DateRange>();
                foreach (DateTime day in base.SelectedDates.Select(d => d.Date).Distinct().OrderBy(d => d))
                {
                    int last = ranges.Count - 1;
                    if (last >= 0 && ranges[last].LastDate.AddDays(1) == day)
                    {
                        ranges[last] = new DateRange(ranges[last].FirstDate, day);
                    }
                    else
                    {
                        ranges.Add(new DateRange(day, day));
                    }
                }
                return ranges.AsReadOnly();
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // WPF's Calendar keeps the mouse captured after a click, which would swallow the next click
            // elsewhere (the dialog's OK button).
            if (Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }
    }
}
