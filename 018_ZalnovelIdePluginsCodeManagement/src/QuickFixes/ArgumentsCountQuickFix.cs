using System.Globalization;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
	/// <summary>
	/// Indicates a quick fix to correct message arguments count value
	/// </summary>
	class ArgumentsCountQuickFix: MetaTextValueQuickFix
	{
		public ArgumentsCountQuickFix(MetaTextLine line): 
			base("Исправить число аргументов сообщения", line)
		{}

		/// <summary>
		/// Sets the value to the real number of child nodes, as the count check expects.
		/// </summary>
		public override void Run(ITextDocumentController controller)
		{
			var n = Line.Nodes.Count;
			ChangeValueTo(controller, Line, n.ToString(CultureInfo.InvariantCulture));
		}
	}
}
