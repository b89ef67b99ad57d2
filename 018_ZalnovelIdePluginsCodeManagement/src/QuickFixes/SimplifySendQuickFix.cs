/*
 * Converts a Send block with exactly two children to the one-line "Send : value" form, taking the
 * value from the first child's value.
 */
using System;
using System.Linq;
using Zalnovel.Refactoring;
using Zalnovel.Model;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class SimplifySendQuickFix : QuickFix
  {
    public SimplifySendQuickFix(MetaTextLine line) : base("Перейти к упрощенному синтаксису инструкции Send", line) { }

    public override void Run(ITextDocumentController controller) {
            Run((IMetaTextDocumentController)controller
                );
        }

        private void Run(IMetaTextDocumentController controller)
    {
      // Any other child count leaves the document unchanged.
      if (Line.Nodes.Count == 2) {
        var ident = new string('\u0020', Line.IdentSize);
        ident = ident + "Send : " + Line.Nodes[0].KeyValue;
        controller.ReduceIndent(Line.Nodes[0], 2);
        // The replaced span runs from column 0 of the Send line to the end of the first child's
        // text on the next line, merging both lines. A first child "Msg : X" under a 2-space Send
        // gives "  Send : X".
        controller.ReplaceText(0, Line.Index, Line.Nodes[0].Value.Length, Line.Index + 1, ident);
      }
    }
  }
}
