/*
 * Hosts one code editor page for data format specification files inside the IDE's document editor
 * frame and wires a toolbar to it. Loading, saving, search and printing go to the embedded
 * DataFormatSpecificationCodeEditor, while reload uses the base class and save-all uses the IDE
 * controller. Publishing saves the text first and then passes the file name to the plug-in
 * singleton. The tree button asks the workspace plug-in to reveal the same file.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.WorkspaceManagement;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class DataFormatSpecificationEditor : DocumentEditor
	{
		private readonly Button FSaveButton;
		/// <summary>
		/// Owns the text shown in the one editor page; every file operation in this class goes
		/// through it.
		/// </summary>
		private readonly DataFormatSpecificationCodeEditor FCodeEditor = new DataFormatSpecificationCodeEditor();

		public DataFormatSpecificationEditor(IIdeController controller)
			: base(controller, true)
		{
			AddEditorPage(FCodeEditor);

			FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
			// Starts disabled; OnModificationStateChanged later keeps it in step with IsChanged.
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
			// Written to disk before publishing so the file named by FileName holds the current
			// editor text when it is handed over.
			FCodeEditor.SaveToFile();
			PlugIn.Instance.UploadDataFormatSpecification( FileName );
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
			FSaveButton.IsEnabled = IsChanged;
		}

		protected override void OnErrorLogItemSelected( ErrorLogItem item )
		{
			FCodeEditor.Locate(item.Line - 1, item.Column);
		}
	}
}
