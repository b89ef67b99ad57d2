/*
 * Offers the "convert to parameter" quick fix for one line; running it makes no edit to the
 * document.
 */
using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class ConvertToArgumentQuickFix : QuickFix
  {
    public ConvertToArgumentQuickFix(MetaTextLine line) : base("Преобразовать в параметр", line) { }

    public override void Run(ITextDocumentController controller)
    {
    }
  }
}
