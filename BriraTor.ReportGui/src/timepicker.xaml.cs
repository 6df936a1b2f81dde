/*
 * A small time entry control whose hour, minute and optional second boxes are bound to a
 * TimeHandler set as the data context. Key filtering lets only digits, navigation keys, Shift and
 * Backspace through, and each key release runs CheckInput, which reverts a box to its bound value
 * when the number is out of range. The up and down buttons step the focused box by one and push
 * the result through the binding. The handler's "Updated" notifications are re-raised as this
 * control's PropertyChanged. SelectedTime reads and writes the time through the same handler, and
 * Mode switches the layout between two and three fields.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriraTor.ReportGui
{
    /// <summary>
    /// Interaction logic for TimePicker.xaml
    /// </summary>
    public partial class TimePicker : UserControl, INotifyPropertyChanged
    {
        public enum TimePickerMode { HoursMinutesSeconds, HoursMinutes };

        private TimeHandler timeHandler;
        /// <summary>
        /// Defaults to HoursMinutesSeconds, the first enum value, until Mode is set;
        /// GetTextBoxWithFocus reads it, and calling SetTimePickerMode directly changes the layout
        /// but not this field.
        /// </summary>
        private TimePickerMode mode;

        public TimePickerMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                SetTimePickerMode(mode);
            }
        }


        public DateTime SelectedTime
        {
            get
            {
                // The date is fixed at 1 January 1900, so only the time of day matters: hours 14,
                // minutes 5, seconds 0 gives 1900-01-01 14:05:00; in HoursMinutes mode the seconds
                // still come from the handler.
                return new DateTime(1900, 1, 1, Convert.ToInt16(timeHandler.Hours), Convert.ToInt16(timeHandler.Minutes),
                    Convert.ToInt16(timeHandler.Seconds));
            }
            set
            {
                timeHandler.SetTime(value);
            }
        }




        public TimePicker()
        {
            InitializeComponent();

            this.timeHandler = new TimeHandler();
            // Only the "Updated" notification is forwarded, with the TimeHandler as sender; the
            // handler's other property changes stay internal.
            timeHandler.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Updated")
                {
                    PropertyChanged(s, e);
                }
            };
            

            // The boxes' text bindings resolve against this handler, which is what the
            // UpdateSource and UpdateTarget calls below write to and read from.
            this.DataContext = timeHandler;


            hoursTextBox.PreviewKeyDown += new KeyEventHandler(this.previewKeyDownForTextBoxes);
            minutesTextBox.PreviewKeyDown += new KeyEventHandler(this.previewKeyDownForTextBoxes);
            secondsTextBox.PreviewKeyDown += new KeyEventHandler(this.previewKeyDownForTextBoxes);

            // Checked on KeyUp, after the key has changed the text, so the value tested is the one
            // now shown.
            hoursTextBox.KeyUp += (s, e) => { this.CheckInput((SelectAllTextBox)s); };
            minutesTextBox.KeyUp += (s, e) => { this.CheckInput((SelectAllTextBox)s); };
            secondsTextBox.KeyUp += (s, e) => { this.CheckInput((SelectAllTextBox)s); };
        }

        public void SetTimePickerMode(TimePickerMode mode)
        {
            if (mode == TimePickerMode.HoursMinutesSeconds)
            {
                secondsSeparatorColumn.Width = new GridLength(5);
                secondsColumn.Width = new GridLength(1, GridUnitType.Star);
                secondsSeparator.Visibility = Visibility.Visible;
                secondsTextBox.Visibility = Visibility.Visible;

                this.Width = 80;
            }
            else
            {
                // Zero-width columns plus hidden controls remove the seconds field from the
                // layout, and the control narrows from 80 to 60 units to match.
                this.Width = 60;

                secondsSeparatorColumn.Width = new GridLength(0);
                secondsColumn.Width = new GridLength(0);
                secondsSeparator.Visibility = Visibility.Hidden;
                secondsTextBox.Visibility = Visibility.Hidden;
            }
        }

        private void previewKeyDownForTextBoxes(object s, KeyEventArgs e)
        {
            // Any key outside this list is swallowed before it reaches the box; Shift is let
            // through, so a shifted digit key can still type its symbol.
            if ((e.Key != Key.D1) && (e.Key != Key.D2) && (e.Key != Key.D3) && (e.Key != Key.D4) && (e.Key != Key.D5) && (e.Key != Key.D6) &&
                (e.Key != Key.D7) && (e.Key != Key.D8) && (e.Key != Key.D9) && (e.Key != Key.D0) && (e.Key != Key.NumPad1) && (e.Key != Key.NumPad2) &&
                (e.Key != Key.NumPad3) && (e.Key != Key.NumPad4) && (e.Key != Key.NumPad5) && (e.Key != Key.NumPad6) && (e.Key != Key.NumPad7) &&
                (e.Key != Key.NumPad8) && (e.Key != Key.NumPad9) && (e.Key != Key.NumPad0) && (e.Key != Key.Tab) && (e.Key != Key.Return) &&
                (e.Key != Key.Up) && (e.Key != Key.Down) && (e.Key != Key.Left) && (e.Key != Key.Right) && (e.Key != Key.LeftShift) && (e.Key != Key.RightShift)
                && (e.Key != Key.Back))
            {
                e.Handled = true;
            }

            // Return commits the typed text to the handler at once and then reads it back, so the
            // box shows whatever the handler kept.
            if (e.Key == Key.Return)
            {
                ((SelectAllTextBox)s).GetBindingExpression(SelectAllTextBox.TextProperty).UpdateSource();
                ((SelectAllTextBox)s).GetBindingExpression(SelectAllTextBox.TextProperty).UpdateTarget();
            }
        }

        #region Events

        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check, as the
        /// forwarding lambda in the constructor does.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion


        private void buttonUp_Click(object sender, RoutedEventArgs e)
        {
            SelectAllTextBox activeTextBox = GetTextBoxWithFocus();

            CheckInput(activeTextBox);

            // A box that holds no Int16 (emptied, a shifted digit's symbol, a number past the
            // range) is refilled from the bound value, because converting its text throws.
            if (!short.TryParse(activeTextBox.Text, out _))
            {
                activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateTarget();
            }

            // Stepping is not bounded here, so minutes 59 becomes 60; the text is pushed to the
            // handler as it is and then read back.
            activeTextBox.Text = (Convert.ToInt16(activeTextBox.Text) + 1).ToString();
            
            activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateSource();
            activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateTarget();
        }

        private void buttonDown_Click(object sender, RoutedEventArgs e)
        {
            SelectAllTextBox activeTextBox = GetTextBoxWithFocus();

            CheckInput(activeTextBox);

            if (!short.TryParse(activeTextBox.Text, out _))
            {
                activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateTarget();
            }


            // From 0 the text becomes -1 before being pushed to the handler and read back.
            activeTextBox.Text = (Convert.ToInt16(activeTextBox.Text) - 1).ToString();
            activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateSource();
            activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateTarget();
        }


        /// <summary>
        /// When no earlier box has focus, the last visible box is returned, so seconds (or minutes
        /// in HoursMinutes mode) is the default target of the buttons.
        /// </summary>
        private SelectAllTextBox GetTextBoxWithFocus()
        {
            if (mode == TimePickerMode.HoursMinutesSeconds)
            {
                if (hoursTextBox.IsFocused) return hoursTextBox;
                if (minutesTextBox.IsFocused) return minutesTextBox;
                return secondsTextBox;
            }
            else
            {
                if (hoursTextBox.IsFocused) return hoursTextBox;
                return minutesTextBox;
            }
        }



        private void CheckInput(SelectAllTextBox activeTextBox)
        {
            try
            {
                // The case is chosen by the box's Name but the text is read from the matching
                // field, so the two agree only for the three boxes wired in the constructor.
                switch (activeTextBox.Name)
                {
                    case "hoursTextBox":
                        if (!timeHandler.BoundryOK(TimeHandler.TimeComponent.Hours, Convert.ToInt16(hoursTextBox.Text))) activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateTarget();
                        break;
                    case "minutesTextBox":
                        if (!timeHandler.BoundryOK(TimeHandler.TimeComponent.Minutes, Convert.ToInt16(minutesTextBox.Text))) activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateTarget();
                        break;
                    case "secondsTextBox":
                        if (!timeHandler.BoundryOK(TimeHandler.TimeComponent.Seconds, Convert.ToInt16(secondsTextBox.Text))) activeTextBox.GetBindingExpression(SelectAllTextBox.TextProperty).UpdateTarget();
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
