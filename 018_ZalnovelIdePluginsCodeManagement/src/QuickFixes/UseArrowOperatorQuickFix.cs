/*
 * Switches to the "->" operator. The text from Line's divider through the divider of its SetTo
 * child becomes " : ->", which folds the SetTo line into Line.
 */
using System;
using System.Linq;

using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class UseArrowOperatorQuickFix : QuickFix
  {
    public UseArrowOperatorQuickFix(MetaTextLine line) : base("Переключить на оператор ->", line) { }

    public override void Run(ITextDocumentController controller)
    {
      var setTo = Line.QueryNode("SetTo");
      // Without a SetTo child, nothing changes.
      if (setTo != null)
      {
        controller.ReplaceText(Line.DividerPosition, Line.Index, setTo.DividerPosition + 1, setTo.Index, " : ->");
      }
    }
  }
}
