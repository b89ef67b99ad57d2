/*
 * Deletes a handler block: the header line at Line.Index together with every following line
 * indented deeper than it.
 */
using System;
using System.Linq;
using Zalnovel.Model;
using Zalnovel.Refactoring;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class RemoveHandlerQuickFix : QuickFix
  {
    public RemoveHandlerQuickFix(string handler, MetaTextLine line) : base("Удалить обработчик " + handler, line) { }

    public override void Run(ITextDocumentController controller) {
            Run((IMetaTextDocumentController)controller
                );
        }

        private void Run(IMetaTextDocumentController controller)
    {
      var start = Line.Index;
      var hdrLine = controller.DocumentLines[start];
      // The scan stops at the first line not indented deeper than the header. For a 2-space header
      // followed by lines at 4, 4 and 2 spaces, end lands on the third of those lines.
      var end = start + 1;
      var cnt = controller.DocumentLines.Count;
      while (end < cnt && controller.DocumentLines[end].IdentSize > hdrLine.IdentSize) end++;
      // The block is removed even if it runs to the end of the document.
      controller.RemoveLines(hdrLine.Index, end);
    }
  }
}
