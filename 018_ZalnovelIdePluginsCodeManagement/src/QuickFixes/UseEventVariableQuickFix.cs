/*
 * Replaces a variable bound with "->" by a member of ?event. The variable is renamed throughout
 * the line's grandparent block, except inside Receive blocks, and the binding line is then
 * removed.
 */
using System;
using System.Linq;
using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class UseEventVariableQuickFix : QuickFix
  {
    public UseEventVariableQuickFix(MetaTextLine line) : base("Использовать переменную ?event", line) { }

    public override void Run(ITextDocumentController controller)
    {
      var line = Line;
      var varName = line.Key;
      var newName = "?event." + varName;
      var value = line.KeyValue;
      // Only values that start with "->" are handled. For key "Id" with value "-> x", each "x"
      // becomes "?event.Id" and the binding line is deleted.
      if (value.StartsWith("->"))
      {
        value = value.Substring(2).Trim();
        RenameLocalVariableRefactoring(controller, line.Parent.Parent, value, newName);
        controller.RemoveLines(line.Index, line.Index + 1);
      }
    }

    private static void RenameLocalVariableRefactoring(ITextDocumentController controller, MetaTextLine block, string oldVar, string newVar)
    {
      // Recursion stops at a node keyed "Receive", so that node and everything below it keep the
      // old name. Elsewhere the replacement is plain text.
      if (block.Key == "Receive") return;
      var txt = block.Value;
      controller.ReplaceText(0, block.Index, txt.Length, block.Index, txt.Replace(oldVar, newVar));
      foreach (var item in block.Nodes)
      {
        RenameLocalVariableRefactoring(controller, item, oldVar, newVar);
      }
    }
  }
}
