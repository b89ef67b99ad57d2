/*
 * Multi-page document editor for a check list, with a text page, a viewer page and a problems
 * page, and a toolbar whose buttons mostly delegate to the text page. The constructor wires them
 * together: the text page is linked to the viewer, the viewer to the problems list and to this
 * editor's message log, and the text page gets the "Workspace" option as its root. Loading,
 * saving, printing, searching and the quick-fix actions go through the text page, which passes
 * viewer-related requests on to the viewer. Selecting an error-log item jumps to the cited
 * position, either here or in another file opened through the workspace.
 */
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.WorkspaceManagement;
using System.IO;
using System.Text;
using System.Windows;

namespace Zalnovel.Ide.Plugins.TestManagement
{
   public class CheckListEditor : DocumentEditor
   {
      #region private

      private readonly CheckListCodeEditor FCodeEditor = new CheckListCodeEditor();

      private readonly CheckListViewer FViewer = new CheckListViewer();

      private readonly ProblemsViewer FProblems = new ProblemsViewer();

      private readonly System.Windows.Controls.Button FSaveButton;

      #endregion

      #region Constructors

      /// <summary>
      /// initializes a new instance of the Editor class.
      /// </summary>
      /// <param name="controller">controller.</param>
      public CheckListEditor(IIdeController controller)
         : base(controller, true)
      {
         AddEditorPage(FCodeEditor);

         // Connected right after the text page is added and before any file is loaded, because the
         // text page's after-load step calls into the viewer.
         FCodeEditor.ConnectViewer(FViewer);

         AddEditorPage(FViewer);

         FViewer.ConnectProblemsList(FProblems);
         FViewer.SetErrorLog(Messages);

         // Read once at construction and stored as a string; a later change of the Workspace
         // option does not reach this editor.
         FCodeEditor.WorkspaceRoot = controller.QueryOption("Workspace");

         AddEditorPage(FProblems);

         // Kept in a field so OnModificationStateChanged can toggle it; it starts disabled until
         // the modification state reports a change.
         FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
         FSaveButton.IsEnabled = false;
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", SaveAllDocumentsClick);
         AddSeparator();
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);
         AddSeparator();
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/generate.png", "Генерировать заготовки тестов", GenerateTestSceletonsClick);
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/genproc.png", "Генерировать стандартные процедуры", GenerateTestProceduresClick);
         AddSeparator();
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/validate.png", "Проверить", ValidateClick);
         AddSeparator();
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png", "Опубликовать", UploadClick);
         AddSeparator();
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", FindAndReplaceClick);
         AddSeparator();
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);
         AddSeparator();
         AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/locate.png", "Найти в дереве", LocateInTreeClick);

         // The viewer page, not the text page, is shown when the editor opens.
         ShowEditorPage(FViewer);
      }

      #endregion

      #region Methods overrides

      protected override void LoadFile(string name, Encoding encoding)
      {
         // Only the text page loads the file; its after-load step then loads the viewer with the
         // same file.
         FCodeEditor.LoadFile(name, encoding);
      }

      protected override void OnQuickFixAllProblems()
      {
         FCodeEditor.OpenProblemFilesAndFixThem();
      }

      protected override void OnOpenAllFilesWithProblem()
      {
         FCodeEditor.OpenProblemFiles(FController);
      }

      protected override void OnQuickFixProblem()
      {
         FCodeEditor.OnQuickFixProblem(FController);
      }

      #endregion

      #region Protected methods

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
         // Saves first so the upload of FileName picks up what is currently in the editor.
         FCodeEditor.SaveToFile();
         PlugIn.Instance.UploadCheckList(FileName);
      }

      protected void ValidateClick(object sender, RoutedEventArgs e)
      {
         // Validation runs through the problems page rather than directly on the text page.
         FProblems.Validate();
      }

      protected void GenerateTestSceletonsClick(object sender, RoutedEventArgs e)
      {
         FCodeEditor.GenerateTestSceletons();
      }

      protected void GenerateTestProceduresClick(object sender, RoutedEventArgs e)
      {
         FCodeEditor.GenerateTestProcedures();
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
         // Keeps the save button in step with whether there are unsaved changes.
         FSaveButton.IsEnabled = IsChanged;
      }

      #endregion

      #region overrides

      protected override void OnErrorLogItemSelected(ErrorLogItem item)
      {
         if (item.File == FileName)
            FCodeEditor.Locate(item.Line - 1, item.Column);
         else
         {
            // Items from other files open that file for editing; if no editor info comes back, the
            // selection is ignored.
            var info = WorkspaceData.ExecuteOpenForEditing(item.File);
            if (info != null)
            {
               info.Editor.Locate(item.Line - 1, item.Column);
            }
         }
      }

      protected override void OnLocate(int line, int column)
      {
         // Line and column reach the text page as given, without the minus-one adjustment used for
         // error-log items.
         FCodeEditor.Locate(line, column);
      }

      #endregion
   }
}
