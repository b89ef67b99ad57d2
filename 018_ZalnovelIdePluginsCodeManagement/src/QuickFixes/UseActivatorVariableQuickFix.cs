/*
 * Replaces a variable bound with "->" by a member of ?activator. The variable is renamed
 * throughout the line's grandparent block, and the binding line is then removed.
 */
using System;
using System.Linq;
using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class UseActivatorVariableQuickFix : QuickFix
  {
    public UseActivatorVariableQuickFix(MetaTextLine line) : base("Использовать переменную ?activator", line)
    {

    }

    public override void Run(ITextDocumentController controller)
    {
      var varName = Line.Key;
      var newName = "?activator." + varName;
      var value = Line.KeyValue;
      // Only values that start with "->" are handled. For key "Id" with value "-> x", every "x"
      // becomes "?activator.Id" and the binding line is deleted.
      if (value.StartsWith("->"))
      {
        value = value.Substring(2).Trim();
        RenameVariableRefactoring(controller, Line.Parent.Parent, value, newName);
        controller.RemoveLines(Line.Index, Line.Index + 1);
      }
    }

    /// <summary>
    /// Rewrites the block line and then each descendant recursively. The replacement is plain text,
    /// so any other text containing the old name's characters changes as well.
    /// </summary>
    private static void RenameVariableRefactoring(ITextDocumentController controller, MetaTextLine block, string oldVar, string newVar)
    {
      var txt = block.Value;
      controller.ReplaceText(0, block.Index, txt.Length, block.Index, txt.Replace(oldVar, newVar));
      foreach (var item in block.Nodes)
      {
        RenameVariableRefactoring(controller, item, oldVar, newVar);
      }
    }
  }
}
