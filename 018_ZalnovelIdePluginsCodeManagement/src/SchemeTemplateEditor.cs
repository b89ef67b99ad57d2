/*
 * Edits a scheme template as text in a SchemeTemplateCodeEditor page. The toolbar offers save,
 * save all, reload, upload, search, print and locate in tree, with no update or commit buttons.
 * Upload saves first and then queues UploadSchemeTemplate on the static PlugIn instance.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement
{
    using System.Windows;
    using System.Windows.Controls;
    using Zalnovel.Controls.FastColoredTextBox;
    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.CodeManagement.Actions;
    using Zalnovel.Ide.Plugins.ProjectMetaData;
    using Zalnovel.Ide.Plugins.WorkspaceManagement;

    public class SchemeTemplateEditor : DocumentEditor
    {
        /// <summary>
        /// Held so OnModificationStateChanged can enable it; disabled at construction.
        /// </summary>
        private readonly Button FSaveButton;

        private readonly SchemeTemplateCodeEditor FCodeEditor = new SchemeTemplateCodeEditor();

        public SchemeTemplateEditor(IIdeController controller)
            : base(controller, true)
        {
            // The page must be added before the buttons that act on FCodeEditor can be used.
            this.AddEditorPage(this.FCodeEditor);
            this.FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
            FSaveButton.IsEnabled = false;
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", SaveAllDocumentsClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png", "Опубликовать", UploadClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", FindAndReplaceClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/locate.png", "Найти в дереве", LocateInTreeClick);
        }

        protected override void LoadFile(string name, System.Text.Encoding encoding)
        {
            // Delegates loading to the code editor with the given encoding.
            FCodeEditor.LoadFile(name, encoding);
        }

        protected void SaveDocumentClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
        }

        protected void FindClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.Find();
        }

        protected void FindAndReplaceClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.FindAndReplace();
        }

        protected void ReloadDocumentClick(object sender, RoutedEventArgs e)
        {
            this.Reload();
        }

        protected void PrintClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.PrintDocument();
        }

        protected void UploadClick(object sender, RoutedEventArgs e)
        {
            // Writes the editor text to disk before the upload is queued, so the action reads the
            // current content.
            this.FCodeEditor.SaveToFile();

            PlugIn.Instance.UploadSchemeTemplate(this.FileName);
        }

        protected void LocateInTreeClick(object sender, RoutedEventArgs e)
        {
            // Asks the workspace plugin to reveal this file in its tree.
            WorkspaceManagement.PlugIn.Instance.BringIntoView(this.FileName);
        }

        protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
        {
            // Saves every open document through the controller, not just this one.
            this.FController.SaveAll();
        }

        protected override void OnModificationStateChanged()
        {
            // Save stays enabled only while IsChanged is true.
            FSaveButton.IsEnabled = IsChanged;
        }

        protected override void OnErrorLogItemSelected(ErrorLogItem item)
        {
            FCodeEditor.Locate(item.Line - 1, item.Column);
        }
    }
}
