/*
 * Requirement groups are read from a directory tree into a RequirementsDescriptor hierarchy, and
 * test descriptors are matched to requirement ids. Load mirrors each subdirectory as a child group
 * and reads the group's own requirements file, if there is one. HaveRequirement then walks that
 * hierarchy to decide whether any group in a subtree holds a requirement named in a given list.
 * FindByRequirementTag filters tests by a single requirement id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalnovel.Model;
using Zalnovel.Parsing;
using System.Linq;

namespace Zalnovel.Ide.Plugins.ProductManagement
{
    public class RequirementAddedEventArgs : EventArgs
    {
        public RequirementAddedEventArgs (String id)
        {
            Id = id;
        }
        private String id;

        public String Id
        {
            get { return id; }
            set { id = value; }
        }
    }

    public class RequirementRemovedEventArgs : EventArgs
    {
        public RequirementRemovedEventArgs (String id)
        {
            Id = id;
        }
        private String id;

        public String Id
        {
            get { return id; }
            set { id = value; }
        }
    }

    public static class RequirementsDescriptorExtensions
    {
        /// <summary>
        /// Fill whole structure from file system
        /// </summary>
        public static void Load (this RequirementsDescriptor descriptor, String root)
        {
            // Children are cleared first, so calling Load again on the same descriptor rebuilds
            // the tree instead of adding duplicate groups.
            descriptor.Children.Clear();
            foreach (var dir in Directory.GetDirectories (root))
            {
                RequirementsDescriptor childGroup = new RequirementsDescriptor() ;
                descriptor.Children.Add(childGroup);
                // Each child is added before it is loaded, so a subtree exists even for a
                // directory that has no requirements file.
                Load(childGroup, dir);
            }
            // Without this file, Name, Prefix and RequirementsList keep whatever values the
            // descriptor already had.
            if (File.Exists (root + "\\requirements.utx"))
            {
                var tc = MetaTextParser.ParseFile(root + "\\requirements.utx");
                descriptor.RequirementsList = tc.QueryNode ("Requirements");
                descriptor.Name = tc.QueryNode ("Group").KeyValue;
                descriptor.Prefix = tc.QueryNode ("Prefix").KeyValue;
            }
        }

        /// <summary>
        /// Tests are checked in order and the matches are returned in the same order; when nothing
        /// matches, the list is empty.
        /// </summary>
        public static IList<TestDescriptor> FindByRequirementTag(IEnumerable<TestDescriptor> descriptors, String s)
        {
            var rv = new List<TestDescriptor>();
            foreach (var test in descriptors)
                if (test.HasRequirement(s))
                    rv.Add (test);
            return rv;
        }

        /// <summary>
        /// Returns true if requirement belongs to tree or one of its children
        /// </summary>
        public static Boolean HaveRequirement (this RequirementsDescriptor descriptor, MetaTextLine rqlist)
        {
            // Child groups are searched depth-first before the group's own list, and the first hit
            // anywhere returns true.
            foreach (var item in descriptor.Children)
                if (HaveRequirement(item, rqlist))
                    return true;
            var rl = descriptor.RequirementsList;
            if (rl == null)
                return false;
            // Each key is turned into a full id as Prefix-Key; for example, prefix "UI" and key
            // "12" look up "UI-12" in rqlist.
            foreach (var fl in rl.Nodes)
                if (rqlist.QueryNode (descriptor.Prefix + "-" + fl.Key) != null)
                    return true;
            return false;
        }
    }
}
