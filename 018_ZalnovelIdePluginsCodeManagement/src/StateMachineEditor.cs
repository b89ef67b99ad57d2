/*
 * Builds the tabbed editor for a state machine file. A text code page and an image preview are
 * always present, and a graphical designer page is added when a .designer file sits next to the
 * loaded file. The toolbar routes saving, searching, printing and error navigation to the code
 * page. Publishing, import, update, commit and tree location go to plugin singletons, and where an
 * action works on the file on disk, the code text is saved first.
 */
using System.IO;
using System.Text;
using Zalnovel.Ide.Core;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Ide.Plugins.WorkspaceManagement;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class StateMachineEditor : DocumentEditor
    {
        private readonly Button FSaveButton;
        private readonly StateMachineCodeEditor FCodeEditor = new StateMachineCodeEditor();
        private readonly StateMachinePreview FPreview = new StateMachinePreview();
        private readonly StateMachineConstructor FConstructor = new StateMachineConstructor();

        public StateMachineEditor(IIdeController controller)
            : base(controller, true)
        {
            AddEditorPage(FCodeEditor);
            AddEditorPage(FPreview);
            FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
            // The save button starts disabled and is enabled only through
            // OnModificationStateChanged.
            FSaveButton.IsEnabled = false;
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", SaveAllDocumentsClick);
            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);
            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png", "Опубликовать", UploadClick);
            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/importmachine.png", "Регенерировать машину состояний по модели Visio", ImportStateMachineClick);
            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", FindAndReplaceClick);
            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);
            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/update.png", "Скачать обновление", UpdateClick);
            AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.CodeManagement;component/commit.png", "Опубликовать изменения", CommitClick);
            AddSeparator();
            AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/locate.png", "Найти в дереве", LocateInTreeClick);
        }

        protected override void LoadFile(string name, Encoding encoding)
        {
            // The preview and designer receive the file name after the text loads. The designer's
            // FileName is set before LoadFromFile because that method builds its paths from it.
            FCodeEditor.LoadFile(name, encoding);
            FPreview.FileName = name;
            if (File.Exists(name + ".designer"))
            {
                AddEditorPage(FConstructor);
                FConstructor.FileName = name;
                FConstructor.LoadFromFile();
            }
        }

        #region Обработка событий пользовательского интерфейса

        /// <summary>
        /// Событие обработки команды сохранения документа.
        /// </summary>
        protected void SaveDocumentClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
        }

        /// <summary>
        /// Событие обработки команды поиска фрагмента текста.
        /// </summary>
        protected void FindClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.Find();
        }

        /// <summary>
        /// Событие обработки команды поиска и замены фрагмента текста.
        /// </summary>
        protected void FindAndReplaceClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.FindAndReplace();
        }

        /// <summary>
        /// Событие обработки команды перезагрузки текущего документа.
        /// </summary>
        protected void ReloadDocumentClick(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Событие обработки команды печати текущего документа.
        /// </summary>
        protected void PrintClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.PrintDocument();
        }

        /// <summary>
        /// Saving first makes the published file match the editor text.
        /// </summary>
        protected void UploadClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
            PlugIn.Instance.UploadStateMachine(FileName);
        }

        protected void LocateInTreeClick(object sender, RoutedEventArgs e)
        {
            WorkspaceManagement.PlugIn.Instance.BringIntoView(FileName);
        }

        private void ImportStateMachineClick(object sender, RoutedEventArgs e)
        {
            // The preview image is cleared before the plugin regenerates the machine; it is shown
            // again only when the preview's FileName is set anew.
            FPreview.OnStartImport();
            PlugIn.Instance.ImportStateMachineClick(FileName);
        }

        protected void UpdateClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
            // Update and commit both act on the directory containing the file, after the current
            // text is saved.
            ProjectMetaData.PlugIn.Instance.Update(Path.GetDirectoryName(FileName));
        }

        protected void CommitClick(object sender, RoutedEventArgs e)
        {
            FCodeEditor.SaveToFile();
            ProjectMetaData.PlugIn.Instance.Commit(Path.GetDirectoryName(FileName));
        }

        /// <summary>
        /// Событие обработки команды сохранения всех документов.
        /// </summary>
        protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
        {
            // Saving goes through the controller for every open document, not just this one.
            FController.SaveAll();
        }

        #endregion

        #region Переопределение событий обработки логики редактирования

        protected override void OnModificationStateChanged()
        {
            // Keeps the save button in step with the document's modified state.
            FSaveButton.IsEnabled = IsChanged;
        }

        protected override void OnErrorLogItemSelected(ErrorLogItem item)
        {
            FCodeEditor.Locate(item.Line - 1, item.Column);
        }

        #endregion
    }
}
