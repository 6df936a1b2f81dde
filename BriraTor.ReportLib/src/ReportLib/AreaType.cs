namespace BriraTor.ReportLib
{
    /// <summary>
    /// Declaration order fixes the underlying values: orgArea is 0, subArea is 1.
    /// </summary>
    public enum AreaType
    {
        orgArea, subArea
    }
}
