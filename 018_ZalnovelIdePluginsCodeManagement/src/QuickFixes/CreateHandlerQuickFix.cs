/*
 * Appends a skeleton definition for a named handler at the end of the document. Run casts the
 * controller to IMetaTextDocumentController and inserts a separator line after the last line. It
 * then adds a comment naming the handler, the handler name, a Verify section with a "01 : *" entry
 * and an indented empty line where the body goes.
 */
using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Refactoring;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class CreateHandlerQuickFix : QuickFix
  {
    private readonly string FHandler;

    public CreateHandlerQuickFix(string handler, MetaTextLine line) : base("Определить обработчик " + handler, line)
    {
      FHandler = handler;
    }

    public override void Run(ITextDocumentController controller) {
            Run((IMetaTextDocumentController)controller
                );
        }

        private void Run(IMetaTextDocumentController controller)
    {
      controller.InsertLineAfter(controller.Lines.Count - 1, "  ;--------------------------------------------------------------------------");
      controller.InsertText("\n  ; Обработчик " + FHandler);
      controller.InsertText("\n  " + FHandler);
      controller.InsertText("\n    Verify");
      controller.InsertText("\n      01 : *");
      controller.InsertText("\n        ");
    }
  }
}
