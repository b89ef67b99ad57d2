using System.Collections.Generic;
using System.IO;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProductManagement
{
    /// <summary>
    /// Opens the coverage analyser for a product (goal) folder of the workspace tree.
    /// </summary>
    public class PlugIn : IIdePlugIn, IIdeEditorFactory
    {
        public string Name { get { return "Анализатор покрытия"; } }

        public string Copyright { get { return string.Empty; } }

        public string Version { get { return string.Empty; } }

        public IEnumerable<string> Dependencies { get { return new List<string>(); } }

        public void Load(IIdeController controller, ILoggingStream log)
        {
            controller.RegisterEditingHandler("product", this);
        }

        /// <summary>
        /// The workspace item is the product folder; its product.requirements is the file edited.
        /// </summary>
        public IIdeEditor Edit(IIdeController controller, string fileName)
        {
            return EditorFactory<CoverageEditor>.Instance.Edit(controller, Path.Combine(fileName, "product.requirements"));
        }

        public void Unload() { }

        public MetaTextLine QueryChangesLog() { return null; }

        public string QuerySplashImage() { return string.Empty; }

        public MetaTextLine QuerySettingsDescriptor() { return null; }
    }
}
