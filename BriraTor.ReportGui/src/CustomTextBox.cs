/*
 * Two WPF text boxes that remove characters their rules reject and beep when they do.
 * CustomTextBox accepts a character only if the current user's encoding turns it into bytes and
 * back into the same character, and the supplied delegate accepts every resulting byte.
 * CustomFileTextBox rejects the characters that Path.GetInvalidFileNameChars returns. Each box
 * checks typed text in PreviewTextInput and cancels it before it is inserted. Each also strips bad
 * characters in TextChanged, which catches pasted text and text set through a plain TextBox
 * reference, while the hiding Text setter filters values assigned through the subclass type.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriraTor.ReportGui
{
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Called once per encoded byte, not once per character, so a character that encodes to two
        /// bytes passes only if both bytes are accepted.
        /// </summary>
        public delegate bool IsValidCharDelegate(byte b);

        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = LeaveOnlyValidChars(value);
            }
        }

        private  IsValidCharDelegate isValidCharDelegate;
       
        public CustomTextBox(IsValidCharDelegate f)
        {
            isValidCharDelegate = f;

            this.TextChanged += new TextChangedEventHandler(OnTextChanged);
            this.PreviewTextInput += new TextCompositionEventHandler(OnTextInput);
	    }

        /// <summary>
        /// Only swaps the filter; text already in the box keeps characters the new filter would
        /// reject until the next TextChanged pass strips them.
        /// </summary>
        public void Update(IsValidCharDelegate f)
        {
            isValidCharDelegate = f;
        }

        private bool IsValidChar(char inChar)
        {
            byte[] bytes;
            char[] back;

            try
            {
                // Any exception from encoding, such as one from an encoding set to throw on
                // unmappable characters, counts as a rejection.
                bytes = BriraTor.ReportLib.ReportUser.CurrentUser.currentEncoding.GetBytes(new char[] { inChar });
            }
            catch
            {
                return false;
            }

            back = BriraTor.ReportLib.ReportUser.CurrentUser.currentEncoding.GetChars(bytes);

            // An encoding with a replacement fallback turns an unmappable character into a
            // substitute, so the decoded character differs from the input and the character is
            // rejected.
            if (inChar != back[0])
            {
                return false;
            }

            // Every encoded byte reaches the delegate, as in IsValidString.
            if (!bytes.All(b => isValidCharDelegate(b)))
            {
                return false;
            }

            return true;
        }

        private bool IsValidString(string inString)
        {
            byte[] bytes;

            try
            {
                // Encodes the whole composition at once, so typed text of several characters
                // passes or fails as one unit.
                bytes = BriraTor.ReportLib.ReportUser.CurrentUser.currentEncoding.GetBytes(inString.ToCharArray());
            }
            catch
            {
                return false;
            }

            string back = new string(BriraTor.ReportLib.ReportUser.CurrentUser.currentEncoding.GetChars(bytes));

            if (inString != back)
            {
                return false;
            }

            foreach (byte b in bytes)
            {
                if (!isValidCharDelegate(b))
                {
                    return false;
                }
            }

            return true;
        }

        private string LeaveOnlyValidChars(string inString)
        {
            string backString = inString;

            // Replace removes every occurrence of a rejected character, so later duplicates do
            // nothing more; with 'x' rejected, "axbx" becomes "ab". A null input throws at
            // ToCharArray.
            foreach (char c in inString.ToCharArray())
            {
                if (!IsValidChar(c))
                {
                    backString = backString.Replace(c.ToString(), "");
                }
            }

            return backString;
        }

        protected void OnTextChanged(object sender, TextChangedEventArgs e )
        {
            // The caret index is read before stripping and restored afterwards, so the caret stays
            // at the same index instead of wherever replacing the text leaves it.
            int cursorPos = this.SelectionStart;

            string newText = LeaveOnlyValidChars(this.Text);

            if (this.Text != newText)
            {
                SignalInvalidChar();
            }

            // If assigning base.Text here raises TextChanged again, that pass finds the text
            // already clean, so it neither changes the text nor beeps.
            base.Text = newText;

            this.SelectionStart = cursorPos;
        }

        protected void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            if (IsValidString(e.Text))
            {
                // Leaving Handled false lets the input through, and setting it true cancels the
                // keystroke or composition before it reaches the text.
                e.Handled = false;
            }
            else
            {
                SignalInvalidChar();
                e.Handled = true;
            }
        }

        private void SignalInvalidChar()
        {
            System.Media.SystemSounds.Beep.Play();
        }
    } 

    public class CustomFileTextBox : TextBox
    {
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = LeaveOnlyValidChars(value);
            }
        }

        /// <summary>
        /// Read once per instance; both checks compare each character against this array.
        /// </summary>
        private char[] invalidFileChars = System.IO.Path.GetInvalidFileNameChars();

        public CustomFileTextBox()
        {
            this.TextChanged += new TextChangedEventHandler(OnTextChanged);
            this.PreviewTextInput += new TextCompositionEventHandler(OnTextInput);
        }

        private bool IsValidChar(char inChar)
        {
            return !invalidFileChars.Contains(inChar);
        }

        private bool IsValidString(string inString)
        {
            foreach (char c in inString)
            {
                if (invalidFileChars.Contains(c))
                {
                    return false;
                }
            }

            return true;
        }

        private string LeaveOnlyValidChars(string inString)
        {
            string backString = inString;

            foreach (char c in inString.ToCharArray())
            {
                if (!IsValidChar(c))
                {
                    backString = backString.Replace(c.ToString(), "");
                }
            }

            return backString;
        }

        /// <summary>
        /// Follows the same strip, beep and caret-restore steps as CustomTextBox.OnTextChanged,
        /// using the file-name rules.
        /// </summary>
        protected void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            int cursorPos = this.SelectionStart;

            string newText = LeaveOnlyValidChars(this.Text);

            if (this.Text != newText)
            {
                SignalInvalidChar();
            }

            base.Text = newText;

            this.SelectionStart = cursorPos;
        }

        protected void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            if (IsValidString(e.Text))
            {
                e.Handled = false;
            }
            else
            {
                SignalInvalidChar();
                e.Handled = true;
            }
        }

        private void SignalInvalidChar()
        {
            System.Media.SystemSounds.Beep.Play();
        }


    } 
}
