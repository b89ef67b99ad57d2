/*
 * Removes a section absorbed by another block, using the same scan as handler removal: the header
 * plus every following line indented deeper.
 */
using System;
using System.Linq;
using Zalnovel.Refactoring;
using Zalnovel.Model;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class RemoveRedundantSectionQuickFix : QuickFix
  {
    public RemoveRedundantSectionQuickFix(MetaTextLine line) : base("Устранить поглощаемый блок", line) { }

    public override void Run(ITextDocumentController controller) {
            Run((IMetaTextDocumentController)controller
                );
        }

        private void Run(IMetaTextDocumentController controller)
    {
      var start = Line.Index;
      var hdrLine = controller.DocumentLines[start];
      // end is advanced to the first line whose indentation is not greater than the header's.
      var end = start + 1;
      var l = controller.DocumentLines.Count;
      while (end < l && controller.DocumentLines[end].IdentSize > hdrLine.IdentSize) end++;
      // The section is removed only when a line at the header's depth or shallower follows it. A
      // block running to the end of the document is left in place.
      if (end < l) {
        controller.RemoveLines(hdrLine.Index, end);
      }
    }
  }
}
