/*
 * Converts a Send block with exactly one child to the one-line "Send : value" form. The child's
 * descendants lose two spaces of indentation through this class's own ReduceIndent, and the Send
 * line and its child are merged into one line.
 */
using System;
using System.Linq;
using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class UseShortSendSyntaxQuickFix : QuickFix
  {
    public UseShortSendSyntaxQuickFix(MetaTextLine line) : base("Перейти к упрощенному синтаксису инструкции Send", line) { }

    public override void Run(ITextDocumentController controller)
    {
      // Any other child count leaves the document unchanged.
      if (Line.Nodes.Count == 1)
      {
        var ident = new string('\u0020', Line.IdentSize);
        ident = ident + "Send : " + Line.Nodes[0].KeyValue;
        ReduceIndent(controller, Line.Nodes[0], 2);
        controller.ReplaceText(0, Line.Index, Line.Nodes[0].Value.Length, Line.Index + 1, ident);
      }
    }

    /// <summary>
    /// Replaces each descendant line of l, not l itself, with its text minus the first factor
    /// characters, recursively. With factor 2, "      X : 1" becomes "    X : 1".
    /// </summary>
    private static void ReduceIndent(ITextDocumentController controller, MetaTextLine l, int factor = 2)
    {
      foreach (var item in l.Nodes)
      {
        controller.ReplaceText(0, item.Index, item.Value.Length, item.Index, item.Value.Substring(factor));
        ReduceIndent(controller, item, factor);
      }
    }
  }
}
