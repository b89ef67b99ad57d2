/*
 * Edits a scheme document as text in a SchemeCodeEditor page, with a toolbar for saving,
 * reloading, upload, search, print, and update or commit through the ProjectMetaData plugin.
 * Unlike the protocol editor it has no generate or compile buttons. Its upload queues UploadScheme
 * on the static PlugIn instance. Every button that passes the file elsewhere saves the editor
 * first.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement
{
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using Zalnovel.Controls.FastColoredTextBox;
    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.CodeManagement.Actions;
    using Zalnovel.Ide.Plugins.ProjectMetaData;
    using Zalnovel.Ide.Plugins.WorkspaceManagement;

    public class SchemeEditor : DocumentEditor
    {
        /// <summary>
        /// Held so OnModificationStateChanged can enable it; disabled at construction.
        /// </summary>
        private readonly Button FSaveButton;

        /// <summary>
        /// Initialized with the field, before the constructor adds it as a page.
        /// </summary>
        private readonly SchemeCodeEditor FCodeEditor = new SchemeCodeEditor();

        public SchemeEditor(IIdeController controller)
            : base(controller, true)
        {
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
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/update.png", "Скачать обновление", UpdateClick);
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/commit.png", "Опубликовать изменения", CommitClick);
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
            // Saving first makes the queued upload see the text currently on screen.
            this.FCodeEditor.SaveToFile();

            // Goes through the static PlugIn, so this throws if the plugin was unloaded.
            PlugIn.Instance.UploadScheme(this.FileName);
        }

        protected void LocateInTreeClick(object sender, RoutedEventArgs e)
        {
            WorkspaceManagement.PlugIn.Instance.BringIntoView(this.FileName);
        }

        protected void UpdateClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.SaveToFile();
            // Update and Commit receive the containing directory, not the file path.
            ProjectMetaData.PlugIn.Instance.Update(Path.GetDirectoryName(this.FileName));
        }

        protected void CommitClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.SaveToFile();
            ProjectMetaData.PlugIn.Instance.Commit(Path.GetDirectoryName(this.FileName));
        }
        
        protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
        {
            this.FController.SaveAll();
        }

        protected override void OnModificationStateChanged()
        {
            // Save stays enabled only while the document has unsaved changes.
            FSaveButton.IsEnabled = IsChanged;
        }

        protected override void OnErrorLogItemSelected(ErrorLogItem item)
        {
            FCodeEditor.Locate(item.Line - 1, item.Column);
        }
    }
}
