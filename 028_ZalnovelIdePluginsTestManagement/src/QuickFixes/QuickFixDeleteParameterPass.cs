using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Deletes the test parameter pass operator from the test preparation script.
	/// </summary>
	public class QuickFixDeleteParameterPass : QuickFix
	{
		/// <summary>
		/// Gets a new instance of the quick fix.
		/// </summary>
		/// <param name="line">A line containing the parameter passing operator like <CODE>PARM F1 = V1</CODE>.
		/// </param>
		public QuickFixDeleteParameterPass(MetaTextLine line)
			: base("Удалить передачу параметра", line)
		{
		}

		/// <summary>
		/// Applies this quick fix to the specified text controller.
		/// </summary>
		public override void Run(ITextDocumentController controller)
		{
			// Removes the whole line at the index the line had when the fix was created, so it
			// depends on the document not having moved since then.
			controller.DeleteLine(Line.Index);
		}
	}
}
