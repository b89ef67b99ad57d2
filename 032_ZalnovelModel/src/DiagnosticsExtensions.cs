/*
 * Extension helpers that pass an Inspection's severity and error text to a logging stream, either
 * for one whole line or once for each of its child nodes.
 */
namespace Zalnovel.Model
{
	using Meta;

    public static class DiagnosticsExtensions
    {
		public static void RegisterMessage(this IMetaTextLoggingStream reporter, MetaTextSelectionMode mode, MetaTextLine l, Inspection inspection)
		{
			reporter.RegisterMessage(inspection.Severity, mode, l, inspection.Error);
		}

		public static void RegisterErrorOnAllChildNodes(this IMetaTextLoggingStream reporter, MetaTextLine l, Inspection inspection)
		{
			foreach (var i in l.Nodes)
				reporter.RegisterMessage(inspection.Severity, MetaTextSelectionMode.Key, i, inspection.Error);
		}
    }
}
