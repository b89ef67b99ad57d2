using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Moves parameter pass operator to the right place.
	/// </summary>
	public class QuickFixConvertToParameter : QuickFix
	{
		/// <summary>
		/// Gets a new instance of the quick fix.
		/// </summary>
		/// <param name="l">A line containing the parameter passing operator like <CODE>PARM F1 = V1</CODE> which
		/// is being converted into a parameter assignment operator in the SeekSet tool.</param>
		public QuickFixConvertToParameter(MetaTextLine l) : base("Преобразовать в параметр", l)
		{
		}

		/// <summary>
		/// Converts a parameter pass operator to a parameter assignment operator in the SeekSet tool.
		/// </summary>
		/// <param name="controller"></param>
		public override void Run(ITextDocumentController controller)
		{
			// The old length is measured before trimming, so the whole original line is replaced.
			// For example, "  PARM F1 = V1 " (15 characters) becomes six spaces followed by "PARM
			// F1 = V1".
			int index = Line.Index;
			string str = Line.Value;
			int len = str.Length;
			str = "      " + str.Trim();
			controller.ReplaceText(0, len, index, str);
			// Places the cursor on the line just after the fixed six-space indent, at the start of
			// the trimmed text.
			controller.SetCursorTo(index, 6);
		}
	}
}
