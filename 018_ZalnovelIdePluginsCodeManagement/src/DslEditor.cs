/*
 * Presents DSL source files in the IDE as one code editor page with a toolbar of save, reload,
 * publish, search, print and locate actions. Text-level work goes to the embedded DslCodeEditor;
 * reloading uses the base DocumentEditor and save-all uses the IDE controller. Publishing first
 * writes the editor to disk, then hands the file name to the plug-in's DSL upload.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.WorkspaceManagement;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class DslEditor : DocumentEditor
	{
		private readonly Button FSaveButton;
		/// <summary>
		/// Sole editor page; loading, saving, searching, printing and error navigation all act on
		/// it.
		/// </summary>
		private readonly DslCodeEditor FCodeEditor = new DslCodeEditor();

		public DslEditor(IIdeController controller)
			: base(controller, true)
		{
			AddEditorPage(FCodeEditor);

			FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
			// Disabled until the base class reports a change through OnModificationStateChanged.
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
			// Saving before UploadDsl means the published file matches what is on screen,
			// including unsaved edits.
			FCodeEditor.SaveToFile();
			PlugIn.Instance.UploadDsl(FileName);
		}

		protected void LocateInTreeClick(object sender, RoutedEventArgs e)
		{
			WorkspaceManagement.PlugIn.Instance.BringIntoView(FileName);
		}

		protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
		{
			FController.SaveAll();
		}

		protected override void OnModificationStateChanged()
		{
			// Mirrors IsChanged each time the base class signals a change of modification state.
			FSaveButton.IsEnabled = IsChanged;
		}

		protected override void OnErrorLogItemSelected( ErrorLogItem item )
		{
			FCodeEditor.Locate(item.Line - 1, item.Column);
		}
	}
}
