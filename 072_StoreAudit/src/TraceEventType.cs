/*
 * Trace event levels; Information is 0, so it is the default, and None is 3.
 */
namespace Store.Audit
{
    public enum TraceEventType
    {
        Information,
        Warning,
        Critical,
        None
    }
}
