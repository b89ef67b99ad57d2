/*
 * Quick fix that names the target protocol in its title and inserts a dependency line "
 * <protocol> : 1" directly after the line it is attached to.
 */
using System;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
	/// <summary>
	/// Description of AddDependencyQuickFix.
	/// </summary>
	class AddDependencyQuickFix: MetaTextValueQuickFix
	{
		readonly string FProtocol;
		
		public AddDependencyQuickFix(string protocol, MetaTextLine line): 
			base("Установить зависимость на протокол " + protocol, line)
		{
			FProtocol = protocol;
		}

		public override void Run(ITextDocumentController controller)
		{
			var defaultValue = "    " + FProtocol + " : 1";
			controller.InsertLineAfter(Line.Index, defaultValue);
			return;
		}
	}
}
