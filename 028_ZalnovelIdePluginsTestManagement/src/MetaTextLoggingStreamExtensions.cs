/*
 * Extension helpers that log a message on an IMetaTextLoggingStream at a fixed severity by
 * forwarding it to RegisterMessage.
 */
using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.TestManagement {
    public static class MetaTextLoggingStreamExtensions

    {
        public static void RegisterWarning(this IMetaTextLoggingStream obj, string message) {
            // Each call passes a new empty quick-fix array rather than null.
            obj.RegisterMessage(Severity.Warning, message, new IQuickFixAction[0]);
        }

        public static void RegisterError(this IMetaTextLoggingStream obj, string message) {
            // Same as RegisterWarning except the severity is Error.
            obj.RegisterMessage(Severity.Error, message, new IQuickFixAction[0]);
        }

    }
}
