using System.IO;
using System.Text;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ProductManagement
{
    /// <summary>
    /// Document editor that shows the test coverage of a product's requirements.
    /// </summary>
    public class CoverageEditor : DocumentEditor
    {
        private readonly TestsCoverageEditor FDesigner = new TestsCoverageEditor();

        public CoverageEditor(IIdeController controller)
            : base(controller)
        {
            AddEditorPage(FDesigner);
        }

        /// <summary>
        /// The goal is the file's Goal node or, as for the workspace tree, its folder's name; tests
        /// and requirements are read from the workspace's Products folder.
        /// </summary>
        protected override void LoadFile(string name, Encoding encoding)
        {
            var l = MetaTextParser.ParseFile(name, Terminator.Instance);
            var goal = l.QueryNode("Goal");
            FDesigner.Load(goal != null ? goal.KeyValue : Path.GetFileName(Path.GetDirectoryName(name)),
                           l.QueryNode("Requirements"), FController.QueryOption("Workspace") + "\\Products");
        }
    }
}
