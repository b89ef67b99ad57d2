/*
 * Defines a sink for diagnostics that belong to a named file. Messages carry a severity and
 * optional quick fixes, and are placed by node and selection mode, by line and column span, or not
 * at all. Markers and regions are placed by line alone.
 */
using System;
using Zalnovel.Meta;

namespace Zalnovel.Model
{
	public interface IMetaTextLoggingStream
	{

		void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix);
		void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix);
		void RegisterMessage(Severity s, String error, params IQuickFixAction[] quickFix);
		void RegisterMarker(int line, string message);
		void RegisterRegion(int line, string message);

		String FileName { get; set; }
	}
}
