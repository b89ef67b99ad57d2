/*
 * Provides the editor for handler files: one code editor page plus a toolbar for saving,
 * reloading, publishing, search, project update and commit, printing and tree navigation.
 * File-level actions go to the embedded HandlersCodeEditor. Update and commit act through the
 * project metadata plug-in on the folder that holds the file. Every action that sends the file
 * elsewhere first saves the editor so the disk copy is current.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.WorkspaceManagement;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class HandlersEditor : DocumentEditor
	{
		private readonly Button FSaveButton;
		/// <summary>
		/// The only page; its text is what save, upload, update and commit write out.
		/// </summary>
		private readonly HandlersCodeEditor FCodeEditor = new HandlersCodeEditor();

		public HandlersEditor(IIdeController controller)
			: base(controller, true)
		{
			AddEditorPage(FCodeEditor);

			FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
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

			// These two icons come from this plug-in's own assembly, unlike the rest, which come
			// from the core assembly.
			AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/update.png", "Скачать обновление", UpdateClick);
			AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/commit.png", "Опубликовать изменения", CommitClick);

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
			// Called after SaveToFile so the uploaded handlers match the editor.
			PlugIn.Instance.UploadHandlers(FileName);
		}

		protected void LocateInTreeClick(object sender, RoutedEventArgs e)
		{
			WorkspaceManagement.PlugIn.Instance.BringIntoView(FileName);
		}

		protected void UpdateClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.SaveToFile();
			// Works on the containing directory, not the file: for dir\handlers.utx the path
			// passed is dir. Saving first means local edits are on disk before the update runs.
			ProjectMetaData.PlugIn.Instance.Update(System.IO.Path.GetDirectoryName(FileName));
		}

		protected void CommitClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.SaveToFile();
			// Commits the same directory as Update, after saving so the current edits are part of
			// what is committed.
			ProjectMetaData.PlugIn.Instance.Commit(System.IO.Path.GetDirectoryName(FileName));
		}

		protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
		{
			FController.SaveAll();
		}

		protected override void OnModificationStateChanged()
		{
			FSaveButton.IsEnabled = IsChanged;
		}

		protected override void OnErrorLogItemSelected(ErrorLogItem item)
		{
			FCodeEditor.Locate(item.Line - 1, item.Column);
		}
	}
}
