/*
 * Offers a quick fix with a fixed title for one line; running it makes no edit to the document.
 */
using Zalnovel.Refactoring;
using Zalnovel.Model;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class UseInvokeExQuickFix : QuickFix
  {
    public UseInvokeExQuickFix(MetaTextLine line) : base("Использовать переменную ?event", line) { }

    public override void Run(ITextDocumentController controller) {
    }
  }
}
