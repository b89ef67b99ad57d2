using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement
{
    public partial class CheckListViewer
    {
        /// <summary>
        /// Hands the quick fixes of the validation pass to FFixes. A listener of its own, because
        /// the pass switches the stream's FileName from file to file and the viewer's FileName must
        /// stay the checklist.
        /// </summary>
        private IMetaTextLoggingStream FFixesListener => new FixesListener(this);

        private class FixesListener : IMetaTextLoggingStream
        {
            private readonly CheckListViewer FOwner;

            public FixesListener(CheckListViewer owner)
            {
                FOwner = owner;
            }

            public string FileName { get; set; }

            public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
            {
                FOwner.RegisterQuickFix(FileName, node.Index, quickFix);
            }

            public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
            {
                FOwner.RegisterQuickFix(FileName, line, quickFix);
            }

            public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
            {
                FOwner.RegisterQuickFix(FileName, 0, quickFix);
            }

            public void RegisterMarker(int line, string message)
            {
            }

            public void RegisterRegion(int line, string message)
            {
            }
        }
    }
}
