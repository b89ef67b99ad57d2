/*
 * Quick fix that sets a MetaTextLine's value to a string fixed at construction, while the base
 * class keeps the fix's name and target line.
 */
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
    class ChangeKeyValueQuickFix : MetaTextValueQuickFix
    {
        readonly string FValue;

        public ChangeKeyValueQuickFix(
            string name,
            string value,
            MetaTextLine line)
            : base(name, line)
        {
            FValue = value;
        }

        public override void Run(ITextDocumentController controller)
        {
            ChangeValueTo(controller,
                          Line,
                          FValue);
        }
    }
}
