/*
 * Loads a procedure description from a .utx file into a parsed tree held in Schema, and collects
 * its arguments from the children of the "Procedure" node. The step-related properties read the
 * "Script" node and fall back to "Template" when there is none, so Schema must be set first (Load
 * does this). SaveToFile writes the same tree back out in depth-first order, re-indenting children
 * as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class ProcedureDescriptor : Entity
    {
        public List<ProcedureArgument> Arguments { get; private set; }

        public ProcedureDescriptor()
        {
            Arguments = new List<ProcedureArgument>();
        }

        public int StepsCount
        {
            get
            {
                var script = Schema.QueryNode("Script") ?? Schema.QueryNode("Template");
                return script != null ? script.Nodes.Count : 0;
            }
        }

        /// <summary>
        /// True only when the body holds exactly one step and that step's key value starts with
        /// "Call"; a missing body or any other step count gives false.
        /// </summary>
        public bool IsRedundant
        {
            get
            {
                MetaTextLine script = Schema.QueryNode("Script") ?? Schema.QueryNode("Template");
                if (script != null && script.Nodes.Count == 1)
                    return script.Nodes[0].KeyValue.StartsWith("Call");

                return false;
            }
        }

        public MetaTextLine Body
        {
            get
            {
                return Schema.QueryNode("Script") ?? Schema.QueryNode("Template");
            }
        }

        /// <summary>
        /// An argument counts as mandatory when its DefaultValue is null or empty, and names come
        /// back in declaration order.
        /// </summary>
        public List<string> QueryMandatoryArguments()
        {
            List<string> retVal = new List<string>();

            int c = Arguments.Count;
            for (int i = 0; i < c; ++i)
            {
                ProcedureArgument arg = Arguments[i];
                if (String.IsNullOrEmpty(arg.DefaultValue))
                    retVal.Add(arg.Name);
            }

            return retVal;
        }

        public ProcedureArgument FindArgument(string p)
        {
            return Arguments.FirstOrDefault(argument => argument.Name == p);
        }

        /// <summary>
        /// Returns the description of the first argument with that name, or an empty string when
        /// none matches.
        /// </summary>
        public string GetDescriptionComment(string descr)
        {
            foreach (var arg in Arguments)
            {
                if (arg.Name == descr)
                {
                    return arg.Description;
                }
            }
            return "";
        }

        /// <summary>
        /// An unknown name yields an empty string rather than null.
        /// </summary>
        public string GetDefaultValue(string p)
        {
            var arg = FindArgument(p);
            return arg != null
                   ? arg.DefaultValue
                   : "";
        }

        public void SaveToFile(string incdir)
        {
            if (!Directory.Exists(incdir))
                Directory.CreateDirectory(incdir);
            // Does nothing if the target file already exists, so an existing file is never
            // overwritten.
            var file = incdir + "\\" + Name + ".utx";
            if (File.Exists(file))
                return;

            Stack<MetaTextLine> nodesStack = new Stack<MetaTextLine>();

            int c = Schema.Nodes.Count;
            // Top-level nodes are pushed in reverse so that popping yields them in their original
            // order.
            for (int i = 0; i < c; ++i)
                nodesStack.Push(Schema.Nodes[c - i - 1]);

            using (TextWriter stream = new StreamWriter(File.Open(file, FileMode.CreateNew), System.Text.Encoding.GetEncoding(1251)))
            {
                while (nodesStack.Count > 0)
                {
                    var node = nodesStack.Pop();
                    // A node with a null Value writes no line, but its children are still written.
                    if (node.Value != null)
                    {
                        stream.WriteLine(node.Value.TrimEnd());
                    }

                    c = node.Nodes.Count;
                    for (int i = 0; i < c; ++i)
                    {
                        // Each child must be indented at least two spaces deeper than its parent:
                        // with a parent IdentSize of 4, a child at IdentSize 2 gets its Value
                        // rewritten to six spaces plus its trimmed text. This changes the Schema
                        // nodes themselves.
                        var width = node.IdentSize + 2;
                        if (node.Nodes[c - i - 1].IdentSize < width)
                            node.Nodes[c - i - 1].Value = new string(' ', width) + node.Nodes[c - i - 1].Value.TrimStart();
                        // Children are pushed in reverse so that they pop in order right after
                        // their parent, giving a pre-order walk.
                        nodesStack.Push(node.Nodes[c - i - 1]);
                    }
                }
            }
        }

        public static ProcedureDescriptor Load(string file)
        {
            ProcedureDescriptor retVal = new ProcedureDescriptor();
            retVal.Name = Path.GetFileNameWithoutExtension(file);
            retVal.FileName = file;
            retVal.Schema = MetaTextParser.ParseFile(file, Terminator.Instance);

            // Each child of "Procedure" becomes one argument: its Key is the name and its KeyValue
            // is the default.
            var procDesc = retVal.Schema.QueryNode("Procedure");
            if (procDesc != null)
            {
                foreach (MetaTextLine argNode in procDesc.Nodes)
                {
                    var arg = new ProcedureArgument();
                    arg.Name = argNode.Key;
                    arg.DefaultValue = argNode.KeyValue;
                    var c = argNode.Documentation;
                    // The first character of the documentation text is dropped and the rest is
                    // trimmed to form the description.
                    if (!String.IsNullOrEmpty(c))
                        c = c.Substring(1).Trim();
                    arg.Description = c;
                    retVal.Arguments.Add(arg);
                }
            }
            return retVal;
        }

        public string FileName { get; set; }
        public MetaTextLine Schema { get; set; }
    }
}
