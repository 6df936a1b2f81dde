using BriraTor.CGCommon;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// The time units, one object each, so callers compare them by reference. day, week, month
    /// and current always exist; the database gives their GUI names (and may add more units).
    /// </summary>
    public class TimeUnitList : CGObjectList<TimeUnit>
    {
        public TimeUnitList()
        {
            Day = add("day");
            Week = add("week");
            Month = add("month");
            Current = add("current");
        }

        public TimeUnit Day { get; private set; }
        public TimeUnit Week { get; private set; }
        public TimeUnit Month { get; private set; }
        public TimeUnit Current { get; private set; }

        /// <summary>
        /// Throws for a name that is no time unit, so a wrong database value fails loudly.
        /// </summary>
        public TimeUnit Get(string dbName)
        {
            TimeUnit tu = GetByDBName(dbName);
            if (tu == null)
                throw new ReportException(this, "Get", "Unknown time unit: " + dbName);
            return tu;
        }

        /// <summary>
        /// Sets the GUI name of a known unit, or adds a new one.
        /// </summary>
        public void Set(string dbName, string guiName)
        {
            TimeUnit tu = GetByDBName(dbName) ?? add(dbName);
            tu.GuiName = guiName;
        }

        private TimeUnit add(string dbName)
        {
            TimeUnit tu = new TimeUnit();
            tu.DbName = dbName;
            tu.GuiName = dbName;
            Add(tu);
            return tu;
        }
    }
}
