/*
 * Levels in numeric order; Log treats Undefined and None as disabled.
 */
namespace BriraTor.CGCommon
{
    public enum LogLevel
    {
        Undefined = 0,
        Error,
        Debug,
        None
    }
}
