using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalnovel.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.TestManagement.Generators;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Writes a blank procedure for an unknown call into the include folder, with the passed
	/// arguments as its parameters, and makes it known to the validator.
	/// </summary>
	public class QuickFixMakeProcedureTemplate : QuickFix
	{
		private readonly string FRoot;
		private readonly IDictionary<string, ProcedureDescriptor> FProcedures;

		public QuickFixMakeProcedureTemplate(MetaTextLine line, string root, IDictionary<string, ProcedureDescriptor> procedures)
			: base("Создать заготовку процедуры", line)
		{
			FRoot = root;
			FProcedures = procedures;
		}

		public override void Run(ITextDocumentController controller)
		{
			var name = Line.GetAlias().GetVariableName();
			Directory.CreateDirectory(FRoot);
			ScriptGenerator.CreateProcedure(FRoot, name, Line.Nodes.Select(x => x.Key), "");
			FProcedures[name] = ProcedureDescriptor.Load(FRoot + "\\" + name + ".utx");
		}
	}
}
