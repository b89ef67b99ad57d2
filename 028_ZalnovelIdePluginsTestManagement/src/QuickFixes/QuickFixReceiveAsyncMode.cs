/*
 * Writes a chosen mode as "<mode>" into a ReceiveAsync line: it goes after the keyword, or over
 * the line's existing alias.
 */
using System;
using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Sets the mode of a ReceiveAsync step: "ReceiveAsync &lt;mode&gt;".
	/// </summary>
	public class QuickFixReceiveAsyncMode : QuickFix
	{
		private readonly string FMode;

		public QuickFixReceiveAsyncMode(MetaTextLine line, string mode)
			: base("Режим " + mode, line)
		{
			FMode = mode;
		}

		public override void Run(ITextDocumentController controller)
		{
			var alias = Line.GetAlias();
			if (string.IsNullOrEmpty(alias))
			{
				// This is the column just past the first "ReceiveAsync". If the keyword is found
				// at 4, the text " <mode>" is inserted at 16.
				var end = Line.Value.IndexOf("ReceiveAsync", StringComparison.Ordinal) + "ReceiveAsync".Length;
				controller.InsertTextAt(end, Line.Index, " <" + FMode + ">");
			}
			else
			{
				// Only the first match of the alias text is replaced.
				var start = Line.Value.IndexOf(alias, StringComparison.Ordinal);
				controller.ReplaceText(start, start + alias.Length, Line.Index, "<" + FMode + ">");
			}
		}
	}
}
