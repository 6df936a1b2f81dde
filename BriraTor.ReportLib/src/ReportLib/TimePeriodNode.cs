/*
 * Parsed list entries: either a single specification, or a from-to range that AbsoluteTimePeriod
 * requires to be strictly ascending and expands inclusively.
 */
namespace BriraTor.ReportLib
{
    public abstract class TimePeriodNode
    {
    }

    public class SingleTimePeriodNode : TimePeriodNode
    {
        public TimeSpecification TimeSpec { get; set; }
        public SingleTimePeriodNode(TimeSpecification spec) 
        {
            TimeSpec = spec;
        }
    }

    public class DualTimePeriodNode : TimePeriodNode
    {
        public TimeSpecification TimeSpecFrom { get; set; }

        public TimeSpecification TimeSpecTo { get; set; }
        public DualTimePeriodNode(TimeSpecification from, TimeSpecification to)
        {
            TimeSpecFrom = from;
            TimeSpecTo = to;
        }
    }
}
