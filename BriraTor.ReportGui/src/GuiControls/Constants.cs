/*
 * Exposes one shared, read-only double value of 150 for GUI code.
 */
namespace BriraTor.ReportGui.GuiControls
{
    public static class Constants
    {
        /// <summary>
        /// Being static readonly rather than const, other assemblies read this value at runtime.
        /// </summary>
        public static readonly double MaxLabelSizeInPixels = 150;
    }
}
