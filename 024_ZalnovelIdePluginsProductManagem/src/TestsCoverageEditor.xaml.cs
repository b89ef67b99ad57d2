/*
 * A WPF editor view shows which requirements selected for a goal are covered by test cases.
 * UpdateDesigner reads the goal and the selected requirement ids from a settings node and passes
 * them to Load. Load keeps the test descriptors under TestCases whose tags contain the goal and
 * builds the requirements hierarchy from the Requirements directory. DrawRequirementsList then
 * fills the tree with group, requirement and test nodes. Most of the editor and logging interface
 * members are empty, because the view has no content of its own to save or validate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Model;
using System.IO;
using Zalnovel.Parsing;
using System.Linq;
using System.Collections;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.ProductManagement
{
	/// <summary>
	/// Interaction logic for TestsCoverageEditor.xaml
	/// </summary>
	public partial class TestsCoverageEditor : UserControl, IIdeEditorView, IMetaTextLoggingStream
	{
		public TestsCoverageEditor ()
		{
			this.InitializeComponent ();
            // The templates are looked up in the tree's resources, so this has to run after
            // InitializeComponent has built the control.
            FGroupTemplate = (DataTemplate)trTestCases.Resources["RqGroupTemplate"];
            FTestCaseTemplate = (DataTemplate)trTestCases.Resources["TestCaseTemplate"];
            FRequirementTemplate = (DataTemplate)trTestCases.Resources["RequirementTemplate"];
		}

        #region IIdeEditorView Members
        /// <summary>
        /// No editor is attached: the getter always returns null and the setter discards its value.
        /// </summary>
        public IIdeEditor Editor
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        String fileName;

        public String FileName
        {
          get { return fileName; }
          set { fileName = value; }
        }

        /// <summary>
        /// Load tests from directory and build UI representation
        /// </summary>
        public void Load(String target, MetaTextLine requirements, String r)
        {
            // The tree is emptied before the TestCases directory is checked, so a missing
            // directory leaves the tree empty.
            trTestCases.Items.Clear();
            var root = r + @"\TestCases";
            if (!Directory.Exists(root))
                return;
            var tests = new List<TestDescriptor>();
            foreach (var file in Directory.GetFiles (root, "*.utx"))
            {
                // Every .utx file in the directory is parsed. Only tests tagged with the goal take
                // part in the coverage lists.
                var t = MetaTextParser.Load<TestDescriptor>(file, Terminator.Instance);
                if (Select (target, t.Tags))
                    tests.Add (t);
            }
            String rqRoot = r + @"\Requirements";
            var rd = new RequirementsDescriptor();
            rd.Load(rqRoot);
            // The top-level descriptor only serves as a container, and drawing starts with its
            // children. Requirements in a file at the Requirements root itself are therefore never
            // shown.
            foreach (var item in rd.Children)
                DrawRequirementsList(item, trTestCases.Items, requirements, tests);
        }

        /// <summary>
        /// List requirements and attach to them list of linked test cases
        /// </summary>
        public void DrawRequirementsList(RequirementsDescriptor rd, ItemCollection nodes, MetaTextLine rqlist, List<TestDescriptor> descriptors)
        {
            // A group is drawn only when it or one of its descendants holds a selected
            // requirement, so branches with no selected requirements are left out entirely.
            if (rd.HaveRequirement (rqlist))
            {
                var item = new TreeViewItem();
                item.Header = rd.Name;
                item.HeaderTemplate = FGroupTemplate;
                item.IsExpanded = true;
                nodes.Add (item);
                var requirementsList = rd.RequirementsList;
                // A group without its own list still draws the child groups HaveRequirement kept.
                if (requirementsList != null)
                foreach (var fl in requirementsList.Nodes)
                    if (rqlist.QueryNode(rd.Prefix + "-" + fl.Key) != null)
                    {
                        var req = new TreeViewItem();
                        // The id built here has the same Prefix-Key form used by HaveRequirement
                        // and by the test tags, so the lookup and the coverage search agree.
                        var fullid = rd.Prefix + "-" + fl.Key;
                        var leaf = new RequirementNode (fl.KeyValue, fullid);
                        req.Header = leaf;
                        req.HeaderTemplate = FRequirementTemplate;
                        item.Items.Add(req);
                        // The test nodes are attached beneath the requirement node, and the node's
                        // Covered flag is set from the number of matching tests.
                        ListTestCases(leaf, req, fullid, descriptors);
                    }
                // Child groups are nested inside this group's item, after its own requirements.
                foreach (var child in rd.Children)
                    DrawRequirementsList(child, item.Items, rqlist, descriptors);
            }
        }
        #endregion

        private void ListTestCases(RequirementNode rc, TreeViewItem req, String id, List<TestDescriptor> descriptors)
        {
            var cases = RequirementsDescriptorExtensions.FindByRequirementTag(descriptors, id);
            // A requirement counts as covered as soon as one filtered test names it; with no such
            // test, the flag is false and the node has no children.
            rc.Covered = cases.Count > 0;
            foreach (var test in cases)
            {
                var leaf = new TreeViewItem();
                leaf.Header = test;
                leaf.HeaderTemplate = FTestCaseTemplate;
                req.Items.Add (leaf);
            }
        }

        #region editor
		public Boolean ValidationNeeded
		{
			get { return false; }
		}

		/// <summary>
		/// A test is kept only when one of its tags exactly matches the goal string.
		/// </summary>
		private static Boolean Select (String target, ICollection<String> tags)
		{
			return tags.Contains (target);
		}
        #endregion

		/// <summary>
		/// Rebuild coverage tree for the goal and requirements given in settings
		/// </summary>
        public void UpdateDesigner (String root, MetaTextLine l, IMetaTextLoggingStream reporter)
        {
            // Without a Goal node the method returns and the tree stays as it was.
            var target = l.QueryNode("Goal");
            if (target != null)
            {
                var tv = target.KeyValue;
                Load(tv, l.QueryNode ("Requirements"), root);
            }
        }

        /// <summary>
        /// Represent page name in designer
        /// </summary>
		public String ViewName
		{
			get { return "Анализатор покрытия"; }
		}

        /// <summary>
        /// The view never sets this flag itself; only callers change it.
        /// </summary>
        public Boolean IsChanged { get; set; }

        public Boolean CanClose ()
        {
            return true;
        }

		public event Action<Boolean> ModificationStateChanged;

		public void Validate (IMetaTextLoggingStream log, Boolean force = false)
		{
		}

        /// <summary>
        /// The logging stream members accept messages and discard them.
        /// </summary>
        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, String message, params IQuickFixAction[] quickFix)
        {}
        public void RegisterMessage (Severity s, Int32 line, Int32 start, Int32 stop, String error, params IQuickFixAction[] quickFix)
        {
        }

        public void RegisterMessage (Severity s, String error, params IQuickFixAction[] quickFix)
        {
        }

        public void RegisterMarker (Int32 line, String message)
        {}

        public void RegisterRegion (Int32 line, String message)
		{}

        public void EditTestClick (Object sender, RoutedEventArgs args)
		{}

        public void CopyLinkClick (Object sender, RoutedEventArgs args)
        {}

        public void UploadTestClick (Object sender, RoutedEventArgs args)
        {}

		public void ConnectObserver (IIdeObserver observer)
        {}

		public void ResetObserver ()
		{}

        /// <summary>
        /// Save does nothing and never raises BeforeSave or AfterSave, because the coverage view
        /// holds no editable content.
        /// </summary>
        public void Save ()
        {
        }

        public event Action BeforeSave;

        public event Action AfterSave;

		public String Source {get; set;}

        public LayoutDocument Page{get; set;}

		public event Action CloseRequest;

		/// <summary>
		/// These three templates, set once in the constructor, are shared by every group, test and
		/// requirement node that DrawRequirementsList and ListTestCases create.
		/// </summary>
		private readonly DataTemplate FGroupTemplate;

		private readonly DataTemplate FTestCaseTemplate;

		private readonly DataTemplate FRequirementTemplate;
    }
}
