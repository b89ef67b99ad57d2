using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Inserts a line, with its indent, right after the given one.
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
			controller.InsertLineAfter(Line.Index, FText);
		}
	}
}
