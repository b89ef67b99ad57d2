/*
 * Dialog for creating a requirements group, defined by an embedded dialog description that the
 * DescriptorEditor base loads.
 */
using System.Reflection;
using Zalnovel.Dialogs;

namespace Zalnovel.Ide.Plugins.RequirementsManagement.Dialogs
{
	public class AddRequirementsGroup : DescriptorEditor
	{
		public AddRequirementsGroup()
			: base(Assembly.GetExecutingAssembly(),
				"Zalnovel.Ide.Plugins.RequirementsManagement.MetaText.addrequirementsgroup.dialog",
				"Добавить группу требований", "Добавить новую группу требований", 600, 450)
		{ }
	}
}
