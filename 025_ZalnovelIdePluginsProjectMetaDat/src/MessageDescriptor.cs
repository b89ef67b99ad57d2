/*
 * Describes one message type: its name, its documentation and a list of typed arguments, read from
 * two parsed meta-text lines, plus helpers that turn this data into readable text. The constructor
 * takes the name and description from the first line, and the generation and arguments from the
 * second through Load. QueryArgument then resolves argument names, including three header fields
 * shared by every message and indexed names.
 */
using System;
using System.Collections.Generic;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class MessageDescriptor:Descriptor
    {
        #region Member data
        string FDescription;
        int FProtocolCode;
        int FCode;
        List<ArgumentDescriptor> FArguments;

        /// <summary>
        /// QueryArgument returns these shared static descriptors for the header fields. They are
        /// never added to Arguments, so QueryFullDescription does not list them.
        /// </summary>
        private static readonly ArgumentDescriptor FSourceId = new ArgumentDescriptor("SourceId", "string", "Адрес источника");
        private static readonly ArgumentDescriptor FTargetId = new ArgumentDescriptor("TargetId", "string", "Адрес приемника");
        private static readonly ArgumentDescriptor FPriority = new ArgumentDescriptor("Priority", "int", "Приоритет");
        #endregion


        #region Constructors
        public MessageDescriptor(MetaTextLine dsc, MetaTextLine gen)
        {
            int g;
            // A generation key that is not an integer falls back to generation 1, the same value
            // the parameterless constructor uses.
            if (!int.TryParse(gen.Key, out g))
                {
                    g = 1;
                }
            Generation = g;
            Arguments = new List<ArgumentDescriptor>();
            Name = dsc.Key;
            Description = dsc.Documentation;
            Load(gen);
        }

        public MessageDescriptor()
        {
            Generation = 1;
            Arguments = new List<ArgumentDescriptor>();
            Name = "Default";
        }
        #endregion

        #region Functions
        public string QueryFullDescription()
        {
            var r = Description;
            if (Arguments.Count > 0)
            {
                r += "\n";
                r += "Аргументы:\n";
                foreach (var d in Arguments)
                {
                    r += "  ";
                    r += d.Name;
                    r += " ";
                    // Each argument gives one line: two spaces, the name, "- ", the description,
                    // then the type in parentheses with no space before it. A description that
                    // already starts with "-" does not get a second dash.
                    if (string.IsNullOrEmpty(d.Description))
                    {
                        r += "- НЕДОКУМЕНТИРОВАННОЕ ЗНАЧЕНИЕ";
                    } else
                    {
                        if (!d.Description.StartsWith("-")) r += "- ";
                        r += d.Description;
                    }
                    r = r + "(тип " + d.Type + ")";
                    r += "\n";
                }
            }
            return r;
        }

        public string QueryArgumentDescription(string header)
        {
            var a = Arguments.Find(x => x.Name == header);
            // An unknown argument name yields an empty string, not null.
            if (a != null)
            {
                var r = a.Description;
                r += "\n";
                r = r + "Аргумент сообщения : " + Name;
                r += "\n";
                r += Description;
                return r;
            }
            return "";
        }

        public ArgumentDescriptor QueryArgument(string name)
        {
            switch (name)
            {
                case "SourceId":
                    return FSourceId;
                case "TargetId":
                    return FTargetId;
                case "Priority":
                    return FPriority;

            }
            var start = name.IndexOf("[",StringComparison.Ordinal);
            var end =  name.IndexOf("]",StringComparison.Ordinal);
            // An indexed name such as "Items[2]" is looked up as "Items". Because start > 0
            // requires a non-empty prefix, "[2]", or a name with no closing bracket after the
            // opening one, is looked up as written. Find returns null when nothing matches.
            if (start>0 && start<end)
            {
                var arg = name.Substring(0, start);
                return Arguments.Find(x => x.Name == arg);
            } else return Arguments.Find(x => x.Name == name);
        }

        public void Load(MetaTextLine l)
        {
            foreach (var arg in l.Nodes)
            {
                // The first argument with a given key wins. Later duplicates are ignored, whether
                // they come in the same line or in a later Load call.
                if (Arguments.Find(x=>x.Name==arg.Key) == null)
                {
                    Arguments.Add(new ArgumentDescriptor(arg));
                }
            }
        }
        #endregion
        #region Properties
        public string Description { get => FDescription;
            set => FDescription = value;
        }

        public int ProtocolCode { get => FProtocolCode;
            set => FProtocolCode = value;
        }

        public int Code { get => FCode;
            set => FCode = value;
        }

        public List<ArgumentDescriptor> Arguments { get => FArguments;
            private set => FArguments = value;
        }
        #endregion
    }
}
