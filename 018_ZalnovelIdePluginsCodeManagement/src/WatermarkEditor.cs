/*
 * Wraps watermark files in an IDE document editor with one WatermarkCodeEditor page and a toolbar
 * for save, save-all, reload, publish, find, replace, print and locate. Handlers forward to the
 * embedded editor, the base class, the controller or plug-in singletons, and publishing writes the
 * file before uploading it.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.WorkspaceManagement;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class WatermarkEditor : DocumentEditor
	{
		private readonly Button FSaveButton;
		/// <summary>
		/// Receives the loaded text and runs its own highlighting and validation; this class only
		/// drives it.
		/// </summary>
		private readonly WatermarkCodeEditor FCodeEditor = new WatermarkCodeEditor();

		public WatermarkEditor(IIdeController controller)
			: base(controller, true)
		{
			AddEditorPage(FCodeEditor);

			FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
			// Enabled later only while IsChanged is true.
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
			FCodeEditor.SaveToFile();
			// Runs after SaveToFile, so the file passed by name already contains the latest edits.
			PlugIn.Instance.UploadWatermark(FileName);
		}

		protected void LocateInTreeClick(object sender, RoutedEventArgs e)
		{
			WorkspaceManagement.PlugIn.Instance.BringIntoView(FileName);
		}

		protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
		{
			// Saves all documents through the controller, not just this one.
			FController.SaveAll();
		}

		protected override void OnModificationStateChanged()
		{
			// Called by the base class on each modification-state change; the button simply
			// mirrors IsChanged.
			FSaveButton.IsEnabled = IsChanged;
		}

		protected override void OnErrorLogItemSelected( ErrorLogItem item )
		{
			FCodeEditor.Locate(item.Line - 1, item.Column);
		}
	}
}
