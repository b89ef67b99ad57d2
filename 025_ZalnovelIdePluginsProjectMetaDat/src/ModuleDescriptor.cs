/*
 * Holds what a module declares about itself: its generation, dependencies, sub-scheme instances,
 * named connections, link rules and properties, all read from a module meta-text file by the
 * static Load. Load derives the goal from the component folder above the file, reads each optional
 * section of the module node into its dictionary, and finally derives the default protocol from
 * the name. HasLink, HasInstance and DetectUnsetProperties then answer checks against these
 * collections, and IsOlder compares goals or whole descriptors. Clear resets every collection,
 * while ClearLinks keeps the dependencies and instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalnovel.Model;
using System.IO;
using Zalnovel.Core;
using Zalnovel.Parsing;
using Zalnovel.Diagnostics;
using System.Text.RegularExpressions;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class ModuleDescriptor:Descriptor
    {
        #region Member data
        /// <summary>
        /// Maps a link name to its compiled role pattern. The field is public, and Load adds to it
        /// directly rather than through an Add method.
        /// </summary>
        public readonly Dictionary<string, Regex> FLinks = new Dictionary<string, Regex>();
        readonly List<string> FDependencies = new List<string>();
        readonly Dictionary<string, SubSchemeInstanceInfo> FInstances = new Dictionary<string, SubSchemeInstanceInfo>();
        readonly Dictionary<string, PropertyInfo> FProperties = new Dictionary<string, PropertyInfo>();
        readonly Dictionary<string, ConnectionInfo> FConnections = new Dictionary<string, ConnectionInfo>();
        /// <summary>
        /// When set, HasLink accepts any name. Load sets it when a link entry has no Role.
        /// </summary>
        bool FUnrestrictedLinks;
        string FDefaultProtocol;
        #endregion

        #region Properties
        public IDictionary<string, PropertyInfo> Properties
        {
            get { return FProperties; }
        }

        public IDictionary<string,ConnectionInfo> Connections
        {
            get { return FConnections; }
        }
        #endregion
        #region Functions
        public void Clear()
        {
            UnrestrictedLinks = false;
            FDependencies.Clear();
            FConnections.Clear();
            FProperties.Clear();
            FInstances.Clear();
            FLinks.Clear();
        }

        /// <summary>
        /// Unlike Clear, this keeps dependencies and instances and resets only the link rules,
        /// connections and properties.
        /// </summary>
        public void ClearLinks()
        {
            UnrestrictedLinks = false;
            FConnections.Clear();
            FLinks.Clear();
            FProperties.Clear();
        }

        public IEnumerable<string> Dependencies
        {
            get { return FDependencies; }
        }

        public void AddDependency(string p)
        {
            FDependencies.Add(p);
        }

        /// <summary>
        /// Checks in order: the unrestricted flag, then an exact connection name, then each link
        /// pattern. IsMatch is not anchored, so a role "out" also accepts "output"; a pattern needs
        /// ^ and $ to match only the exact name.
        /// </summary>
        public bool HasLink(string p)
        {
            if (UnrestrictedLinks) return true;
            if (FConnections.ContainsKey(p)) return true;
            foreach (var d in FLinks)
            {
                if (d.Value.IsMatch(p)) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the declared properties that are missing from used and have a null default. A
        /// property with any default value is never reported, and IsMandatory is not checked.
        /// </summary>
        public IList<string> DetectUnsetProperties(IList<string> used)
        {
            var res = new List<string>();
            foreach (var p in FProperties)
            {
                if (!used.Contains(p.Key))
                {
                    if (p.Value.DefaultValue == null) res.Add(p.Key);
                }
            }
            return res;
        }

        public bool HasInstance(string p)
        {
            return FInstances.ContainsKey(p);
        }
        #endregion

        public static bool IsOlder(string g1, string g2)
        {
            // The text after the first character is compared as a number, so "v3" is older than
            // "v10" because 3 < 10. An empty first goal is always older, even than another empty
            // goal. An empty second goal is otherwise never newer, and a tail that is not a number
            // compares as not older.
            if (string.IsNullOrEmpty(g1)) return true;
            if (string.IsNullOrEmpty(g2)) return false;
            int i1, i2;
            return int.TryParse(g1.Substring(1), out i1) && int.TryParse(g2.Substring(1), out i2) && i1 < i2;
        }

        public static bool IsOlder(ModuleDescriptor d1, ModuleDescriptor d2)
        {
            // A descriptor counts as older only if it declares no properties, instances, links or
            // connections and its goal is older by the string overload. Dependencies and
            // generation are not compared.
            return d1.FProperties.Count <= 0 && d1.FInstances.Count <= 0 && d1.FLinks.Count <= 0 && d1.FConnections.Count <= 0 && IsOlder(d1.Goal, d2.Goal);
        }

        

        public static ModuleDescriptor Load(string file)
        {
            
                var res = new ModuleDescriptor();
                string comp;
                string target;
            var dir = Path.GetDirectoryName(file);
            var basedir = dir;
            // Finds a "modules" segment between separators. For .../comp/modules/x/module.utx the
            // base folder becomes .../comp, which GetComponentNameAndTarget turns into the target
            // stored as Goal. A file with no such segment uses its own directory.
            var dindex = dir.IndexOf(Path.DirectorySeparatorChar + "modules" + Path.DirectorySeparatorChar,StringComparison.Ordinal);
            if (dindex > 0) basedir = dir.Substring(0, dindex);
            WorkspaceData.GetComponentNameAndTarget(basedir, out comp, out target);
            res.Goal = target;
                var txt = MetaTextParser.ParseFile(file, Terminator.Instance);
                if (txt != null)
                {
                    // The module node is the second top-level node of the parsed file, so the file
                    // must have at least two top-level nodes.
                    var l = txt.Nodes[1];
                    res.Name = l.Key;
                    var ag = l.QueryNode("Generations");
                    if (ag != null)
                    {
                        // Generations is a braced list such as {1, 2, 3}. The braces are dropped,
                        // the text is split on commas, and only the last entry sets Generation,
                        // through ToGeneration with 1 as its second argument.
                        var st = ag.KeyValue.Trim().Replace("{", "").Replace("}", "");
                        var gs = st.Split(',');
                        int N = gs.Length;
                        if (N > 0)
                        {
                            res.Generation = ProjectInfrastructure.ToGeneration(gs[N-1],1);
                        }
                    }
                    var dpn = l.QueryNode("Dependencies");
                    if (dpn != null)
                    {
                        foreach (var n in dpn.Nodes)
                        {
                            res.AddDependency(n.Key);
                        }
                    }

                    var prn = l.QueryNode("Instances");
                    if (prn != null)
                    {
                        foreach (var n in prn.Nodes)
                        {
                            var si = new SubSchemeInstanceInfo();
                            // Each instance records every key under its Type node. An instance
                            // without a Type node gets no types added.
                            var pt = n.QueryNode("Type");
                            if (pt != null)
                            foreach (var m in pt.Nodes)
                            {
                                si.Types.Add(m.Key);
                            }
                            
                            res.AddInstance(n.Key,si);
                        }
                    }
                    
                    var con = l.QueryNode("Connections");
                    if (con != null)
                    {
                        foreach (var n in con.Nodes)
                        {
                            var ct = new ConnectionInfo();
                            // Only the exact value "mandatory" marks a connection as required; any
                            // other value, or none, leaves it optional.
                            ct.IsMandatory = n.KeyValue == "mandatory";
                            var pt = n.QueryNode("Type");
                            if (pt != null)
                            {
                                if (pt.Nodes.Count == 1)
                                {
                                    var m = pt.Nodes[0];
                                    ct.Types.Add(m.Key);
                                } else
                                {
                                    foreach (var m in pt.Nodes)
                                    {
                                        ct.Types.Add(m.Key);
                                    }
                                }
                            }
                            // AddConnection, AddInstance and AddProperty use Dictionary.Add, so a
                            // name repeated in the file throws ArgumentException and stops the
                            // load.
                            res.AddConnection(n.Key,ct);
                        }
                    }

                    var lnks = l.QueryNode("Links");
                    if (lnks != null)
                    {
                        foreach (var n in lnks.Nodes)
                        {
                            var rl = n.QueryNode("Role");
                            if(rl!=null)
                            {
                                var role = rl.KeyValue;
                                // A quoted role has its surrounding quotes removed before it is
                                // compiled as a regular expression. An unquoted role is compiled
                                // as written, and an invalid pattern throws.
                                if (IsString(role)) role = role.Substring(1, role.Length - 2); 
                                res.FLinks.Add(n.Key, new Regex(role));
                            } else
                            {
                                // One link without a Role makes every link acceptable, so reading
                                // stops for the rest of the section. Patterns already added stay
                                // in FLinks.
                                res.UnrestrictedLinks = true;
                                break;
                            }
                        }
                    }

                    var props = l.QueryNode("Properties");
                    if (props != null)
                    {
                        foreach (var n in props.Nodes)
                        {
                            var pi = new PropertyInfo();
                            pi.IsMandatory = n.KeyValue == "mandatory";
                            var pd = n.QueryNode("Default");
                            // DefaultValue stays null when there is no Default node, and that null
                            // is what DetectUnsetProperties tests for.
                            if (pd != null) pi.DefaultValue = pd.KeyValue;
                            var pt = n.QueryNode("Type");
                            if (pt != null)
                            {
                                pi.PropertyType = pt.KeyValue;
                            }
                            res.AddProperty(n.Key, pi);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(res.Name))
                {
                    // The default protocol is the module name with the listed prefixes removed;
                    // for example "Eldavel.Framework.Kernel" becomes "Kernel", because
                    // "Framework." is removed first and "Eldavel." after.
                    res.DefaultProtocol = res.Name.Replace("Framework.", "").Replace("Eldavel.InterchangeFormats.", "").Replace("Eldavel.", "");
                }
                return res;
        }

        public static bool IsString(string x)
        {
            // True when the value both starts and ends with a double quote.
            return x.StartsWith("\"") && x.EndsWith("\"");
        }
        #region Properties
        public string DefaultProtocol { get => FDefaultProtocol;
            set => FDefaultProtocol = value;
        }

        public bool UnrestrictedLinks { get => FUnrestrictedLinks;
            set => FUnrestrictedLinks = value;
        }

        public Int32 InstancesCount
        {
            get { return FInstances.Count; }
        }

        public Boolean IsInstanceExists(String index)
        {
            return (FInstances.ContainsKey(index));
        }

        /// <summary>
        /// Throws when the index is already present.
        /// </summary>
        public void AddInstance(System.String index, SubSchemeInstanceInfo item)
        {
            FInstances.Add(index, item);
        }

        public Boolean RemoveInstance(String index)
        {
            return FInstances.Remove(index);
        }

        /// <summary>
        /// Names that are not present are skipped without error, because Remove just returns false
        /// for them.
        /// </summary>
        public void RemoveInstances(IEnumerable<string> indexes)
        {
            foreach (var d in indexes) RemoveInstance(d);
        }
        
        public void ClearInstances()
        {
            FInstances.Clear();
        }

        public Int32 PropertiesCount
        {
            get { return FProperties.Count; }
        }

        public Boolean IsPropertyExists(String index)
        {
            return (FProperties.ContainsKey(index));
        }

        public void AddProperty(System.String index, PropertyInfo item)
        {
            FProperties.Add(index, item);
        }

        public Boolean RemoveProperty(String index)
        {
            return FProperties.Remove(index);
        }

        public void RemoveProperties(IEnumerable<string> indexes)
        {
            foreach (var d in indexes) RemoveProperty(d);
        }


        public void ClearProperties()
        {
            FProperties.Clear();
        }

        public Int32 ConnectionsCount
        {
            get { return FConnections.Count; }
        }

        public Boolean IsConnectionExists(String index)
        {
            return (FConnections.ContainsKey(index));
        }

        public void AddConnection(String index, ConnectionInfo item)
        {
            FConnections.Add(index, item);
        }

        public Boolean RemoveConnection(String index)
        {
            return FConnections.Remove(index);
        }

        public void RemoveConnections(IEnumerable<string> indexes)
        {
            foreach (var d in indexes) RemoveConnection(d);
        }


        public void ClearConnections()
        {
            FConnections.Clear();
        }
        #endregion
    }
}
