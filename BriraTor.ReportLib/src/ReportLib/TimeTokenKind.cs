namespace BriraTor.ReportLib
{
    /// <summary>
    /// Unknown is 0, so an uninitialised token kind reads as Unknown.
    /// </summary>
    public enum TimeTokenKind
    {
        Unknown = 0,            // unknown
        TimeUnit = 1,           // Second, Minute, Hour
        Symbol = 2,
        EOF = 3
    }

}
