/*
 * Offers the "use the oneof operator" quick fix for one line; running it makes no edit to the
 * document.
 */
using Zalnovel.Refactoring;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class UseOneOfQuickFix : QuickFix
  {
    public UseOneOfQuickFix(MetaTextLine line) : base("Перевести на использование оператора oneof", line) { }

    public override void Run(ITextDocumentController controller)
    {
    }
  }
}
