/*
 * Corrects a count value by setting the line's value to the number of its child nodes, formatted
 * with the invariant culture. Three children give "3".
 */
using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class ElementsCountQuickFix : MetaTextValueQuickFix
  {
    public ElementsCountQuickFix(MetaTextLine line) : base("Исправить значение", line) { }

    public override void Run(ITextDocumentController controller)
    {
      var c = Line.Nodes.Count;
      ChangeValueTo(controller, Line, c.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
  }
}
