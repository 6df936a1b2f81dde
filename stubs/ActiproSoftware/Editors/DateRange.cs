// Stand-in for the Actipro WPF controls: DateRange, a run of whole days from FirstDate to LastDate.
using System;

namespace ActiproSoftware.Windows.Controls.Editors
{
    public struct DateRange
    {
        public DateRange(DateTime firstDate, DateTime lastDate)
        {
            FirstDate = firstDate.Date;
            LastDate = lastDate.Date;
        }

        public DateTime FirstDate { get; private set; }

        public DateTime LastDate { get; private set; }

        /// <summary>
        /// The number of days in the range, both ends included.
        /// </summary>
        public int Count
        {
            get { return (LastDate - FirstDate).Days + 1; }
        }
    }
}
