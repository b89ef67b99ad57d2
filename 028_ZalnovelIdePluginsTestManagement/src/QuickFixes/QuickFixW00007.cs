using System.Collections.Generic;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// W00000007: a repeated run of steps becomes a new procedure in the include folder, named by its
	/// Procedure header, and the run is replaced by a call to it.
	/// </summary>
	public class QuickFixW00007 : QuickFixReplaceByProcCall
	{
		public QuickFixW00007(MetaTextLine line, string root, ProcedureDescriptor descriptor, IDictionary<string, string> args)
			: base(line, root, descriptor, args, true)
		{
			Name = "Вынести шаги в процедуру";
		}

		public override void Run(ITextDocumentController controller)
		{
			Procedure.Name = Procedure.Schema.QueryNode("Procedure").KeyValue;
			base.Run(controller);
		}
	}
}
