namespace BriraTor.ReportLib
{
    /// <summary>
    /// The run-time settings of one report run: unit, period, filter and comment.
    /// </summary>
    public class ReportParameters
    {
        public TimeUnit TimeUnit { get; set; }
        public TimePeriod TimePeriod { get; set; }
        public Filter FilterSettings { get; set; }
        public string Comment { get; set; }
    }
}
