using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Passes a missing mandatory argument to a call, as the last line of the call.
	/// </summary>
	public class QuickFixPassParameter : QuickFix
	{
		private readonly string FArgument;
		private readonly string FValue;

		public QuickFixPassParameter(MetaTextLine line, string argument, string value)
			: base("Передать параметр " + argument, line)
		{
			FArgument = argument;
			FValue = value;
		}

		public override void Run(ITextDocumentController controller)
		{
			var last = Refactor.FindLatestChildrenLine(Line);
			controller.InsertLineAfter(last.Index, new string(' ', Line.IdentSize + 2) + FArgument + " : " + FValue.MakeVariableName());
		}
	}
}
