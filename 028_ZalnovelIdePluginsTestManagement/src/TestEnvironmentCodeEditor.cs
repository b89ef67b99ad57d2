/*
 * Text editor for test environment documents that hands validation to a single
 * TestEnvironmentValidator kept for the editor's lifetime. Each ValidateDocument call copies the
 * editor's FileName into that validator, then validates the root line.
 */
using Zalnovel.Ide.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement
{
    public class TestEnvironmentCodeEditor : TextEditorBase
    {
        readonly TestEnvironmentValidator FValidator = new TestEnvironmentValidator();

        public TestEnvironmentCodeEditor()
        {
        }

        protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
        {
            // Set on every call because the validator object is reused, so otherwise it would keep
            // the previous FileName.
            FValidator.FileName = this.FileName;
            FValidator.ValidateRoot(root, log);
        }
    }
}
