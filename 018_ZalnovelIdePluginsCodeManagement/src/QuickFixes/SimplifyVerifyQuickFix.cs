/*
 * Simplifies a Verify section with exactly one child. The child's subtree loses four spaces of
 * indentation, and lines from Line.Index to Line.Index + 2 are removed, one line fewer than the
 * Verify-removal fix.
 */
using System;
using System.Linq;
using Zalnovel.Refactoring;
using Zalnovel.Model;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class SimplifyVerifyQuickFix : QuickFix
  {
    public SimplifyVerifyQuickFix(MetaTextLine line) : base("Упростить секцию Verify", line) { }

    public override void Run(ITextDocumentController controller) {
            Run((IMetaTextDocumentController)controller
                );
        }

        private void Run(IMetaTextDocumentController controller)
    {
      // Any other child count leaves the document unchanged.
      if (Line.Nodes.Count == 1) {
        controller.ReduceIndent(Line.Nodes[0], 4);
        controller.RemoveLines(Line.Index, Line.Index + 2);
      }
    }
  }
}
