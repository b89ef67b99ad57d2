using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Inserts a line right after the given one; the text is indented from that line's indent.
	/// </summary>
	public class QuickFixInsertLine : QuickFix
	{
		private readonly string FText;

		public QuickFixInsertLine(MetaTextLine line, string caption, string text)
			: base(caption, line)
		{
			FText = text;
		}

		public override void Run(ITextDocumentController controller)
		{
			controller.InsertLineAfter(Line.Index, new string(' ', Line.IdentSize) + FText);
		}
	}
}
