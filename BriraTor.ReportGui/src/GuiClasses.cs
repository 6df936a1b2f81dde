using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;


using BriraTor.ReportLib;
using System.Runtime.CompilerServices;


namespace BriraTor.ReportGui
{
    /// <summary>
    /// Base for list entries showing a report or a statistic collection. GuiName is what is
    /// displayed and sorted on, and FullGuiName keeps the uncropped source name.
    /// </summary>
    public abstract class ReportOrStatCollection : IComparable, INotifyPropertyChanged
    {
        private string guiName;
        private bool complete;
        

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public string GuiName { get { return guiName; } set { guiName = value; onPropertyChanged(this, "GuiName"); } }

        public bool Complete { get { return complete; } set { complete = value; onPropertyChanged(this, "Complete"); } }

        public ReportOrStatCollection()
        {
            guiName = "";
            complete = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void onPropertyChanged(object sender, String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
        }


        #region Methods and properties used to handle the name as being possibly cropped to fit different sizes.
        public string FullGuiName { get; set; }
        public string CroppedGuiName { get; set; }

        public void UpdateCroppableStringSize(CheckIfStringLengthIsOkFunction IsStringLengthOk)
        {
            // The current cropped name is passed in as the starting point and replaced by the
            // result.
            string croppedNew = CroppedGuiName;
            // FullGuiName is only read, so cropping can be redone from the full name at another
            // size.
            croppableStringHandler.UpdateCroppableString(FullGuiName, ref croppedNew, IsStringLengthOk);
            CroppedGuiName = GuiName = croppedNew;   //Updating the croppedGuiName name here is ok as long as the items are sorted while being updated. If not then an unregistered property changed event can appear.
        }


        private class HandleCroppableString : CanHandleACroppableName
        {
            /// <summary>
            /// The one-argument form throws, because names are always passed in by
            /// UpdateCroppableStringSize.
            /// </summary>
            public override void UpdateCroppableString(CheckIfStringLengthIsOkFunction IsStringLengthOk) { throw new Exception("Use the other UpdateCroppableString.."); }
            public override void UpdateCroppableString(string fullName, ref string croppedName, CheckIfStringLengthIsOkFunction IsStringLengthOk)
            {
                base.UpdateCroppableString(fullName, ref croppedName, IsStringLengthOk);
            }
        }
        private HandleCroppableString croppableStringHandler = new HandleCroppableString();
        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders by GuiName, which after cropping is the shortened text. Any other type, null
        /// included, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is ReportOrStatCollection)
            {
                ReportOrStatCollection x = (ReportOrStatCollection)obj;
                return GuiName.CompareTo(x.GuiName);
            }
            throw new ArgumentException("Object is not a TermBoxItem.");
        }

        #endregion

        #region check IsReport and IsStatCollection

        public virtual bool IsReport() { return false; }
        public virtual bool IsStandardReport() { return false; }
        public virtual bool IsTailoredReport() { return false; }
        public virtual bool IsStatCollection() { return false; }

        public virtual Report GetReport() { return null; }
        public virtual StandardReport GetStandardReport() { return null; }
        public virtual TailoredReport GetTailoredReport() { return null; }
        public virtual StatCollection GetStatCollection() { return null; }
        #endregion
        
        /// <summary>
        /// Assignment runs right to left, so FullGuiName and CroppedGuiName are set before GuiName
        /// raises PropertyChanged. Any earlier cropping is discarded.
        /// </summary>
        protected void UpdateGuiNames(Report item) { GuiName = CroppedGuiName = FullGuiName = item.GuiName; }
        protected void UpdateGuiNames(StatCollection item) { GuiName = CroppedGuiName = FullGuiName = item.GuiName; }
    }

    public class ReportItem : ReportOrStatCollection
    {
        public Report Item { get; set; }

        public ReportItem(Report item)
        {
            Item = item;
            UpdateGuiNames(item);
            // Copied once, so later changes to the report's Complete are not reflected here.
            Complete = item.Complete;
        }

        public override bool IsReport() { return true; }
        public override bool IsStandardReport() { return Item is StandardReport; }
        public override bool IsTailoredReport() { return Item is TailoredReport; }

        public override Report GetReport() { return Item; }
        public override StandardReport GetStandardReport()
        {
            if (Item is StandardReport)
                return (StandardReport)Item;
            return null;
        }
        public override TailoredReport GetTailoredReport()
        {
            if (Item is TailoredReport)
                return (TailoredReport)Item;
            return null;
        }
    }

    /// <summary>
    /// Overrides none of the Is and Get methods, so IsReport returns false and GetReport returns
    /// null for this type. The same holds for TailoredReportItem.
    /// </summary>
    public class StandardReportItem : ReportOrStatCollection
    {
        public StandardReport Item { get; set; }

        public StandardReportItem(StandardReport item)
        {
            Item = item;
            UpdateGuiNames(item);
            Complete = item.Complete;
        }
    }

    public class TailoredReportItem : ReportOrStatCollection
    {
        public TailoredReport Item { get; set; }

        public TailoredReportItem(TailoredReport item)
        {
            Item = item;
            UpdateGuiNames(item);
            Complete = item.Complete;
        }
    }

    public class StatCollectionItem : ReportOrStatCollection
    {
        public StatCollection Item { get; set; }

        public StatCollectionItem(StatCollection item)
        {
            Item = item;
            UpdateGuiNames(item);
            // A statistic collection is always shown as complete.
            Complete = true;
        }

        public override bool IsStatCollection() { return true; }

        public override StatCollection GetStatCollection()
        {
            // Returns null when Item is null.
            if (Item != null)
                return Item;
            return null;
        }
    }




    /// <summary>
    /// A TextBox that will only accept formula name characters. (Accept no leading space and only approved "normal" characters.)
    /// Mainly for use when validating input.
    /// </summary>
    public class FormulaNameTextBox : CustomTextBox
    {
        public FormulaNameTextBox() : base(GuiTools.IsFormulaChar)
        {
        }
    }

    /// <summary>
    /// A TextBox for writing new comments. Will only accept charcters supported by the services.
    /// </summary>
    public class CommentTextBox : CustomTextBox
    {
        public CommentTextBox() : base(GuiTools.IsCommentChar)
        {
        }
    }

    /// <summary>
    /// A TextBox that will only accept report name characters. (Accept no leading space and only approved "normal" characters.)
    /// Mainly for use when validating input.
    /// </summary>
    public class ReportNameTextBox : CustomTextBox
    {
        public ReportNameTextBox() : base(GuiTools.IsGuiChar)
        {
        }
    }

    /// <summary>
    /// A TextBox that will only accept job name characters. Most characters are accepted.
    /// </summary>
    public class JobNameTextBox : CustomTextBox
    {
        public JobNameTextBox() : base(GuiTools.IsGuiChar)
        {
        }
    }

    /// <summary>
    /// A TextBox that will only accept filter name characters. Most characters are accepted.
    /// </summary>
    public class FilterNameTextBox : CustomTextBox
    {
        public FilterNameTextBox() : base(GuiTools.IsGuiChar)
        {
        }
    }

    /// <summary>
    /// A TextBox that will only accept formula name characters. Mainly for use when validating input.
    /// </summary>
    public class FilterValueTextBox : CustomTextBox
    {
        public FilterValueTextBox() : base(GuiTools.IsFormulaChar)
        {
        }
    }

    /// <summary>
    /// A TextBox that will only accept numeric characters. (Eg. 001234567890.) Leading spaces are accepted, but will be removed.
    /// </summary>
    public class NumberTextBox : CustomTextBox
    {
        public NumberTextBox() : base(GuiTools.IsIntegerChar)
        {
        }
    }




    /// <summary>
    /// Class that handles the sorting of the list of scheduled jobs depending on which
    /// column is clicked on. 
    /// </summary>
    public class ScheduledJobsComparer : IComparer
    {
        public enum JobColumn { JobName, Active, ReportName, TimeSpan, Language, ExportParam, Receiver, LastRun, HasBeenRun, NextRun, Owner, OrgArea }

        private int sortDirection;
        private JobColumn jobColumn;

        /// <summary>
        /// Initializes the comparer class 
        /// </summary>
        /// <param name="direction">Specifies if the sort is done ascending or descending</param>
        /// <param name="jobColumn">Specifies which column that is used as the key in the sort</param>
        public ScheduledJobsComparer(ListSortDirection direction, JobColumn jobColumn)
        {
            // Every result below is multiplied by this, so descending simply flips the sign, the
            // name tie-breaks included.
            this.sortDirection = (direction == ListSortDirection.Ascending) ? 1 : -1;
            this.jobColumn = jobColumn;
        }

        /// <summary>
        /// Helper function to compare the jobs
        /// </summary>
        /// <param name="x">Object to compare with object y</param>
        /// <param name="y">Object to compare with object x</param>
        /// <returns>Returns an integer greater than 0 if x is greater than y, 0 if they are equal, and less than 0 if y is bigger than x</returns>
        public int Compare(object x, object y)
        {
            ReportJob item1 = x as ReportJob;
            ReportJob item2 = y as ReportJob;

            if (item1 != null && item2 != null)
            {
                switch (jobColumn)
                {
                    case JobColumn.JobName:
                        return sortDirection * CompareStrings(item1.GuiName, item2.GuiName);
                    case JobColumn.Active:
                        if ((item1.Schedule == null) && (item2.Schedule == null) || 
                            ((item1.Schedule != null) && (item2.Schedule != null) && (item1.Schedule.ScheduleEnabled == item2.Schedule.ScheduleEnabled)))
                        {
                            // Equal keys fall back to the job name, itself in the chosen
                            // direction, so rows within a group still get a defined order.
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        if ((item1.Schedule == null) || (item2.Schedule == null))
                        {
                            // A job with a schedule counts as greater than one without.
                            return sortDirection * CompareBool(item1.Schedule != null, item2.Schedule != null);
                        }
                        // Enabled counts as greater than disabled, so disabled jobs come first
                        // when ascending.
                        return sortDirection * CompareBool(item1.Schedule.ScheduleEnabled, item2.Schedule.ScheduleEnabled);
                    case JobColumn.ReportName:                        
                        // Assumes both jobs have a non-null Report.
                        if (item1.Report.GuiName == item2.Report.GuiName)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        return sortDirection * CompareStrings(item1.Report.GuiName, item2.Report.GuiName);
                    case JobColumn.TimeSpan:
                        if (item1.TimeUnit == item2.TimeUnit)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        // The order is day, week, month, current, as ranked in CompareTimeUnit.
                        return sortDirection * CompareTimeUnit(item1.TimeUnit, item2.TimeUnit);
                    case JobColumn.Language:
                        if (item1.LangName == item2.LangName)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        return sortDirection * CompareStrings(item1.LangName, item2.LangName);
                    case JobColumn.ExportParam:
                        if (((item1.ExportParameters is EmailExportParameters) && (item2.ExportParameters is EmailExportParameters)) ||
                            ((item1.ExportParameters is FileExportParameters) && (item2.ExportParameters is FileExportParameters)))
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        // The caller has already sent email/email and file/file pairs to the name
                        // tie-break.
                        return sortDirection * CompareExportParameters(item1.ExportParameters, item2.ExportParameters);
                    case JobColumn.Receiver:
                        string item1Email = string.Empty;
                        string item2Email = string.Empty;
                        // Jobs not exported by email get an empty receiver, which CompareStrings
                        // puts after every address when ascending.
                        if (item1.ExportParameters is EmailExportParameters)
                            item1Email = ((EmailExportParameters)item1.ExportParameters).EmailToList;
                        if (item2.ExportParameters is EmailExportParameters)
                            item2Email = ((EmailExportParameters)item2.ExportParameters).EmailToList;
                        if (item1Email == item2Email)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        return sortDirection * CompareStrings(item1Email, item2Email);
                    case JobColumn.LastRun:
                        if (item1.LastRun == item2.LastRun)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        // A job that has never run has no LastRun and sorts before any date when
                        // ascending.
                        return sortDirection * CompareNullableDateTime(item1.LastRun, item2.LastRun);
                    case JobColumn.HasBeenRun:                        
                        if (item1.LastRunOk == item2.LastRunOk)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        return sortDirection * CompareBool(item1.LastRunOk, item2.LastRunOk);
                    case JobColumn.NextRun:                        
                        // A job without a schedule has no next start and sorts before any date
                        // when ascending.
                        DateTime? x1 = (item1.Schedule == null) ? null : item1.Schedule.NextStartTime;
                        DateTime? x2 = (item2.Schedule == null) ? null : item2.Schedule.NextStartTime;
                        if (x1 == x2)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        return sortDirection * CompareNullableDateTime(x1, x2);                        
                    case JobColumn.Owner:
                        if (item1.CreatorAgentName == item2.CreatorAgentName)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        return sortDirection * CompareStrings(item1.CreatorAgentName, item2.CreatorAgentName);
                    case JobColumn.OrgArea:
                        if (item1.OrgAreaName == item2.OrgAreaName)
                        {
                            return CompareGuiName(item1.GuiName, item2.GuiName);
                        }
                        return sortDirection * CompareStrings(item1.OrgAreaName, item2.OrgAreaName);
                    default:
                        break;
                }
            }
            // Reached for an unknown column or when either item is not a ReportJob. A null or
            // non-ReportJob item counts as greater, so it goes last when ascending. Two such
            // items, or an unknown column, compare as equal.
            return sortDirection * CompareBool(item1 == null, item2 == null); 
        }
        /// <summary>
        /// Helper function that compares the jobs by name
        /// </summary>
        /// <param name="x">Job name to compare with y</param>
        /// <param name="y">Job name to compare with x</param>
        /// <returns></returns>
        private int CompareGuiName(string x, string y) { return sortDirection * CompareStrings(x, y); }

        /// <summary>
        /// Helper function to compare the strings
        /// </summary>
        /// <param name="x">String to compare with string y</param>
        /// <param name="y">String to compare with string x</param>
        /// <returns>Returns an integer greater than 0 if x is greater than y, 0 if they are equal, and less than 0 if y is bigger than x</returns>
        private int CompareStrings(string x, string y)
        {
            // Null and empty strings are treated alike and sort after any non-empty string. The
            // caller flips the sign for descending, which moves them to the top.
            if ((String.IsNullOrEmpty(x)) && (!String.IsNullOrEmpty(y)))
            {
                return 1;
            }
            else if ((!String.IsNullOrEmpty(x)) && (String.IsNullOrEmpty(y)))
            {
                return -1;
            }
            else if ((String.IsNullOrEmpty(x)) && (String.IsNullOrEmpty(y)))
            {
                return 0;
            }
            else
            {
                // With no options, String.Compare uses the current culture and is case-sensitive.
                return String.Compare(x, y);
            }
        }

        /// <summary>
        /// Helper function for comparing two ints
        /// </summary>
        /// <param name="x">Int that is compared with int y</param>
        /// <param name="y">Int that is compared with int x</param>
        /// <returns>Returns greater than 0 if x is bigger than y, less than 0 if x is smaller than y, and 0 if they are equal</returns>
        private Int32 CompareInt(Int32 x, Int32 y)
        {
            if (x > y)
            {
                return 1;
            }
            else if (x == y)
            {
                return 0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Helper function to compare two datetime objects.
        /// </summary>
        /// <param name="x">Datetime to compare with y</param>
        /// <param name="y">Datetime to compare with x</param>
        /// <returns>Returns an integer greater than 0 if x is greater than y, 0 if they are equal, and less than 0 if y is bigger than x</returns>
        private int CompareNullableDateTime(DateTime? x, DateTime? y)
        {
            // Two nulls compare equal, and a null sorts before any date.
            if (x != null && y != null)
                return DateTime.Compare(x.Value, y.Value);
            return CompareBool(x!=null, y!=null);
        }

        /// <summary>
        /// Helper function to compare two booleans
        /// </summary>
        /// <param name="x">Boolean to compare with y</param>
        /// <param name="y">Boolean to compare with x</param>
        /// <returns>Returns an integer greater than 0 if x is greater than y, 0 if they are equal, and less than 0 if y is bigger than x</returns>
        private int CompareBool(bool x, bool y)
        {
            // true counts as greater than false.
            if ((x && y) || (!x && !y))
            {
                return 0;
            }
            else if (x && !y)
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Helper function to compare two timeunits. The way this function works is to initialize a dictionary with 
        /// the timeunit names. The key values for the different TimeUnit names are between 0 and 3. These values are 
        /// then compared, so that a value bigger than 0 will indicate that x is bigger, a value 0 will mean that the objects
        /// are equal and a value smaller than 0 will indicate that y is bigger.
        /// </summary>
        /// <param name="x">Timeunit element to compare with y</param>
        /// <param name="y">Timeunit element to compare with x</param>
        /// <returns></returns>
        private int CompareTimeUnit(TimeUnit x, TimeUnit y)
        {
            // Rebuilt on every call. A DbName missing from this table throws KeyNotFoundException.
            Dictionary<String, Int32> timeUnitNames = new Dictionary<String, Int32>();
            timeUnitNames.Add("day", 0);
            timeUnitNames.Add("week", 1);
            timeUnitNames.Add("month", 2);
            timeUnitNames.Add("current", 3);

            if (x != null && y != null)
            {
                return CompareInt(timeUnitNames[x.DbName], timeUnitNames[y.DbName]);
            }

            // A null unit sorts before any unit, and two nulls compare equal.
            return (-1) * CompareBool(x == null, y == null);
        }

        /// <summary>
        /// Helper function to compare two exportparameters. The comparison is done so that email export
        /// parameter is considered to be largest.
        /// </summary>
        /// <param name="x">Exportparameters class to compare with y</param>
        /// <param name="y">Exportparameters class to compare with x</param>
        /// <returns>Returns an integer greater than 0 if x is greater than y, 0 if they are equal, and less than 0 if y is bigger than x</returns>
        private int CompareExportParameters(ExportParameters x, ExportParameters y)
        {
            // Email against file gives 1. Every other pair of distinct non-null parameters gives
            // -1, whichever side each is on.
            if ((x != null) && (y != null))
            {
                if ((x is EmailExportParameters) && (y is FileExportParameters))
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            // A null parameter sorts before any parameter, and two nulls compare equal.
            return (-1) * CompareBool(x == null, y == null);

        }
    }




    /// <summary>
    /// This control is for those text boxes where we want the content of the text box to
    /// be totally selected when the user uses the mouse or keyboard to focus the text box.
    /// </summary>
    public class SelectAllTextBox : System.Windows.Controls.TextBox
    {
        public SelectAllTextBox()
        {
            // Registered with handledEventsToo set, so the handlers run even after the TextBox
            // itself has marked the event handled.
            this.AddHandler(PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            this.AddHandler(GotKeyboardFocusEvent,
                new RoutedEventHandler(SelectAllText), true);
            this.AddHandler(MouseDoubleClickEvent,
                new RoutedEventHandler(SelectAllText), true);
        }

        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            // Access the TextBox.
            var textBox = e.OriginalSource
                as System.Windows.Controls.TextBox;
            if (textBox != null) textBox.SelectAll();
        }

        private static void SelectivelyIgnoreMouseButton(object sender,
            MouseButtonEventArgs e)
        {
            // The click can land on an inner element of the template, so the visual tree is walked
            // up to the TextBox. A source that is not a UIElement ends the walk at once, and the
            // click passes through.
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is System.Windows.Controls.TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (System.Windows.Controls.TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    // Without this the click would place the caret and undo the select-all done
                    // when focus arrived. Once the box has focus, clicks act normally.
                    e.Handled = true;
                }
            }
        }
    }




    public class TimeHandler : INotifyPropertyChanged
    {
        public enum TimeComponent { Hours, Minutes, Seconds }

        private TimeSpan time;

        public TimeHandler()
        {
            // Starts at the current local time of day, including its sub-second part, until a
            // setter or SetTime rebuilds it.
            time = DateTime.Now.TimeOfDay;
        }

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Time Methods

        /// <summary>
        /// Maps a regular DateTime into the time field. 
        /// </summary>
        /// <param name="dateTime"></param>
        public void SetTime(DateTime dateTime)
        {
            // Keeps only the hour, minute and second. The date and the milliseconds of dateTime
            // are dropped.
            time = new TimeSpan(dateTime.Hour, dateTime.Minute, dateTime.Second);
            OnPropertyChanged("Hours");
            OnPropertyChanged("Minutes");
            OnPropertyChanged("Seconds");
            // Updated is not a property here. It is raised after every change so listeners can
            // react to any edit.
            OnPropertyChanged("Updated");
        }

        #endregion

        /// <summary>
        /// Checks only the upper bound, so negative values return true. Every component other than
        /// Hours uses the limit of 60.
        /// </summary>
        public Boolean BoundryOK(TimeComponent timeComponent, int value)
        {
            switch (timeComponent)
            {
                case TimeComponent.Hours:
                    return value < 24;

                case TimeComponent.Minutes:
                case TimeComponent.Seconds:
                default:
                    return value < 60;
            }
        }

        #region Hours, Minutes, Seconds

        public string Hours
        {
            get { return time.Hours.ToString("00"); }

            set
            {
                try
                {
                    // Convert.ToInt16 throws on empty, non-numeric or out-of-range text, which
                    // lands in the catch. TimeSpan accepts hours past 23, so 25 becomes one day
                    // and one hour, and KeepTimeAsPositiveValues then drops the day, leaving 01.
                    time = new TimeSpan(Convert.ToInt16(value), time.Minutes, time.Seconds);
                    KeepTimeAsPositiveValues();
                    OnPropertyChanged("Minutes");
                    OnPropertyChanged("Seconds");
                }
                catch (Exception)
                {
                    // Rebuilds the unchanged time and raises Hours so a bound box shows the last
                    // valid value again instead of the rejected text.
                    time = new TimeSpan(0, time.Hours, time.Minutes, time.Seconds);
                    OnPropertyChanged("Hours");
                }
                OnPropertyChanged("Updated");
            }
        }

        public string Minutes
        {
            get { return time.Minutes.ToString("00"); }

            set
            {
                try
                {
                    // Minutes over 59 carry into hours (hours 10, minutes 75 gives 11:15:00),
                    // which is why Hours is raised as well as Seconds.
                    time = new TimeSpan(time.Hours, Convert.ToInt16(value), time.Seconds);
                    KeepTimeAsPositiveValues();
                    OnPropertyChanged("Seconds");
                    OnPropertyChanged("Hours");
                }
                catch (Exception)
                {
                    time = new TimeSpan(0, time.Hours, time.Minutes, time.Seconds);
                }
                OnPropertyChanged("Updated");
            }
        }

        public string Seconds
        {
            get { return time.Seconds.ToString("00"); }

            set
            {
                try
                {
                    // Seconds carry the same way: 90 at 10:00:00 gives 10:01:30, changing Minutes
                    // and possibly Hours.
                    time = new TimeSpan(time.Hours, time.Minutes, Convert.ToInt16(value));
                    KeepTimeAsPositiveValues();
                    OnPropertyChanged("Minutes");
                    OnPropertyChanged("Hours");
                }
                catch (Exception)
                {
                    time = new TimeSpan(0, time.Hours, time.Minutes, time.Seconds);
                }
                OnPropertyChanged("Updated");
            }
        }
        
        public void KeepTimeAsPositiveValues()
        {
            // A negative TimeSpan has all its components zero or negative, so checking the three
            // parts catches it. One day is added, once: minutes set to -5 at 00:00:00 gives
            // -00:05:00, then 23:55:00.
            if (time.Seconds < 0 || time.Minutes < 0 || time.Hours < 0)
            {
                time = time.Add(new TimeSpan(24, 0, 0));
            }
            // Days and milliseconds are cut off here, so 1.01:00:00 becomes 01:00:00.
            time = new TimeSpan(0, time.Hours, time.Minutes, time.Seconds);  //To remove the parts we don't handle.
        }

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }



    /// <summary>
    /// This class controls the behaviour of the time period combination box (Switch between absolute and relative mode) and the 
    /// input box (to the right of the combination box).
    /// </summary>
    public class TimePeriodControl
    {
        private ComboBox cbRef;
        private TextBox tbRef;
        private TextBlock txtRef;

        List<PeriodItem> tpItems = new List<PeriodItem>();

        TimeUnit currentTimeUnit;        


        public TimePeriodControl(TextBlock txt, ComboBox cb, TextBox tb, TimeUnit timeUnit)
        {
            this.txtRef = txt;
            this.cbRef = cb;
            this.tbRef = tb;
            this.currentTimeUnit = timeUnit;
            
            Init();
        }

        public void Init()
        {
            // The width is taken from the combo box once, at Init.
            this.tbRef.Width = this.cbRef.Width - 17.0;
            // Order matters: index 0 is absolute, so the input box starts visible.
            tpItems.Add(new PeriodItem(GuiTools.TimePeriodType.absolute, currentTimeUnit));
            tpItems.Add(new PeriodItem(GuiTools.TimePeriodType.now, currentTimeUnit));
            tpItems.Add(new PeriodItem(GuiTools.TimePeriodType.previous, currentTimeUnit));

            this.cbRef.ItemsSource = tpItems;
            this.cbRef.SelectedIndex = 0;
            this.Update();
        }

        public void Update()
        {
            // With nothing selected, for instance after ClearControl, visibility is left as it is.
            if (cbRef.SelectedItem == null)
            {
                return;
            }
            PeriodItem item = (PeriodItem)this.cbRef.SelectedItem;
            GuiTools.TimePeriodType timePeriodType = item.PeriodType;

            switch (timePeriodType)
            {
                case GuiTools.TimePeriodType.absolute:
                    this.tbRef.Visibility = Visibility.Visible;
                    this.tbRef.Focus();
                    break;
                case GuiTools.TimePeriodType.previous:
                case GuiTools.TimePeriodType.now:
                default:
                    this.tbRef.Visibility = Visibility.Collapsed;
                    this.tbRef.Focus();
                    break;
            }
        }

        public void Update(TimeUnit timeUnit)
        {
            // With nothing selected the labels are not updated either.
            if (cbRef.SelectedItem == null)
            {
                return;
            }
            // Resetting ItemsSource clears the selection, so the index is kept here and restored
            // below.
            int selectedIndex = cbRef.SelectedIndex;

            foreach (PeriodItem item in tpItems)
            {
                item.TimeUnit = timeUnit;
                item.Update();
            }
            // PeriodItem raises no change events, so the source is detached and reattached to make
            // the combo redraw the new labels.
            cbRef.ItemsSource = null;
            cbRef.Items.Refresh();
            cbRef.ItemsSource = tpItems;
            cbRef.SelectedIndex = selectedIndex;
            cbRef.Items.Refresh();
        }

        /// <summary>
        /// Returns null when nothing is selected, when the text cannot be turned into an
        /// AbsoluteTimePeriod (any exception counts) or when the period exceeds the day limit, so
        /// callers must treat null as invalid input. The timeUnit argument is used, not the one
        /// given at construction.
        /// </summary>
        public TimePeriod MakeTimePeriod(TimeUnit timeUnit)
        {
            if (cbRef.SelectedItem == null)
            {
                return null;
            }
            PeriodItem item = (PeriodItem)this.cbRef.SelectedItem;
            switch (item.PeriodType)
            {
                case GuiTools.TimePeriodType.absolute:
                    try
                    {
                        AbsoluteTimePeriod atp = new AbsoluteTimePeriod(timeUnit, this.tbRef.Text);
                        if (CheckMaxDays(atp))
                            return atp;
                        return null;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                case GuiTools.TimePeriodType.now:
                    return new NowTimePeriod(timeUnit);
                case GuiTools.TimePeriodType.previous:
                    return new PreviousTimePeriod(timeUnit);
                default:
                    throw new ArgumentOutOfRangeException("Invalid value for TimePeriodType");
            }
        }

        /// <summary>
        /// Check in config to see if date pattern exceeds allowed days.
        /// </summary>
        /// <param name="tp">The time pattern that is to be checked if it exceeds
        /// the maximum number of allowed days.</param>
        /// <returns>Returns false if tp exceeds allowed days, otherwise true.</returns>
        private bool CheckMaxDays(TimePeriod tp)
        {
            Int32 maxDaysAllowedInReports;
            try
            {
                // Any failure reading the parameter falls back to 0, and ExceedsMaxDaysAllowed
                // decides what 0 means.
                maxDaysAllowedInReports = ReportLib.DbPort.DbCache.GlobalParams.AsInt("reportMaxDaysAllowed");
            }
            catch
            {
                maxDaysAllowedInReports = 0;
            }

            // A null period passes.
            if (tp != null && tp.ExceedsMaxDaysAllowed(maxDaysAllowedInReports))
            {                
                return false;
            }
            return true;
        }

        public void SetAbsoluteValue(string value)
        {
            // The text is set before the selection changes, so anything reacting to the change
            // already sees the new value.
            tbRef.Text = value;
            int originalSelectedIndex = this.cbRef.SelectedIndex;
            this.cbRef.SelectedIndex = this.FindIndexByType(GuiTools.TimePeriodType.absolute);

            // Setting the same SelectedIndex raises no SelectionChanged, so Update is called here
            // to show and focus the input box.
            if (originalSelectedIndex == this.cbRef.SelectedIndex)
            {
                this.Update();
            }
        }

        private int FindIndexByType(GuiTools.TimePeriodType tpType)
        {
            int i = 0;
            foreach (PeriodItem item in this.cbRef.Items)
            {
                if (item.PeriodType == tpType)
                {
                    return i;
                }
                ++i;
            }
            // Returns -1 when the type is absent, for instance after ClearControl. Used as
            // SelectedIndex, -1 clears the selection.
            return -1;
        }

        public void SelectByType(GuiTools.TimePeriodType periodType)
        {
            this.cbRef.SelectedIndex = this.FindIndexByType(periodType);
        }

        public GuiTools.TimePeriodType GetPeriodType()
        {
            // Requires a selected item. With none, this throws NullReferenceException.
            PeriodItem item = (PeriodItem)cbRef.SelectedItem;
            return item.PeriodType;
        }

        public void EnableControl()
        {
            GuiTools.EnableControl(this.txtRef);
            GuiTools.EnableControl(this.cbRef);
            GuiTools.EnableControl(this.tbRef);
        }

        public void DisableControl()
        {
            GuiTools.DisableControl(this.txtRef);
            GuiTools.DisableControl(this.cbRef);
            GuiTools.DisableControl(this.tbRef);
        }

        public void RequireControl()
        {
            // Only the combo and the input box are marked, and the label keeps its state.
            GuiTools.SetContentState(this.cbRef, GuiTools.ContentState.Error);
            GuiTools.SetContentState(this.tbRef, GuiTools.ContentState.Error);
        }

        public void DisquireControl()
        {
            GuiTools.SetContentState(this.cbRef, GuiTools.ContentState.Complete);
            GuiTools.SetContentState(this.tbRef, GuiTools.ContentState.Complete);
        }

        public void ClearControl()
        {
            // tpItems is kept, so the items can be shown again by setting ItemsSource.
            this.cbRef.ItemsSource = null;

            this.tbRef.Text = "";
        }

        public class PeriodItem
        {
            public PeriodItem(GuiTools.TimePeriodType periodType, TimeUnit timeUnit)
            {
                this.PeriodType = periodType;
                this.TimeUnit = timeUnit;
                Update();
            }

            public GuiTools.TimePeriodType PeriodType { get; set; }

            public TimeUnit TimeUnit { get; set; }

            public String GuiName { get; set; }

            /// <summary>
            /// Must be called after TimeUnit or PeriodType changes, since GuiName is not recomputed
            /// on its own.
            /// </summary>
            public void Update()
            {
                this.GuiName = GuiTools.TranslateTimePeriod(this.PeriodType, this.TimeUnit);
            }
        }
    }
}
