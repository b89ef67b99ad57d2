/*
 * Reads the key names of a named child's children into a HashSet<string>. Each Inspection that is
 * set reports a problem: the child is missing, has no children, or any of its children have
 * children. A null Inspection turns that check off.
 */
using System;
using System.Collections.Generic;
using Zalnovel.Meta;

namespace Zalnovel.Model
{
    public class SubKeyChildNamesSelector : IMetaTextSelector
    {
        /// <summary>
        /// The requested type is not used; the result is always a HashSet&lt;string&gt; or null.
        /// </summary>
        public object Select(Type t, MetaTextLine root, IMetaTextLoggingStream reporter)
        {
            MetaTextLine metaTextLine = root.QueryNode(Name);
            object result;
            if (metaTextLine != null)
            {
                // A child with no subkeys is reported, but the empty set is still returned.
                if (metaTextLine.Nodes.Count == 0 && ShouldNotBeEmpty != null)
                {
                    DiagnosticsExtensions.RegisterMessage(reporter, MetaTextSelectionMode.Key, metaTextLine, ShouldNotBeEmpty);
                }
                HashSet<string> hashSet = new HashSet<string>();
                if (ShouldSubKeysSealed != null)
                {
                    foreach (MetaTextLine current in metaTextLine.Nodes)
                    {
                        // Duplicate keys collapse into one entry.
                        hashSet.Add(current.Key);
                        DiagnosticsExtensions.RegisterErrorOnAllChildNodes(reporter, current, ShouldSubKeysSealed);
                    }
                }
                else
                {
                    foreach (MetaTextLine current in metaTextLine.Nodes)
                    {
                        hashSet.Add(current.Key);
                    }
                }
                result = hashSet;
            }
            else
            {
                // A missing child is reported against root, and the property gets null.
                if (IsMandatory != null)
                {
                    DiagnosticsExtensions.RegisterMessage(reporter, MetaTextSelectionMode.Key, root, IsMandatory);
                }
                result = null;
            }
            return result;
        }
        public SubKeyChildNamesSelector(string name, Inspection ismandatory, Inspection shouldnotbeempty, Inspection shouldsubkeyssealed)
        {
            Name = name;
            IsMandatory = ismandatory;
            ShouldNotBeEmpty = shouldnotbeempty;
            ShouldSubKeysSealed = shouldsubkeyssealed;
        }
        /// <summary>
        /// Leaves all three inspections null, so only the names are collected.
        /// </summary>
        public SubKeyChildNamesSelector(string name)
        {
            Name = name;
        }
        public string Name
        {
            get => FName;
            set => FName = value;
        }
        public Inspection IsMandatory
        {
            get => FIsMandatory;
            set => FIsMandatory = value;
        }
        public Inspection ShouldNotBeEmpty
        {
            get => FShouldNotBeEmpty;
            set => FShouldNotBeEmpty = value;
        }
        public Inspection ShouldSubKeysSealed
        {
            get => FShouldSubKeysSealed;
            set => FShouldSubKeysSealed = value;
        }
        private string FName;
        private Inspection FIsMandatory;
        private Inspection FShouldNotBeEmpty;
        private Inspection FShouldSubKeysSealed;
    }
}
