/*
 * Two plain enumerations of save states and change events, without behavior.
 */
namespace BriraTor.CGCommon
{
    public enum SaveStatus
    {
        Saved = 0,
        New,
        Changed
    }

    public enum SaveEvent
    {
        Added = 0,
        Changed,
        Deletet
    }
}
