using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Comments a parameter pass operator.
	/// </summary>
	public class QuickFixCommentParameter : QuickFix
	{
		/// <summary>
		/// Gets a new instance of the quick fix.
		/// </summary>
		/// <param name="line">A line containing the parameter passing operator like <CODE>PARM F1 = V1</CODE>.</param>
		public QuickFixCommentParameter(MetaTextLine line)
			: base("Закомментировать передачу параметра", line)
		{
		}

		/// <summary>
		/// Applies this quick fix to the specified text controller.
		/// </summary>
		public override void Run(ITextDocumentController controller)
		{
			int index = Line.Index;
			int indent = Line.IdentSize;
			// Puts ";" after the leading indent, which keeps the indentation and turns the
			// operator into a comment.
			controller.InsertTextAt(indent, index, ";");
		}
	}
}
