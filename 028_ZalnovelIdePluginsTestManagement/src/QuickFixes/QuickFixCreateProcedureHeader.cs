using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Inserts the missing "Procedure: name" header as the first line of the file.
	/// </summary>
	public class QuickFixCreateProcedureHeader : QuickFix
	{
		private readonly string FProcedure;

		public QuickFixCreateProcedureHeader(string name)
			: base("Добавить заголовок процедуры", null)
		{
			FProcedure = name;
		}

		public override void Run(ITextDocumentController controller)
		{
			controller.InsertTextAt(0, 0, "Procedure: " + FProcedure + "\n");
		}
	}
}
