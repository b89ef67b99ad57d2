/*
 * Lists severity levels; only the first six have set values, and the rest count on from 5, so Info
 * is 6 and Chat is 18.
 */
namespace Zalnovel.Meta
{
    public enum Severity
    {
        Regular = 0,
        Warning = 1,
        Error = 2,
        Fatal = 3,
        Debug = 4,
        Suggestion = 5,
        Info,
        Information,
        Informational,
        Trace,
        Verbose,
        Hint,
        Failure,
        Message,
        Message_Normal,
        Message_Suggestion,
        Normal,
        Ok,
        Chat
    }
}
