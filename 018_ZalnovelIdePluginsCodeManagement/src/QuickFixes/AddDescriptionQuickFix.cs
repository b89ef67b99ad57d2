/*
 * Quick fix that inserts an empty "Description" entry, indented by two spaces, directly after the
 * line it is attached to.
 */
using System;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
	/// <summary>
	/// Description of AddDescriptionQuickFix.
	/// </summary>
	class AddDescriptionQuickFix: MetaTextValueQuickFix
	{
		public AddDescriptionQuickFix(MetaTextLine line): 
			base("Добавить описание модуля", line)
		{}

		public override void Run(ITextDocumentController controller)
		{
			const string defaultValue = "  Description : ";
			controller.InsertLineAfter(Line.Index, defaultValue);
			return;
		}
	}
}
