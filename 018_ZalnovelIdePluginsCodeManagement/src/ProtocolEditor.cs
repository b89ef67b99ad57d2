/*
 * Edits a protocol document as text in a ProtocolCodeEditor hosted as a DocumentEditor page, with
 * a toolbar to save, reload, search, print and start protocol work. Every button that hands the
 * file to other code first saves the editor to disk, so later steps read the current text. Upload
 * goes through the static PlugIn queue, while generate and compile run through the inherited Run.
 * Update and commit go to the ProjectMetaData plugin with the file's directory.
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

    public class ProtocolEditor : DocumentEditor
    {
        /// <summary>
        /// Kept so OnModificationStateChanged can toggle it; disabled at construction until the
        /// document reports a change.
        /// </summary>
        private readonly Button FSaveButton;

        /// <summary>
        /// Created by the field initializer, so it exists before the constructor adds it as the
        /// editor page.
        /// </summary>
        private readonly ProtocolCodeEditor FCodeEditor = new ProtocolCodeEditor();

        public ProtocolEditor(IIdeController controller)
            : base(controller, true)
        {
            // Buttons appear in the order they are added, with AddSeparator placing dividers
            // between groups.
            this.AddEditorPage(this.FCodeEditor);
            this.FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
            FSaveButton.IsEnabled = false;
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", SaveAllDocumentsClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png", "Опубликовать", UploadClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/convert.png", "Генерировать заголовочный файл", GenerateProtocolClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/compile.png", "Компилировать", CompileProtocolClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/build.png", "Компилировать и опубликовать в релиз", CompileAndPublishProtocolClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", FindAndReplaceClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/update.png", "Скачать обновление", UpdateClick);
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/commit.png", "Опубликовать изменения", CommitClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);
            this.AddSeparator();
            this.AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/locate.png", "Найти в дереве", LocateInTreeClick);
        }

        /// <summary>
        /// Loading is delegated entirely to the code editor, with the encoding passed through
        /// unchanged.
        /// </summary>
        protected override void LoadFile(string name, System.Text.Encoding encoding)
        {
            FCodeEditor.LoadFile(name, encoding);
        }

        protected void SaveDocumentClick(object sender, RoutedEventArgs e)
        {
            // Saving writes the code editor's text; the Save button's state then follows
            // OnModificationStateChanged.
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
            // Saves before queueing, so the upload reads the text on screen rather than the last
            // saved copy.
            this.FCodeEditor.SaveToFile();
            PlugIn.Instance.UploadProtocol(this.FileName);
        }

        protected void LocateInTreeClick(object sender, RoutedEventArgs e)
        {
            // Asks the workspace plugin to reveal this file in its tree.
            WorkspaceManagement.PlugIn.Instance.BringIntoView(this.FileName);
        }

        /// <summary>
        /// Uses the inherited Run rather than PlugIn.GenerateProtocolClick, which would queue the
        /// same action on the controller.
        /// </summary>
        private void GenerateProtocolClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.SaveToFile();
            this.Run(new GenerateHeaderAction(this.FileName, FController));
        }

        private void CompileProtocolClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.SaveToFile();
            this.Run(new CompileProtocolAction(this.FileName, FController));
        }

        private void CompileAndPublishProtocolClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.SaveToFile();
            // Compile-and-copy is a separate action from plain compile, also run after saving.
            this.Run(new CompileAndCopyProtocolAction(this.FileName, FController));
        }

        protected void UpdateClick(object sender, RoutedEventArgs e)
        {
            this.FCodeEditor.SaveToFile();
            // Update and Commit act on the file's directory, not on the single file.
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

        /// <summary>
        /// Keeps the Save button enabled only while IsChanged is true.
        /// </summary>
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
