using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Declares the undeclared address of a step: as a parameter of the procedure, or in the
	/// Default data set of a test.
	/// </summary>
	public class QuickFixIntroduceVariable : QuickFix
	{
		public QuickFixIntroduceVariable(MetaTextLine line)
			: base("Объявить переменную", line)
		{
		}

		public override void Run(ITextDocumentController controller)
		{
			var root = Line;
			while (root.Parent != null) root = root.Parent;
			var target = root.QueryNode("Procedure");
			if (target == null)
			{
				var datasets = root.QueryNode("Datasets");
				target = datasets != null ? datasets.QueryNode("Default") : null;
			}
			if (target == null) return;
			var last = Refactor.FindLatestChildrenLine(target);
			controller.InsertLineAfter(last.Index, new string(' ', target.IdentSize + 2) + Line.GetAlias().GetVariableName() + " : ");
		}
	}
}
