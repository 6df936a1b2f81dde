/*
 * Distinguishes personal from global named filters.
 */
namespace BriraTor.ReportLib
{
    public enum NamedFilterType
    {
        personal,
        /// <summary>
        /// The @ lets the keyword global be the member name.
        /// </summary>
        @global
    }

}
