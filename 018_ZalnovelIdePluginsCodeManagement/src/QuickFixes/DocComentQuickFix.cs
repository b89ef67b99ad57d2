/*
 * Adds a documentation comment by calling ProtocolCodeEditor.InsertDocumentation. When the
 * controller is not a ProtocolCodeEditor, Run does nothing.
 */
using Zalnovel.Core;
using Zalnovel.Ide.Core;
using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class DocComentQuickFix : QuickFix
  {
    public DocComentQuickFix(MetaTextLine line) : base("Добавить документирующий комментарий", line)
    {
    }

    public override void Run(ITextDocumentController controller)
    {
      var codeEditor = controller as ProtocolCodeEditor;
      if (codeEditor != null) codeEditor.InsertDocumentation();
    }
  }
}
