/*
 * Converts a block into an "Await : ..." line. Run first moves each child of Line four spaces
 * left. It then replaces the text from Line's indentation to the end of the line two rows below
 * with "Await : " followed by that line's trimmed text, joining three lines into one.
 */
using System;
using Zalnovel.Refactoring;
using Zalnovel.Model;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
    class UseAwaitQuickFix : QuickFix
    {
        public UseAwaitQuickFix(MetaTextLine line) : base("Использовать конструкцию Await", line) { }

        public override void Run(ITextDocumentController controller)
        {
            Run((IMetaTextDocumentController)controller
              );
        }

        private void Run(IMetaTextDocumentController controller)
        {
            var start = Line.Index;
            foreach (var item in Line.Nodes)
                controller.ReduceIndent(item, 4);
            controller.ReplaceText(Line.IdentSize, start, controller.DocumentLines[start + 2].Length,
              start + 2, "Await : " + controller.DocumentLines[start + 2].Value.TrimStart());
        }
    }
}
