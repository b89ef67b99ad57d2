using System.Collections.Generic;
using System.Linq;
using Zalnovel.Docking.Layout;

namespace Zalnovel.Ide
{
    /// <summary>
    /// A tool panel and the perspectives it belongs to.
    /// </summary>
    internal class PanelInfo
    {
        private readonly string[] FPerspectives;

        public PanelInfo(LayoutAnchorable document, string[] perspectives)
        {
            Document = document;
            FPerspectives = perspectives;
        }

        public LayoutAnchorable Document { get; private set; }

        /// <summary>
        /// The panel is shown while at least one of its perspectives is active.
        /// </summary>
        public bool Filter(HashSet<string> activated)
        {
            return FPerspectives.Any(activated.Contains);
        }
    }
}
