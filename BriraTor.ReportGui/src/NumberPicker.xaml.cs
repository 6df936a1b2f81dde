/*
 * A WPF control for entering an integer into one text box, with up and down buttons. The control's
 * DataContext is a NumberHandler, and the handler's PropertyChanged is re-raised through the
 * control's own event. Keystrokes that are not digits, navigation, Enter or Backspace are blocked.
 * Each key release and each button press runs CheckInput, which snaps the value to a multiple of
 * Step and, when NumberHandler rejects it against the bounds, reloads the text from the bound
 * source. The bounds default to 0 through int.MaxValue, with a step of 1.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriraTor.ReportGui
{
    public partial class NumberPicker : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private NumberHandler NumberHandler;

        private NumberPickerMode mode;
        public enum NumberPickerMode
        {
            Default = 0, Step = 1
        };         

        public int LowerBound { get; set; }
        public int UpperBound { get; set; }
        public int Step { get; set; }
        public NumberPickerMode Mode { get { return mode; } set { mode = value; SetNumberPickerMode(mode); } }        
        public int SelectedNumber { get { return this.NumberHandler.Number; } set { this.NumberHandler.SetNumber(value); } }

        /// <summary>
        /// Starting with an empty handler lets the event be raised without a null check.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        public NumberPicker()
        {
            InitializeComponent();
            this.NumberHandler = new NumberHandler();
            // The original sender, the NumberHandler, is passed on unchanged instead of the
            // control.
            this.NumberHandler.PropertyChanged += (s, e) =>
            {
                PropertyChanged(s, e);
            };
            this.DataContext = this.NumberHandler;
            numberTextBox.PreviewKeyDown += new KeyEventHandler(previewKeyDownForTextBoxes);

            // The value is checked after every key release, but it reaches NumberHandler only on
            // Enter or a button press.
            numberTextBox.KeyUp += (s, e) =>
            {
                CheckInput((SelectAllTextBox)s);
            };

            LowerBound = 0;
            UpperBound = int.MaxValue;
            Step = 1;
        }

        public void SetNumberPickerMode(NumberPickerMode mode)
        {
        }

        private void previewKeyDownForTextBoxes(object s, KeyEventArgs e)
        {
            // Both Shift keys are allowed, so a shifted digit key can still put its symbol into
            // the box. The minus key and Delete are blocked, so a negative number cannot be typed.
            if (e.Key != Key.D1 &&
              e.Key != Key.D2 &&
              e.Key != Key.D3 &&
              e.Key != Key.D4 &&
              e.Key != Key.D5 &&
              e.Key != Key.D6 &&
              e.Key != Key.D7 &&
              e.Key != Key.D8 &&
              e.Key != Key.D9 &&
              e.Key != Key.D0 &&
              e.Key != Key.NumPad1 &&
              e.Key != Key.NumPad2 &&
              e.Key != Key.NumPad3 &&
              e.Key != Key.NumPad4 &&
              e.Key != Key.NumPad5 &&
              e.Key != Key.NumPad6 &&
              e.Key != Key.NumPad7 &&
              e.Key != Key.NumPad8 &&
              e.Key != Key.NumPad9 &&
              e.Key != Key.NumPad0 &&
              e.Key != Key.Tab &&
              e.Key != Key.Enter &&
              e.Key != Key.Up &&
              e.Key != Key.Down &&
              e.Key != Key.Left &&
              e.Key != Key.Right &&
              e.Key != Key.LeftShift &&
              e.Key != Key.RightShift &&
              e.Key != Key.Back)
            {
                e.Handled = true;
            }
            // Enter writes the text to the bound source and reads it back, so the box shows the
            // value the source kept.
            if (e.Key == Key.Enter)
            {
                ((SelectAllTextBox)s).GetBindingExpression(TextBox.TextProperty).UpdateSource();
                ((SelectAllTextBox)s).GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
        }

        private void buttonUp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectAllTextBox tb = GetTextBoxWithFocus();
            // A box that holds no int (empty, a shifted digit's symbol, a number past the int
            // range) is refilled from Number first; Convert.ToInt32 would throw on it.
            if (!int.TryParse(tb.Text, out _))
            {
                tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
            // Example: "7" becomes "8", which CheckInput may then snap or revert before it is
            // written to the source.
            tb.Text = (Convert.ToInt32(tb.Text) + 1).ToString();
            CheckInput(tb);
            // The source is updated only after CheckInput, so it receives the snapped or reverted
            // text.
            tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        private void buttonDown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectAllTextBox tb = GetTextBoxWithFocus();
            if (!int.TryParse(tb.Text, out _))
            {
                tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
            // Example: "0" becomes "-1". With the default lower bound of 0, CheckInput reverts it
            // if BoundryOK rejects it.
            tb.Text = (Convert.ToInt32(tb.Text) - 1).ToString();
            CheckInput(tb);
            tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            tb.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        private SelectAllTextBox GetTextBoxWithFocus()
        {
            // Always the single number box, whatever has focus.
            return numberTextBox;
        }

        private void CheckInput(SelectAllTextBox activeTextBox)
        {
            try
            {
                int number = Convert.ToInt32(numberTextBox.Text);
                // Example: with Step 5 and Number 10, a typed 12 snaps up to 15 and a typed 7
                // snaps down to 5. A Step of 0 makes the modulo throw, so no check is made.
                if (number % Step != 0)
                {
                    if (number < this.NumberHandler.Number)
                        number = this.NumberHandler.Number - Step;
                    else
                        number = this.NumberHandler.Number + Step;
                    activeTextBox.Text = System.Convert.ToString(number);
                }
                // The check applies to the snapped value. A rejected value is discarded by
                // reloading the text from the bound source.
                if (!this.NumberHandler.BoundryOK(LowerBound, UpperBound, number))
                {
                    activeTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                }
            }
            catch (Exception) { }
        }
    }
}
