/*
 * Rewrites a namespace line's value into dotted form, turning every "::" into ".", so "A::B"
 * becomes "A.B".
 */
using System;
using Zalnovel.Core;
using Zalnovel.Model;
using Zalnovel.Refactoring;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  public class NamespaceNameQuickFix : QuickFix
  {
    public NamespaceNameQuickFix(MetaTextLine line) : base("Исправить имя пространства имен", line)
    {
    }

    public override void Run(ITextDocumentController controller)
    {
      var dp = Line.Index;
      // The replaced span runs from the divider to the end of the line, without trailing
      // whitespace, and becomes ": " followed by the new name.
      var len = Line.Value.TrimEnd().Length;
      var p = Line.KeyValue.Replace("::", ".");
      controller.ReplaceText(Line.DividerPosition, dp, len,dp, ": " + p);
    }
  }
}
