/*
 * Replaces the block at Line with the "?event" construct. Refactor.SelectBlocks finds where a
 * single block starting at Line ends, and the text from Line's indentation up to that point
 * becomes "?event".
 */
using System;
using System.Linq;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  public class UseEventQuickFix : QuickFix
  {
    public UseEventQuickFix(MetaTextLine line) : base("Использовать конструкцию ?event", line) { }

    public override void Run(ITextDocumentController controller)
    {
      var pos = Refactor.SelectBlocks(controller.Lines, Line, 1);
      controller.ReplaceText(Line.IdentSize, Line.Index, pos.Column, pos.Line, "?event");
    }
  }
}
