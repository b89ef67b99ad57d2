/*
 * Removes a Verify section that has exactly one child. The child's subtree loses four spaces of
 * indentation, and lines from Line.Index to Line.Index + 3 are removed.
 */
using System;
using System.Linq;
using Zalnovel.Refactoring;
using Zalnovel.Model;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class RemoveVerifyQuickFix : QuickFix
  {
    public RemoveVerifyQuickFix(MetaTextLine line) : base("Убрать секцию Verify", line) { }

    public override void Run(ITextDocumentController controller) {
            Run((IMetaTextDocumentController)controller
                );
        }

        private void Run(IMetaTextDocumentController controller)
    {
      // With zero or several children, the document is left unchanged.
      if (Line.Nodes.Count == 1) {
        controller.ReduceIndent(Line.Nodes[0], 4);
        controller.RemoveLines(Line.Index, Line.Index + 3);
      }
    }
  }
}
