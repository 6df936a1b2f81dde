/*
 * Shows a calendar dialog, darkens its owner while open, and turns the dates the user picks into a
 * period string in TimePeriod. The output format depends on the time unit. Day gives yyyyMMdd,
 * Week gives ISO year and week as yyyyww, and Month gives yyyyMM. Tokens are joined by commas, and
 * a range is written as "from-to". Each public constructor first places the window near the mouse,
 * and the Loaded handler then moves it beside the sender and clamps it inside the screen. Callers
 * read TimePeriod after the window closes; it stays empty unless OK was pressed with one of the
 * three known units.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using BriraTor.ReportLib;
using ActiproSoftware.Windows.Controls.Editors;

namespace BriraTor.ReportGui.GuiControls
{
    /// <summary>
    /// Interaktionslogik für ReportCalendar.xaml
    /// </summary>
    public partial class ReportCalendar : Window
    {
        /// <summary>
        /// Result for the caller, written only by ClickOkButton just before the window closes.
        /// </summary>
        public String TimePeriod { get; private set; }
        /// <summary>
        /// Chooses which formatting branch ClickOkButton runs; a unit other than Day, Week or Month
        /// leaves TimePeriod empty.
        /// </summary>
        private TimeUnit TimeUnit;

        /// <summary>
        /// Shared setup for both public constructors: dims the owner and restores its opacity when
        /// this window closes, so every path that closes the dialog undoes the dimming.
        /// </summary>
        private ReportCalendar(Window owner)
        {
            Owner = owner;
            if (owner != null)
            {
                Owner.Opacity = GuiTools.DialogOpacityOff;
                this.Closing += delegate(object s, System.ComponentModel.CancelEventArgs e) { Owner.Opacity = GuiTools.DialogOpacityOn; };
            }
        }

        /// <summary>
        /// Opens in Day mode with only one date selectable, preset to selectedDate.
        /// </summary>
        public ReportCalendar(DateTime selectedDate, Window owner) : this(owner)
        {
            InitializeComponent();
            TimeUnit = DatabaseCache.TimeUnits.Day;
            TimePeriod = "";

            WindowStartupLocation = WindowStartupLocation.Manual;
            // The mouse position is converted to screen coordinates so the window opens with its
            // corner 100 units left of and above the pointer.
            Point itemPos = owner.PointToScreen(Mouse.GetPosition(owner));

            this.Left = itemPos.X - 100;
            this.Top = itemPos.Y - 100;
            this.monthCalendar1.IsWeekNumberSelectionEnabled = false;
            this.monthCalendar1.SelectionMode = CalendarSelectionMode.SingleDate;
            this.monthCalendar1.SelectedDate = selectedDate;
        }

        /// <summary>
        /// Uses the calendar's selection settings from the markup, so several dates or ranges may
        /// be selected for the given unit.
        /// </summary>
        public ReportCalendar(TimeUnit timeUnit, Window owner)
            : this(owner)
        {
            InitializeComponent();
            TimeUnit = timeUnit;
            TimePeriod = "";

            WindowStartupLocation = WindowStartupLocation.Manual;
            Point itemPos = owner.PointToScreen(Mouse.GetPosition(owner));

            this.Left = itemPos.X - 100;
            this.Top = itemPos.Y - 100;
        }

        /// <summary>
        /// Builds TimePeriod from every range in the calendar selection, in the order SelectedDates
        /// yields them, then closes the window.
        /// </summary>
        private void ClickOkButton()
        {
            if (TimeUnit == DatabaseCache.TimeUnits.Day)
            {
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (DateRange dateRange in monthCalendar1.SelectedDates)
                {
                    if (i > 0)
                    {
                        sb.Append(",");
                    }
                    // A one-day range is written as a single date. Otherwise, for example, a
                    // three-day range becomes "first-last", both as yyyyMMdd.
                    if (dateRange.Count == 1)
                    {
                        sb.Append(dateRange.FirstDate.ToString("yyyyMMdd"));
                    }
                    else
                    {
                        sb.Append(dateRange.FirstDate.ToString("yyyyMMdd"));
                        sb.Append("-");
                        sb.Append(dateRange.LastDate.ToString("yyyyMMdd"));
                    }
                    i++;
                }

                TimePeriod = sb.ToString();
            }
            else if (TimeUnit == DatabaseCache.TimeUnits.Week)
            {
                StringBuilder sb = new StringBuilder();
                int weekOfYear;
                int yearOfWeek;
                int i = 0;
                int toWeek, toYear;
                foreach (DateRange dateRange in monthCalendar1.SelectedDates)
                {
                    if (i > 0)
                    {
                        sb.Append(",");
                    }
                    if (dateRange.Count == 1)
                    {
                        // The year comes from the ISO week calculation, so a day near a year
                        // boundary can carry the neighbouring year. D4 and D2 pad the parts, so
                        // week 5 prints as "05".
                        weekOfYear = Week.GetIso8601WeekOfYear(dateRange.FirstDate, out yearOfWeek);
                        sb.Append(yearOfWeek.ToString("D4"));
                        sb.Append(weekOfYear.ToString("D2"));
                    }
                    else
                    {
                        weekOfYear = Week.GetIso8601WeekOfYear(dateRange.FirstDate, out yearOfWeek);
                        sb.Append(yearOfWeek.ToString("D4"));
                        sb.Append(weekOfYear.ToString("D2"));

                        toWeek = Week.GetIso8601WeekOfYear(dateRange.LastDate, out toYear);
                        // A range that stays inside one ISO week collapses to a single yyyyww
                        // token instead of "w-w".
                        if (weekOfYear != toWeek || yearOfWeek != toYear)
                        {
                            sb.Append("-");
                            sb.Append(toYear.ToString("D4"));
                            sb.Append(toWeek.ToString("D2"));
                        }
                    }
                    i++;
                }
                TimePeriod = sb.ToString();
            }
            else if (TimeUnit == DatabaseCache.TimeUnits.Month)
            {
                StringBuilder sb = new StringBuilder();
                int yearOfMonth;
                int monthOfYear;
                int i = 0;
                int toYear, toMonth;
                foreach (DateRange dateRange in monthCalendar1.SelectedDates)
                {
                    if (i > 0)
                    {
                        sb.Append(",");
                    }
                    if (dateRange.Count == 1)
                    {
                        yearOfMonth = dateRange.FirstDate.Year;
                        monthOfYear = dateRange.FirstDate.Month;
                        sb.Append(yearOfMonth.ToString("D4"));
                        sb.Append(monthOfYear.ToString("D2"));
                    }
                    else
                    {
                        yearOfMonth = dateRange.FirstDate.Year;
                        monthOfYear = dateRange.FirstDate.Month;
                        sb.Append(yearOfMonth.ToString("D4"));
                        sb.Append(monthOfYear.ToString("D2"));

                        toYear = dateRange.LastDate.Year;
                        toMonth = dateRange.LastDate.Month;
                        // Likewise, a range inside one calendar month is written once as yyyyMM.
                        if (yearOfMonth != toYear || monthOfYear != toMonth)
                        {
                            sb.Append("-");
                            sb.Append(toYear.ToString("D4"));
                            sb.Append(toMonth.ToString("D2"));
                        }
                    }
                    i++;
                }
                TimePeriod = sb.ToString();
            }
            // Closing fires the Closing handler from the private constructor, which restores the
            // owner's opacity.
            Close();
        }

        private void monthCalendar1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            ClickOkButton();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PositionWindowBySenderObject(sender);
        }

        /// <summary>
        /// Replaces the constructor's mouse-based position. The window is vertically centred on a
        /// point of the sender and then clamped, first against the working area's size and then
        /// against its origin.
        /// </summary>
        private void PositionWindowBySenderObject(object sender)
        {
            Point sourceUIPosition = new Point(0, 0);
            System.Windows.FrameworkElement elem = sender as System.Windows.FrameworkElement;

            if (elem != null)
            {
                // Translating a point into the element's own coordinates returns it unchanged, so
                // this is the screen position of (10,10) inside the sender.
                var pointRelativeSource = elem.TranslatePoint(new Point(10, 10), elem);
                sourceUIPosition = elem.PointToScreen(pointRelativeSource);
            }

            int minSpacingFromBorders = 15;

            var screen = ExtensionsForWPF.GetScreen(this.Owner);
            int maxWidth = screen.WorkingArea.Width;
            int maxHeight = screen.WorkingArea.Height;
            int minX = screen.WorkingArea.X;
            int minY = screen.WorkingArea.Y;

            // Example: with source Y 100 and ActualHeight 300, the centre is -50, which falls
            // below 15, so top becomes 15.
            double uiHeightCenter = sourceUIPosition.Y - this.ActualHeight / 2;

            double top = uiHeightCenter;
            double left = sourceUIPosition.X;

            if (uiHeightCenter < minSpacingFromBorders)
            {
                top = minSpacingFromBorders;   // upper border
            }
            else if (uiHeightCenter + this.ActualHeight > maxHeight)
            {
                // Example: with maxHeight 1040, source Y 1000 and height 300, the centre is 850
                // and 850 + 300 exceeds 1040, so top becomes 1040 - 300 - 15 = 725.
                top = maxHeight - this.ActualHeight - minSpacingFromBorders; // lower border
            }

            if (left < minSpacingFromBorders)
            {
                left = minSpacingFromBorders;    // left border
            }
            else if (left + this.ActualWidth > maxWidth)
            {
                left = maxWidth - this.ActualWidth - minSpacingFromBorders;   // right border
            }

            // These checks add the working area's X and Y offset, which the size checks above
            // ignore, so the window also stays clear of taskbars placed at the top or left.
            if (top < (minY + minSpacingFromBorders))
            {
                top = (minY + minSpacingFromBorders);   // upper border
            }

            if (left < (minX + minSpacingFromBorders))
            {
                left = (minX + minSpacingFromBorders);    // left border
            }

            // Final guard so the window never starts at a negative screen coordinate.
            if (left < 0)
            {
                left = 0;
            }

            if (top < 0)
            {
                top = 0;
            }
            this.Top = top;
            this.Left = left;

            // Fixing the size and capping it at the primary screen minus 40 units stops the window
            // from growing past the screen after it has been placed.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.MaxHeight = System.Windows.SystemParameters.PrimaryScreenHeight - 40;
            this.MaxWidth = System.Windows.SystemParameters.PrimaryScreenWidth - 40;
            double sumHeightTop = this.Top + this.Height;

            // Example: with a MaxHeight of 1040, Top 900 and Height 300, the sum is 1200, so Top
            // moves up by 160 to 740.
            if (sumHeightTop > this.MaxHeight)
            {
                double deltaTopOverstepping = sumHeightTop - this.MaxHeight;
                Top = Top - deltaTopOverstepping;
            }

            if (this.Left > this.MaxWidth)
                this.Left = this.MaxWidth - this.ActualWidth;

            if (this.Top < 0)
                this.Top = 0;

            if (this.Left < 0)
                this.Left = 0;

            // Clears any cursor override, such as a wait cursor, so the normal cursor shows once
            // the dialog is visible.
            Mouse.OverrideCursor = null;
        }
    }
}
