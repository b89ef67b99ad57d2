using System.Collections.Generic;
using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// A call of a procedure that only calls another one becomes the inner call, with the passed
	/// arguments put in place of the procedure's parameters.
	/// </summary>
	public class QuickFixProcedureCall : QuickFix
	{
		private readonly CommonTestValidator FValidator;

		public QuickFixProcedureCall(MetaTextLine line, CommonTestValidator validator)
			: base("Вызвать процедуру напрямую", line)
		{
			FValidator = validator;
		}

		public override void Run(ITextDocumentController controller)
		{
			var call = FValidator.Procedures[Line.GetAlias().GetVariableName()].Body.Nodes[0];
			var args = new Dictionary<string, string>();
			foreach (var arg in Line.Nodes) args[arg.Key] = arg.KeyValue;
			var text = " " + call.KeyValue;
			var ident = new string(' ', Line.IdentSize + 2);
			foreach (var arg in call.Nodes) text += "\n" + ident + arg.Key + " : " + Refactor.UpdateValue(arg.KeyValue, args);
			var end = Refactor.SelectLastLine(Line);
			controller.ReplaceText(Line.DividerPosition + 1, Line.Index, end.Column, end.Line, text);
		}
	}
}
