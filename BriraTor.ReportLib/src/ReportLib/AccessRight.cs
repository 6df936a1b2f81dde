namespace BriraTor.ReportLib
{
    /// <summary>
    /// Declaration order fixes the underlying values: execute is 0, own is 3.
    /// </summary>
    public enum AccessRight
    {
        execute, view, modify, own
    }
}
