/*
 * Document tab for a test case that pairs a code editor page with a viewer page. The viewer is
 * wired into the code editor, so each validation also refreshes the view. Toolbar buttons hand
 * saving, search and printing to the code editor, saving all to the controller, reloading to the
 * base class and publishing to the plugin. The save button is enabled only while the document has
 * unsaved changes.
 */
namespace Zalnovel.Ide.Plugins.TestManagement {
	using System.Windows;
	using System.Windows.Controls;
	using Zalnovel.Core;
	using Zalnovel.Ide.Common;
	using Zalnovel.Ide.Core;
	using Zalnovel.Ide.Plugins.ProjectMetaData;
	using Zalnovel.Model;
	using Zalnovel.Parsing;
	using Zalnovel.Platform;
	using Zalnovel.Ide.Plugins.WorkspaceManagement;

	public class TestCaseEditor : DocumentEditor
		{
		private readonly TestCaseCodeEditor FCodeEditor = new TestCaseCodeEditor();
		private readonly TestCaseViewer FViewer = new TestCaseViewer();
		private readonly Button FSaveButton;

		public TestCaseEditor(IIdeController controller) : base(controller, true) {
			AddEditorPage(FCodeEditor);
			// Linked before any file is loaded, so the first validation already has a viewer to
			// update.
			FCodeEditor.ConnectViewer(FViewer);
			AddEditorPage(FViewer);
			FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png","Сохранить", SaveDocumentClick);
			// A freshly opened document has no changes; OnModificationStateChanged turns the
			// button on and off from then on.
			FSaveButton.IsEnabled = false;
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png","Сохранить все", SaveAllDocumentsClick);
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png", "Опубликовать", UploadClick);
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить",
			          FindAndReplaceClick);
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);
			}

		protected override void LoadFile(string name, System.Text.Encoding encoding) {
			FCodeEditor.LoadFile(name, encoding);
			}

		protected void SaveDocumentClick(object sender, RoutedEventArgs e) {
			FCodeEditor.SaveToFile();
			}

		protected void FindClick(object sender, RoutedEventArgs e) {
			FCodeEditor.Find();
			}

		protected void FindAndReplaceClick(object sender, RoutedEventArgs e) {
			FCodeEditor.FindAndReplace();
			}

		protected void ReloadDocumentClick(object sender, RoutedEventArgs e) {
			Reload();
			}

		protected void PrintClick(object sender, RoutedEventArgs e) {
			FCodeEditor.PrintDocument();
			}

		protected void UploadClick(object sender, RoutedEventArgs e) {
			// Saving first makes the uploaded file match the editor text, including edits that
			// were not yet saved.
			FCodeEditor.SaveToFile();
			PlugIn.Instance.UploadTestCase(FileName);

			}

		protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e) {
			FController.SaveAll();
			}

		protected override void OnModificationStateChanged() {
			FSaveButton.IsEnabled = IsChanged;
			}

		protected override void OnErrorLogItemSelected(ErrorLogItem item) {
			FCodeEditor.Locate(item.Line - 1, item.Column);
			}
		}
	}
