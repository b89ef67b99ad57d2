/*
 * Edits handler template files as a single code editor page in the IDE's document frame. Its
 * toolbar has buttons for saving, reloading, publishing, searching, printing and locating the file
 * in the workspace tree. Each button handler forwards to the embedded HandlerTemplateCodeEditor,
 * the base class, the IDE controller or a plug-in singleton. The save button tracks the document's
 * modified state, and selecting an error log item moves the editor to the reported position.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.WorkspaceManagement;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class HandlerTemplateEditor : DocumentEditor
	{
		private readonly Button FSaveButton;
		/// <summary>
		/// Created with the editor and registered as its only page in the constructor.
		/// </summary>
		private readonly HandlerTemplateCodeEditor FCodeEditor = new HandlerTemplateCodeEditor();

		public HandlerTemplateEditor(IIdeController controller)
			: base(controller, true)
		{
			AddEditorPage(FCodeEditor);

			FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
			// Kept off until IsChanged becomes true via OnModificationStateChanged.
			FSaveButton.IsEnabled = false;

			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", SaveAllDocumentsClick);

			AddSeparator();

			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);

			AddSeparator();

			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png", "Опубликовать", UploadClick);

			AddSeparator();

			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", FindAndReplaceClick);

			AddSeparator();

			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);

			AddSeparator();

			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/locate.png", "Найти в дереве", LocateInTreeClick);
		}

		protected override void LoadFile(string name, Encoding encoding)
		{
			FCodeEditor.LoadFile(name, encoding);
		}

		protected void SaveDocumentClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.SaveToFile();
		}

		protected void FindClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.Find();
		}

		protected void FindAndReplaceClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.FindAndReplace();
		}

		protected void ReloadDocumentClick(object sender, RoutedEventArgs e)
		{
			Reload();
		}

		protected void PrintClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.PrintDocument();
		}

		protected void UploadClick(object sender, RoutedEventArgs e)
		{
			// Saving first ensures UploadHandlerTemplate receives the file in its edited state.
			FCodeEditor.SaveToFile();
			PlugIn.Instance.UploadHandlerTemplate(FileName);
		}

		protected void LocateInTreeClick(object sender, RoutedEventArgs e)
		{
			// Reveals this document's file in the workspace tree through the workspace management
			// plug-in, not the code management one.
			WorkspaceManagement.PlugIn.Instance.BringIntoView(FileName);
		}

		protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
		{
			FController.SaveAll();
		}

		protected override void OnModificationStateChanged()
		{
			FSaveButton.IsEnabled = IsChanged;
		}

		protected override void OnErrorLogItemSelected( ErrorLogItem item )
		{
			FCodeEditor.Locate(item.Line - 1, item.Column);
		}
	}
}
