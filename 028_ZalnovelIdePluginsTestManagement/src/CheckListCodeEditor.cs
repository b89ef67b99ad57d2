/*
 * Text-editor page for a check list that hands its workspace root, file name and itself to a
 * connected viewer after each load, and checks the parsed document with a declarative validator.
 * Test generation and problem-fixing requests pass straight through to that viewer. ConnectViewer
 * must be called before any load or forwarded request, since FViewer is otherwise null.
 */
using Zalnovel.Ide.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement
{
   public class CheckListCodeEditor : TextEditorBase
   {
      #region private

      private CheckListViewer FViewer;

      private readonly CheckListValidator FValidator = new CheckListValidator();
      
      #endregion

      #region properties

      public string WorkspaceRoot { get; set; }

      #endregion

      #region methods
      
      public void ConnectViewer(CheckListViewer viewer)
      {
         FViewer = viewer;
      }

      protected override void AfterLoad()
      {
         base.AfterLoad();
         // Runs after the base handling, so the viewer is loaded from the same FileName this
         // editor now holds.
         FViewer.Load(WorkspaceRoot, FileName, this);
      }

      protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
      {
         // Set on the shared validator before each run, so its messages cite the current FileName.
         FValidator.FileName = FileName;
         FValidator.ValidateRoot(root, log);
      }

      internal void GenerateTestProcedures()
      {
         FViewer.GenerateTestProcedures();
      }

      internal void GenerateTestSceletons()
      {
         FViewer.GenerateTestSceletons();
      }

      internal void OpenProblemFilesAndFixThem()
      {
         FViewer.OpenProblemFilesAndFixThem();
      }

      internal void OpenProblemFiles(IIdeController controller)
      {
         FViewer.OpenProblemFiles(controller);
      }

      internal void OnQuickFixProblem(IIdeController controller)
      {
         FViewer.OnQuickFixProblem(controller);
      }

      #endregion
   }
}
