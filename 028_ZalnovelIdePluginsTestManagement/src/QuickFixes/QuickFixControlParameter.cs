using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Adds a check of an intercepted message field next to its Message.Kind line.
	/// </summary>
	public class QuickFixControlParameter : QuickFix
	{
		private readonly string FArgument;
		private readonly string FValue;

		public QuickFixControlParameter(MetaTextLine kind, string argument, string value)
			: base("Контролировать параметр " + argument, kind)
		{
			FArgument = argument;
			FValue = value;
		}

		public override void Run(ITextDocumentController controller)
		{
			controller.InsertLineAfter(Line.Index, new string(' ', Line.IdentSize) + "Message." + FArgument + " : " + FValue);
		}
	}
}
