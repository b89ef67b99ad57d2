/*
 * Rewrites a block into the Invoke construct. Run replaces Line's key with "Invoke" and turns the
 * Receive child plus the line two rows below it into a single "Await : " line. It then shifts the
 * nested lines four spaces left with ReduceShift.
 */
using System;
using System.Linq;
using Zalnovel.Model;
using Zalnovel.Refactoring;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class UseInvokeQuickFix : QuickFix
  {
    public UseInvokeQuickFix(MetaTextLine line) : base("Использовать конструкцию Invoke", line) { }

    public override void Run(ITextDocumentController controller)
    {
      Run((IMetaTextDocumentController)controller
        );
    }

    private void Run(IMetaTextDocumentController controller)
    {
      // The span covers only the key's characters after the indentation. With indent 4 and a
      // 4-character key, columns 4 to 8 are replaced.
      controller.ReplaceText(Line.IdentSize, Line.Index, Line.Key.Length + Line.IdentSize, Line.Index, "Invoke");
      var rcv = Line.QueryNode("Receive");
      var indx = rcv.Index;
      // When the line two rows below exists, the span ends at that line's indentation; otherwise
      // it ends at column 0.
      if (controller.DocumentLines[indx + 2] != null)
        controller.ReplaceText(rcv.IdentSize, indx, controller.DocumentLines[indx + 2].IdentSize, indx + 2, "Await : ");
      else
        controller.ReplaceText(rcv.IdentSize, indx, 0, indx + 2, "Await : ");
      if (controller.DocumentLines[indx + 2] != null)
      {
        foreach (var item in controller.DocumentLines[indx + 2].Nodes)
        {
          var line1 = item;
          ReduceShift(controller, line1, 4);
        }
      }
      // Children of the Receive's first child are shifted, except the one at indx + 2, which the
      // Await replacement already joined.
      foreach (var item in rcv.Nodes[0].Nodes)
      {
        var line1 = item;
        if (line1.Index == indx + 2) continue;
        ReduceShift(controller, line1, 4);
      }
    }

    /// <summary>
    /// Clears p characters just before j's text on row j.Index - 2, because the Await replacement
    /// joined three rows into one. An indentation of 8 with p = 4 clears columns 4 to 8. The same
    /// is applied to every descendant.
    /// </summary>
    private static void ReduceShift(ITextDocumentController controller, MetaTextLine j, int p)
    {
      controller.ReplaceText(j.IdentSize - p, j.Index - 2, j.IdentSize, j.Index - 2, "");
      foreach (var item in j.Nodes)
        ReduceShift(controller, item, p);
    }
  }
}
