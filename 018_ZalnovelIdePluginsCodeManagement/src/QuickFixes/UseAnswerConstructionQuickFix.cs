/*
 * Turns Line into the Answer construction by calling a four-argument ReplaceText overload with
 * Line's indentation, its text length, its index and the text "Answer".
 */
using System;
using System.Linq;
using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class UseAnswerConstructionQuickFix : QuickFix
  {
    public UseAnswerConstructionQuickFix(MetaTextLine line) : base("Использовать конструкцию Answer", line) { }

    public override void Run(ITextDocumentController controller)
    {
      controller.ReplaceText(Line.IdentSize, Line.Value.Length, Line.Index, "Answer");
    }
  }
}
