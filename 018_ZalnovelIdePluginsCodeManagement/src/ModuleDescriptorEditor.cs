/*
 * Wraps a ModuleDescriptorCodeEditor in a document editor page with a toolbar for save, reload,
 * publish, update, commit, compile, search, print and locate commands. Each button handler
 * forwards to the code editor or to a plugin singleton, or runs an action object through Run.
 * Handlers that hand the file to another component (upload, update, commit, compile) save the
 * editor first, so they act on the current text. The save button's enabled state follows the
 * modification flag, and selecting an error log item moves the caret to the reported position.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.WorkspaceManagement;
using Path = System.IO.Path;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class ModuleDescriptorEditor : DocumentEditor
    {
        /// <summary>
        /// The single code editor page; every load, save, search and print operation goes through
        /// it.
        /// </summary>
        private readonly ModuleDescriptorCodeEditor FCodeEditor = new ModuleDescriptorCodeEditor();

        /// <summary>
        /// Kept as a field, unlike the other buttons, because its enabled state changes with the
        /// modification flag.
        /// </summary>
        private readonly Button FSaveButton;

        public ModuleDescriptorEditor(IIdeController controller) : base(controller, true)
        {
            AddEditorPage(FCodeEditor);

            FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
            // Starts disabled; OnModificationStateChanged enables it once the document reports
            // changes.
            FSaveButton.IsEnabled = false;
            
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", SaveAllDocumentsClick);

            AddSeparator();
            
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);

            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png", "Опубликовать", UploadClick);

            AddSeparator();

            AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/updatereferences.png", "Обновить зависимости", UpdateReferencesClick);
            
            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/compile.png", "Компилировать", CompileUnitClick);

            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/build.png", "Компилировать и опубликовать в релиз", CompileAndPublishUnitClick);

            AddSeparator();

            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", FindAndReplaceClick);

            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/update.png", "Скачать обновление", UpdateClick);
            AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/commit.png", "Опубликовать изменения", CommitClick);

            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);

            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/locate.png", "Найти в дереве", LocateInTreeClick);
        }

        protected override void LoadFile(string name, Encoding encoding)
        {
            // Loading is passed entirely to the code editor with the given encoding.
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
            // Reload comes from the base class rather than from the code editor.
            Reload();
        }

        protected void PrintClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.PrintDocument();
        }

        /// <summary>
        /// Saves before uploading, so the published descriptor matches what the editor shows.
        /// </summary>
        protected void UploadClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
            PlugIn.Instance.UploadModuleDescriptor(FileName);
        }

        protected void UpdateClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
            // Update and commit operate on the directory that holds the descriptor, not on the
            // file itself; for example, a/b/unit.txt gives a/b.
            ProjectMetaData.PlugIn.Instance.Update(Path.GetDirectoryName(FileName));
        }

        protected void CommitClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
            ProjectMetaData.PlugIn.Instance.Commit(Path.GetDirectoryName(FileName));
        }

        protected void LocateInTreeClick(object sender, RoutedEventArgs e)
        {
            WorkspaceManagement.PlugIn.Instance.BringIntoView(FileName);
        }

        /// <summary>
        /// Wraps the file path and the controller in an UpdateReferencesAction and hands it to the
        /// base class's Run.
        /// </summary>
        private void UpdateReferencesClick(string fileName)
        {
            Actions.UpdateReferencesAction action = new Actions.UpdateReferencesAction(fileName, FController);
            Run(action);
        }

        private void UpdateReferencesClick(object sender, RoutedEventArgs e)
        {
            UpdateReferencesClick(FileName);
        }

        /// <summary>
        /// Compile and compile-and-publish both save first, then run their action on FileName with
        /// the same controller.
        /// </summary>
        private void CompileUnitClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
            Actions.CompileAction action = new Actions.CompileAction(FileName, FController);
            Run(action);
        }

        private void CompileAndPublishUnitClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
            Actions.CompileAndCopyAction action = new Actions.CompileAndCopyAction(FileName, FController);
            Run(action);
        }

        protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
        {
            // Saving all is passed to the IDE controller rather than to this editor's code editor.
            FController.SaveAll();
        }

        protected override void OnModificationStateChanged()
        {
            // Keeps the save button in step with IsChanged: enabled after edits, and disabled
            // again once the document counts as unchanged.
            FSaveButton.IsEnabled = IsChanged;
        }

        protected override void OnErrorLogItemSelected(ErrorLogItem item)
        {
            FCodeEditor.Locate(item.Line - 1, item.Column);
        }
    }
}
