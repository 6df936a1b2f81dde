/*
 * Holds one integer for data binding. SetNumber and the Number setter both raise PropertyChanged
 * with the name "Number", even when the value does not change. BoundryOK is a separate inclusive
 * range test that does not look at the stored number.
 */
using System;
using System.ComponentModel;

namespace BriraTor.ReportGui
{
    /// <summary>
    /// Handles a Number property and notifies when it changes
    /// </summary>
    public class NumberHandler : INotifyPropertyChanged
    {
        int number;

        public event PropertyChangedEventHandler PropertyChanged;

        public NumberHandler()
        {
            number = 0;
        }

        public void SetNumber(int num)
        {
            number = num;
            OnPropertyChanged("Number");
        }

        /// <summary>
        /// Both bounds are inclusive: (1, 10, 10) gives true and (1, 10, 11) gives false.
        /// </summary>
        public bool BoundryOK(int lowerBound, int upperBound, int value)
        {
            return (value >= lowerBound && value <= upperBound);
        }

        public int Number
        {
            get { return number; }
            set
            {
                // The assignment cannot throw, so the catch only sees exceptions from
                // PropertyChanged handlers; it then resets the value to 0 and notifies again.
                try
                {
                    number = value;
                    OnPropertyChanged("Number");
                }
                catch (Exception)
                {
                    number = 0;
                    OnPropertyChanged("Number");
                }
            }
        }

        private void OnPropertyChanged(string propName)
        {
            // The event is null when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
