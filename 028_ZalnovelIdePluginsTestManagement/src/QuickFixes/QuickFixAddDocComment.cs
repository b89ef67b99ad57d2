using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Appends " ; text" to a line that has no description yet.
	/// </summary>
	public class QuickFixAddDocComment : QuickFix
	{
		private readonly string FText;

		public QuickFixAddDocComment(MetaTextLine line, string text)
			: base("Добавить описание", line)
		{
			FText = text;
		}

		public override void Run(ITextDocumentController controller)
		{
			controller.InsertTextToTheEnd(Line, " ; " + FText);
		}
	}
}
