/*
 * Extension helpers that report errors on each child node of a line or on a line whose key value
 * is blank, and also report warnings and errors with no location. Every line-based report here
 * uses error severity.
 */
using System;

namespace Zalnovel.Model
{
    using Meta;

    public static class LoggingStreamExtensions
    {
        public static void RegisterErrorOnAllChildren(
            this IMetaTextLoggingStream reporter,
            MetaTextLine l,
            MetaTextSelectionMode mode,
            string error,
            IQuickFixActionFactory action = null)
        {
            // Without a factory, each child gets only the error text. With a factory, each child
            // gets its own quick fix built from that node.
            if (action == null)
            {
                foreach (var i in l.Nodes)
                    reporter.RegisterMessage(Severity.Error, mode, i, error);
            }
            else
            {
                foreach (var i in l.Nodes)
                    reporter.RegisterMessage(Severity.Error, mode, i, error, action.Create(i));
            }
        }
        
        public static void RegisterErrorIfKeyValueEmpty(
            this IMetaTextLoggingStream reporter,
            MetaTextLine l,
            string error,
            IQuickFixAction action = null)
        {
            // Trimming makes whitespace-only values count as empty. For example, a key value of
            // three spaces trims to an empty string and is reported on the whole line.
            if (string.IsNullOrEmpty(l.KeyValue.Trim()))
            {
                if (action == null)
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Default, l, error);
                else
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Default, l, error, action);
            }
        }

        /// <summary>
        /// Global warning with no line and no quick fix attached.
        /// </summary>
        public static void RegisterWarning(this IMetaTextLoggingStream obj, string message)
        {
            obj.RegisterMessage(Severity.Warning, message);
        }

        public static void RegisterError(this IMetaTextLoggingStream obj, string message)
        {
            obj.RegisterMessage(Severity.Error, message);
        }
    }
}
