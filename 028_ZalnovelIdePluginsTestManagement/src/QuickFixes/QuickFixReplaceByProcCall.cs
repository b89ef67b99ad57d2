using System.Collections.Generic;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Replaces the steps that match a procedure with a call to it, passing the arguments that
	/// differ from the procedure defaults; the same work as 018's CallProcedureQuickFix, over the
	/// procedure's Script.
	/// </summary>
	public class QuickFixReplaceByProcCall : QuickFix
	{
		private readonly string FRoot;
		private readonly bool FNeedGenerateProcedure;

		public QuickFixReplaceByProcCall(MetaTextLine line, string root, ProcedureDescriptor descriptor, IDictionary<string, string> args, bool ngp = false)
			: base("Заменить на вызов процедуры " + descriptor.Name, line)
		{
			FRoot = root;
			Procedure = descriptor;
			Arguments = args;
			FNeedGenerateProcedure = ngp;
		}

		public ProcedureDescriptor Procedure { get; private set; }

		public IDictionary<string, string> Arguments { get; private set; }

		public override void Run(ITextDocumentController controller)
		{
			// A procedure known only in memory is written to the include folder first.
			if (FNeedGenerateProcedure) Procedure.SaveToFile(FRoot);
			int number;
			var isNumbered = int.TryParse(Line.Key, out number);
			var pos = Refactor.SelectBlocks(controller.Lines, Line, Procedure.StepsCount);
			var right = isNumbered ? Line.DividerPosition : Line.IdentSize;
			var call = isNumbered ? ": Call <" + Procedure.Name + ">\n" : "Call <" + Procedure.Name + ">\n";
			controller.ReplaceText(right, Line.Index, pos.Column, pos.Line, call);
			var ident = new string(' ', Line.IdentSize + 2);
			foreach (var item in Arguments)
			{
				if (item.Value != Procedure.GetDefaultValue(item.Key)) controller.InsertText(ident + item.Key + " : " + item.Value + "\n");
			}
		}
	}
}
