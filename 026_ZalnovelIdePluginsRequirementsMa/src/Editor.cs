/*
 * Document editor that hosts a RequirementsListEditor page and adds toolbar buttons to add, edit,
 * publish the selected requirement and publish every requirement. Each click handler forwards to
 * the list editor. The publish handlers pass the IDE controller so uploads can be queued as
 * background actions.
 */
using System.Windows;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.RequirementsManagement
{
	public class Editor : DocumentEditor
	{
		private readonly RequirementsListEditor FDesigner = new RequirementsListEditor();

		public Editor(IIdeController controller)
			: base(controller, false)
		{
			AddEditorPage(FDesigner);

			AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.RequirementsManagement;component/add.png",
					  "Добавить", AddRequirementClick);
			AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.RequirementsManagement;component/edit.png",
					  "Редактировать", EditRequirementClick);
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png",
					  "Опубликовать", UploadRequirementClick);
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png",
					  "Опубликовать все", UploadAllRequirementsClick);
		}

		#region Button click handlers

		private void AddRequirementClick(object sender, RoutedEventArgs e)
		{
			FDesigner.AddRequirement();
		}

		private void UploadAllRequirementsClick(object sender, RoutedEventArgs e)
		{
			FDesigner.UploadAll(Controller);
		}

		private void EditRequirementClick(object sender, RoutedEventArgs e)
		{
			// When nothing is selected, the Id is empty and EditRequirement does nothing.
			FDesigner.EditRequirement(FDesigner.SelectedRequirement);
		}

		private void UploadRequirementClick(object sender, RoutedEventArgs e)
		{
			FDesigner.UploadSelected(Controller);
		}

		#endregion

		/// <summary>
		/// The tab title comes from the group file's Group entry, which the list editor reads when
		/// it loads.
		/// </summary>
		public override string PageName { get { return FDesigner.PageName; } }

		protected override void LoadFile(string name, System.Text.Encoding encoding)
		{
			// The encoding is ignored, because the list editor parses the file by name itself.
			FDesigner.LoadFile(name);
		}
	}
}
