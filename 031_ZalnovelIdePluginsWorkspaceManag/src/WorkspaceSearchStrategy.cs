/*
 * Collects the workspace items whose text matches a search by walking the tree depth-first, with
 * LinkedContainer deciding each match. LinkedContainer must be assigned before Find is called.
 */
namespace Zalnovel.Ide.Plugins.WorkspaceManagement {

    using System.Collections.Generic;
    using System.Windows.Controls;

    using Zalnovel.Ide.Core;
    using Zalnovel.Ide.Plugins.ProjectMetaData;

    public class WorkspaceSearchStrategy : ISearchStrategy {

        private ISearchableContainer FLinkedContainer;

        public ISearchableContainer LinkedContainer {
            get => FLinkedContainer;
            set => FLinkedContainer = value;
        }

        public List<object> Find(IWorkspaceItem motherNode, string findNodeText, bool exactMatch) {
            var retVal = new List<object>();
            // Pre-order walk: a node is added before any of its matching descendants, so results
            // follow tree order.
            foreach (var i in motherNode.Nodes) {
                if (LinkedContainer.Match(i, exactMatch, findNodeText)) retVal.Add(i);
                retVal.AddRange(Find(i, findNodeText, exactMatch));
            }
            return retVal;
        }

        public List<object> Find(ItemCollection tree, string findNodeText, bool exactMatch) {
            var retVal = new List<object>();
            // The foreach casts each top-level item to IWorkspaceItem and throws
            // InvalidCastException for an item of any other type.
            foreach (IWorkspaceItem i in tree) {
                if (LinkedContainer.Match(i, exactMatch, findNodeText)) retVal.Add(i);
                retVal.AddRange(Find(i, findNodeText, exactMatch));
            }
            return retVal;
        }
    }

}
