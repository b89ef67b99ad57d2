/*
 * Validates a module descriptor file against a declarative pattern by attaching handlers to
 * pattern keys. The handlers record the module's name, root node, dependencies, connections,
 * properties and link rules into a cached ModuleDescriptor, and they report problems to the
 * reporter. BeforeCheck resets the shared state, the handlers fill it, and AfterCheck reads it, so
 * the handlers must run between those two calls. AfterCheck then compares the protocols used by
 * the module's .utx scripts with the declared dependencies, and cross-checks the Protocols,
 * Connections and Properties sections. ValidateFile parses a file and passes its root to
 * ValidateRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Zalnovel.Ai.Validator;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.CodeManagement.QuickFixes;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Meta;
using Zalnovel.Ai;
using Zalnovel.Refactoring;
using System.IO;
using Zalnovel.Parsing;
using Zalnovel.Core;
using ChangeKeyValueQuickFix = Zalnovel.Refactoring.ChangeKeyValueQuickFix;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    /// <summary>
    /// Handlers return true whatever they report. Errors go only to the reporter, and the
    /// descriptor is filled even for invalid entries.
    /// </summary>
    public class ModuleDescriptorValidator : DeclarativeValidator
    {
        /// <summary>
        /// Descriptor taken from IdeCache for the current file in BeforeCheck. The handlers change
        /// it in place, so the cached object reflects the last check.
        /// </summary>
        private ModuleDescriptor FDescriptor;
        private string FContext;
        /// <summary>
        /// The "module:dependencies" node, or null until that handler has run in the current check.
        /// </summary>
        private MetaTextLine FDependencies;
        /// <summary>
        /// Node whose key is the module name. AfterCheck queries its Protocols, Connections and
        /// Properties sections, so it must have been set by the "module:name" handler before
        /// AfterCheck runs.
        /// </summary>
        private MetaTextLine FDescriptorRoot;
        /// <summary>
        /// Set when the protocol "Kernel.SchemeLoader" is declared. Without it, a Protocols node
        /// next to a Connections or Properties node is reported in AfterCheck.
        /// </summary>
        private bool FIsSchemeLoaderSupported = false;
        /// <summary>
        /// Holds the DSL templates that IsDsl matches against while script protocols are gathered.
        /// AfterCheck loads them from the Templates folder only when handlers.utx exists.
        /// </summary>
        private readonly DslController FController = new DslController();

        /// <summary>
        /// The pattern and messages are read as resources of the executing assembly. GetErrorText
        /// codes used below refer to the messages resource.
        /// </summary>
        public ModuleDescriptorValidator()
            : base(System.Reflection.Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.CodeManagement.MetaText.ModuleDescriptor.pattern", "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
        {
            AddValueValidationHandler("module:generations", ValidateGenerationsHandler);
            AddValueValidationHandler("module:connection", ValidateConnectionHandler);
            AddValueValidationHandler("module:property", ValidatePropertyHandler);
            AddValueValidationHandler("module:dependency", ValidateDependencyHandler);
            AddValueValidationHandler("module:protocol", ValidateProtocolHandler);
            AddValueValidationHandler("module:instance", ValidateInstanceHandler);
            AddValueValidationHandler("module:link", ValidateLinkHandler);
            AddValueValidationHandler("module:dependencies", ValidateDependenciesHandler);
            AddValueValidationHandler("module:name", ValidateModuleNameHandler);
            AddValueValidationHandler("module:container", ValidateContainerNameHandler);
        }

        /// <summary>
        /// Resets all per-check state so that nodes missing from this file do not leave values from
        /// the previously checked file in place.
        /// </summary>
        protected override void BeforeCheck(IMetaTextLoggingStream reporter)
        {
            // The context scopes every WorkspaceData.QueryModuleDescriptor lookup done by the
            // connection and dependency handlers.
            FContext = ProjectInfrastructure.ContextOf(FileName);
            FDescriptor = IdeCache.QueryDescriptor<ModuleDescriptor>(FileName);
            FDescriptor.ClearLinks();
            FDependencies = null;
            FDescriptorRoot = null;
            FIsSchemeLoaderSupported = false;
        }

        /// <summary>
        /// Runs after the handlers, so FDescriptor.Name, FDependencies and FDescriptorRoot hold
        /// this file's values.
        /// </summary>
        protected override void AfterCheck(IMetaTextLoggingStream reporter)
        {
            base.AfterCheck(reporter);

            // The workspace is the part of the folder before "\modules\", for example
            // "C:\ws\modules\Foo" gives "C:\ws". When the marker is absent or at index 0, the
            // whole folder is used.
            string folder = Path.GetDirectoryName(FileName);
            string workspacePath = folder;
            int i = folder.IndexOf("\\modules\\", StringComparison.Ordinal);
            if (i > 0)
                workspacePath = folder.Substring(0, i);

            string component, target;
            WorkspaceData.GetComponentNameAndTarget(workspacePath, out component, out target);

            if (!String.IsNullOrEmpty(FDescriptor.Name))
            {
                // The "Framework." and "Eldavel." prefixes are removed to give the short protocol
                // name, for example "Eldavel.InterchangeFormats.Foo" becomes "Foo". The longer
                // prefix is replaced before "Eldavel." so that it is removed whole.
                // MakeProtocolName adds the full prefix back to this value for keys that start
                // with a dot.
                FDescriptor.DefaultProtocol = FDescriptor.Name.Replace("Framework.", "")
                    .Replace("Eldavel.InterchangeFormats.", "")
                    .Replace("Eldavel.", "");
            }

            // With Terminator.Instance as reporter, only the default protocol is derived, and the
            // script and section checks below are skipped.
            if (reporter == Terminator.Instance)
                return;

            // The module script is "<Name>.utx" beside the descriptor, for example "Foo.utx" for
            // module "Foo".
            string utxFile = folder + "\\" + FDescriptor.Name + ".utx";
            if (File.Exists(utxFile) && FDependencies != null)
            {
                // Parsed with a null reporter, so syntax problems in the script are not reported
                // as descriptor messages.
                MetaTextLine root = MetaTextParser.ParseFile(utxFile, null);
                HashSet<string> fileProtocols = BuildProtocolList(root);
                string handlersUtxFile = folder + "\\handlers.utx";
                if (File.Exists(handlersUtxFile))
                {
                    // Templates are loaded before handlers.utx is scanned, so BuildProtocolList
                    // can recognise template lines there and scan each template body instead.
                    FController.LoadDsl(folder + "\\Templates");
                    MetaTextLine rootOfHandlers = MetaTextParser.ParseFile(handlersUtxFile, null);
                    IEnumerable<string> handlerProtocols = BuildProtocolList(rootOfHandlers);
                    fileProtocols.UnionWith(handlerProtocols);
                }

                // Every key listed under the dependencies node is removed from the used set, so
                // only protocols that the scripts use but no dependency names are left to warn
                // about. FDependencies is set by the "module:dependencies" handler; without a
                // dependencies node there is nothing to compare.
                foreach (MetaTextLine l in FDependencies.Nodes)
                {
                    var l1 = l;
                    fileProtocols.Remove(l1.Key);
                }

                foreach (var p in fileProtocols)
                {
                    // One warning per protocol that is used but has no dependency, attached to the
                    // dependencies node, with a quick fix that adds that dependency.
                    reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Everything,
                        FDependencies, GetErrorText("Warning", "05000001") + " : " + p,
                        new QuickFixes.AddDependencyQuickFix(p, FDependencies));
                }
            }

            // Section lookups happen under the module's root node, not under the file root.
            MetaTextLine protocols = FDescriptorRoot.QueryNode("Protocols");
            MetaTextLine connections = FDescriptorRoot.QueryNode("Connections");

            if (connections != null)
            {
                // A Protocols section with Connections needs the SchemeLoader protocol. The same
                // error can also come from the Properties check below, giving two messages on one
                // node.
                if (!FIsSchemeLoaderSupported && protocols != null)
                {
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                        protocols, GetErrorText("Error", "05000012"));
                }
            }

            MetaTextLine properties = FDescriptorRoot.QueryNode("Properties");
            if (properties != null)
            {
                if (!FIsSchemeLoaderSupported && protocols != null)
                {
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                        protocols, GetErrorText("Error", "05000012"));
                }
            }

            // With neither section present, links are unrestricted. With only one of them present,
            // nothing is changed here.
            if (connections == null && properties == null)
                FDescriptor.UnrestrictedLinks = true;
            else if (connections != null && properties != null)
            {
                // A key that appears in both Connections and Properties is reported on the
                // property node. For example, "Db" under both gives one error on Properties/Db.
                foreach (MetaTextLine l in connections.Nodes)
                {
                    var l1 = l;
                    MetaTextLine prop = properties.QueryNode(l1.Key);
                    if (prop != null)
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                            prop, GetErrorText("Error", "05000010"));
                }
            }
        }

        private bool ValidateGenerationsHandler(MetaTextLine generations, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            // Braces are removed before splitting, so "{a, b}" becomes "a, b" and yields "a" and "
            // b". Items are not trimmed.
            string g = generations.KeyValue.Trim().Replace("{", "").Replace("}", "");
            var items = g.Split(',');
            int n = items.Length;

            if (n <= 0)
            {
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                    generations, GetErrorText("Error", "05000013"));
            }

            return true;
        }

        /// <summary>
        /// Builds a ConnectionInfo from the node and stores it under the connection key even when
        /// errors are reported.
        /// </summary>
        private bool ValidateConnectionHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            var connectionInfo = new ConnectionInfo();
            // Only the exact value "mandatory" makes the connection mandatory. Any other value,
            // including an empty one, leaves it optional.
            connectionInfo.IsMandatory = l.KeyValue == "mandatory";
            var type = l.QueryNode("Type");

            if (type != null)
            {
                // With a single type, a mandatory connection needs that module to resolve in the
                // current context. Otherwise the type line is reported.
                if (type.Nodes.Count == 1)
                {
                    MetaTextLine t = type.Nodes[0];
                    connectionInfo.Types.Add(t.Key);
                    if (reporter != Terminator.Instance &&
                        connectionInfo.IsMandatory &&
                        WorkspaceData.QueryModuleDescriptor(FContext, t.Key, "") == null)
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                            t, GetErrorText("Error", "05000014"));
                }
                else
                {
                    // With several types, a mandatory connection is satisfied when at least one
                    // type resolves. For example, types A and B with A known give no error, and
                    // with neither known each of A and B is reported once.
                    bool isFound = false;
                    foreach (MetaTextLine t in type.Nodes)
                    {
                        connectionInfo.Types.Add(t.Key);
                        if (reporter != Terminator.Instance &&
                            WorkspaceData.QueryModuleDescriptor(FContext, t.Key, "") != null)
                            isFound = true;
                    }

                    if (connectionInfo.IsMandatory && !isFound && reporter != Terminator.Instance)
                    {
                        foreach (MetaTextLine t in type.Nodes)
                        {
                            if (WorkspaceData.QueryModuleDescriptor(FContext, t.Key, "") == null)
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                                    t, GetErrorText("Error", "05000014"));
                        }
                    }
                }
            }

            FDescriptor.AddConnection(l.Key, connectionInfo);
            return true;
        }

        /// <summary>
        /// Builds a PropertyInfo from the optional Default and the required Type child. The
        /// property is recorded even when errors are reported.
        /// </summary>
        private bool ValidatePropertyHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            var pi = new Zalnovel.Ide.Plugins.ProjectMetaData.PropertyInfo();
            MetaTextLine def = l.QueryNode("Default");
            if (def != null)
                pi.DefaultValue = def.KeyValue;

            MetaTextLine type = l.QueryNode("Type");
            if (type != null)
            {
                // A Type node whose value is blank or whitespace gives 05000011. A missing Type
                // node gives 05000009 on the property itself.
                ReportErrorIfKeyValueEmpty(type, reporter, "05000011");
                pi.PropertyType = type.KeyValue;
            }
            else
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                    l, GetErrorText("Error", "05000009"));

            // Reuses 05000010, the same code AfterCheck uses for a key present in both Connections
            // and Properties.
            if (FDescriptor.HasLink(l.Key))
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                    l, GetErrorText("Error", "05000010"));

            FDescriptor.AddProperty(l.Key, pi);
            return true;
        }

        /// <summary>
        /// Whitespace-only values count as empty because of the Trim. The message selects the whole
        /// line.
        /// </summary>
        private void ReportErrorIfKeyValueEmpty(MetaTextLine l, IMetaTextLoggingStream reporter, string error, IQuickFixAction action = null)
        {
            if (String.IsNullOrEmpty(l.KeyValue.Trim()))
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                    l, GetErrorText("Error", error), action);
        }

        /// <summary>
        /// Reports when a value is present, selecting the line's children rather than the whole
        /// line as the empty-value helper does.
        /// </summary>
        private void ReportErrorIfKeyValueNotEmpty(MetaTextLine l, IMetaTextLoggingStream reporter, string error, IQuickFixAction action = null)
        {
            if (!String.IsNullOrEmpty(l.KeyValue.Trim()))
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.AllChildren,
                    l, GetErrorText("Error", error), action);
        }

        /// <summary>
        /// Only stores the node. The protocol handler and AfterCheck read it later, so the position
        /// of this node in the file affects their checks.
        /// </summary>
        private bool ValidateDependenciesHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            FDependencies = l;
            return true;
        }

        /// <summary>
        /// Each dependency key must name a module descriptor in the current context. The lookup is
        /// skipped when the reporter is Terminator.Instance.
        /// </summary>
        private bool ValidateDependencyHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            if (reporter != Terminator.Instance &&
                WorkspaceData.QueryModuleDescriptor(FContext, l.Key, "") == null)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                    l, GetErrorText("Error", "05000015"));
            return true;
        }

        private bool ValidateProtocolHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            // An unknown protocol is only reported. It neither sets the SchemeLoader flag nor
            // triggers the dependency check.
            if (!WorkspaceData.IsProtocol(l.Key))
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                    l, GetErrorText("Error", "05000008"));
            else
            {
                if (l.Key == "Kernel.SchemeLoader")
                    FIsSchemeLoaderSupported = true;

                // Every valid protocol needs a matching "Eldavel.InterchangeFormats." dependency,
                // checked by that full key. The check is skipped when no dependencies node has
                // been seen yet, so it depends on the order of the nodes.
                if (FDependencies != null)
                {
                    if (FDependencies.QueryNode("Eldavel.InterchangeFormats." + l.Key) == null)
                    {
                        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Everything,
                            l, GetErrorText("Warning", "05000002"),
                            new AddDependencyQuickFix("Eldavel.InterchangeFormats." + l.Key, FDependencies));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The instance node and each child of its Type node must carry no value. An instance
        /// without a Type node gives 05000016.
        /// </summary>
        private bool ValidateInstanceHandler(MetaTextLine inst, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            ReportErrorIfKeyValueNotEmpty(inst, reporter, "05000017");

            MetaTextLine type = inst.QueryNode("Type");
            if (type != null)
            {
                foreach (MetaTextLine l in type.Nodes)
                {
                    ReportErrorIfKeyValueNotEmpty(l, reporter, "05000017");
                }
            }
            else
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Everything,
                    inst, GetErrorText("Error", "05000016"));
            return true;
        }

        /// <summary>
        /// Registers the link key with its Role pattern in the descriptor. A link without a Role
        /// makes all links unrestricted.
        /// </summary>
        private bool ValidateLinkHandler(MetaTextLine rule, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            MetaTextLine role = rule.QueryNode("Role");
            if (role != null)
            {
                string role1 = role.KeyValue;
                // A quoted role has its first and last characters removed before it is compiled as
                // a regular expression.
                if (MetaText.IsString(role1))
                    role1 = role1.Substring(1, role1.Length - 2);
                // A second link with the same key, or a role that is not a valid pattern, is
                // reported. ClearLinks in BeforeCheck prevents a clash with links from a previous
                // check.
                if (FDescriptor.FLinks.ContainsKey(rule.Key))
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, rule, GetErrorText("Error", "05000021"));
                else
                {
                    try
                    {
                        FDescriptor.FLinks.Add(rule.Key, new Regex(role1));
                    }
                    catch (ArgumentException)
                    {
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, role, GetErrorText("Error", "05000022"));
                    }
                }
            }
            else
            {
                FDescriptor.UnrestrictedLinks = true;
            }
            return true;
        }

        /// <summary>
        /// Stores the module name and its node. Later handlers and AfterCheck read both, for
        /// example the container check and the default protocol.
        /// </summary>
        private bool ValidateModuleNameHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            FDescriptor.Name = l.Key;
            FDescriptorRoot = l;
            return true;
        }
        
        /// <summary>
        /// A folder with machine.cpp is treated as native: it needs a makefile and the container
        /// "&lt;Name&gt;.dll". Otherwise the container must be "&lt;Name&gt;.utc".
        /// </summary>
        private bool ValidateContainerNameHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            string moduleContainer = l.KeyValue;
            string folder = Path.GetDirectoryName(FileName);
            string expectedContainerName;
            if (File.Exists(folder + Path.DirectorySeparatorChar + "machine.cpp"))
            {
                if (!File.Exists(folder + Path.DirectorySeparatorChar + "makefile"))
                {
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.AllChildren,
                        l, GetErrorText("Error", "05000019"));
                }
                
                expectedContainerName = FDescriptor.Name + ".dll";
            }
            else
            {
                // For example, module "Foo" without machine.cpp expects "Foo.utc". A value of
                // "foo.utc" is reported, because the comparison is case-sensitive.
                expectedContainerName = FDescriptor.Name + ".utc";
            }

            if (moduleContainer != expectedContainerName)
            {
                // The quick fix replaces the line's value with the expected container name.
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.AllChildren,
                    l, GetErrorText("Error", "05000020"),
                    new ChangeKeyValueQuickFix("Исправить имя контейнера на " + expectedContainerName, expectedContainerName, l));

            }
            return true;
        }
        
        
        /// <summary>
        /// Returns the matching template, or null when the line matches none of the templates
        /// loaded in FController. Each call gets a new empty dictionary.
        /// </summary>
        private DslTemplate IsDsl(MetaTextLine line)
        {
            return FController.IsDsl(line, new Dictionary<string, IList<string>>());
        }

        /// <summary>
        /// Recursively gathers full protocol names used by a script subtree. Handling depends on
        /// the node's key, and every name passes through MakeProtocolName, so empty results are
        /// dropped.
        /// </summary>
        private HashSet<string> BuildProtocolList(MetaTextLine l)
        {
            var protoList = new HashSet<string>();

            switch (l.Key)
            {
                // Each non-template child of Invoke is a message name whose protocol is added
                // before its subtree is scanned. Template children are skipped along with their
                // subtrees.
                case "Invoke":
                    foreach (MetaTextLine i in l.Nodes)
                    {
                        if (IsDsl(i) != null) continue;
                        var protoName = MakeProtocolName(i.Key);
                        if (!string.IsNullOrEmpty(protoName) && !protoList.Contains(protoName))
                            protoList.Add(protoName);
                        var subset = BuildProtocolList(i);
                        protoList.UnionWith(subset);
                    }
                    break;
                // Only the grandchildren's keys are read as message names, and nothing deeper
                // under Try is scanned.
                case "Try":
                    foreach (MetaTextLine i in l.Nodes)
                    {
                        foreach (MetaTextLine k in i.Nodes)
                        {
                            MetaTextLine catchNode = k;
                            var protoName = MakeProtocolName(catchNode.Key);
                            if (!string.IsNullOrEmpty(protoName) && !protoList.Contains(protoName))
                                protoList.Add(protoName);
                        }
                    }
                    break;
                // Children other than Default whose value is "-" are skipped. In the others, each
                // grandchild is a condition: "On X" yields X's protocol, Send and Raise are not
                // names, other non-template keys are names, and every grandchild's subtree is
                // scanned.
                case "Receive":
                case "Verify":
                    foreach (MetaTextLine i in l.Nodes)
                    {
                        if (i.Key != "Default")
                        {
                            if (i.KeyValue != "-")
                            {
                                foreach (MetaTextLine j in i.Nodes)
                                {
                                    string condition = j.Key;
                                    if (condition != "Send" && condition != "Raise")
                                    {
                                        if (condition.StartsWith("On "))
                                        {
                                            var protoName = MakeProtocolName(condition.Substring(3));
                                            if (!string.IsNullOrEmpty(protoName) && !protoList.Contains(protoName))
                                                protoList.Add(protoName);
                                        }
                                        else if (IsDsl(j) == null)
                                        {
                                            var protoName = MakeProtocolName(condition);
                                            if (!string.IsNullOrEmpty(protoName) && !protoList.Contains(protoName))
                                                protoList.Add(protoName);
                                        }
                                    }
                                    var subset = BuildProtocolList(j);
                                    protoList.UnionWith(subset);
                                }
                            }
                        }
                        else
                        {
                            // The Default child's own key is not a name. Only its subtree is
                            // scanned, through the default case.
                            var subset = BuildProtocolList(i);
                            protoList.UnionWith(subset);
                        }
                    }
                    break;
                case "Raise":
                case "Send":
                case "CanRaise":
                case "Transitions":
                    // A child key starting with "On " has that prefix removed, so "On Net.Ping"
                    // yields "Eldavel.InterchangeFormats.Net". Template children are skipped with
                    // their subtrees.
                    foreach (MetaTextLine i in l.Nodes)
                    {
                        if (i.Key.StartsWith("On "))
                        {
                            var protoName = MakeProtocolName(i.Key.Substring(3));
                            if (!string.IsNullOrEmpty(protoName) && !protoList.Contains(protoName))
                                protoList.Add(protoName);
                            var subset = BuildProtocolList(i);
                            protoList.UnionWith(subset);
                        }
                        else if (IsDsl(i) == null)
                        {
                            var protoName = MakeProtocolName(i.Key);
                            if (!string.IsNullOrEmpty(protoName) && !protoList.Contains(protoName))
                                protoList.Add(protoName);
                            var subset = BuildProtocolList(i);
                            protoList.UnionWith(subset);
                        }
                    }
                    break;
                default:
                    // A node matching a template contributes the protocols of the template body as
                    // well as those of its own children.
                    DslTemplate template = IsDsl(l);
                    if (template != null)
                    {
                        var subset = BuildProtocolList(template.Template);
                        protoList.UnionWith(subset);
                    }
                    foreach (MetaTextLine i in l.Nodes)
                    {
                        var subset = BuildProtocolList(i);
                        protoList.UnionWith(subset);
                    }
                    break;
            }
            return protoList;
        }

        /// <summary>
        /// "Proto.Message" becomes "Eldavel.InterchangeFormats.Proto". ".Message" falls back to
        /// the default protocol. A name with no dot, or one ending in ".Default", gives an empty
        /// string, which callers ignore.
        /// </summary>
        private string MakeProtocolName(string p)
        {
            if (p.EndsWith(".Default"))
                return "";
            // The last dot splits off the message, so "A.B.Msg" gives
            // "Eldavel.InterchangeFormats.A.B".
            var i = p.LastIndexOf('.');
            switch (i)
            {
                case -1:
                    return String.Empty;
                case 0:
                    // For ".Ping" with DefaultProtocol "Foo", the result is
                    // "Eldavel.InterchangeFormats.Foo". When no default protocol is set, the
                    // result is empty.
                    return string.IsNullOrEmpty(FDescriptor.DefaultProtocol) ? "" : "Eldavel.InterchangeFormats." + FDescriptor.DefaultProtocol;
                default:
                    return "Eldavel.InterchangeFormats." + p.Substring(0, i);
            }
        }

        /// <summary>
        /// Entry point that validates a file outside the usual caller. FileName is set first
        /// because BeforeCheck and the handlers derive paths and the context from it.
        /// </summary>
        public void ValidateFile(IMetaTextLoggingStream reporter, string fname)
        {
            FileName = fname;
            // The file's encoding is detected before parsing. Parse problems go to the same
            // reporter, and a null root means nothing is validated.
            Encoding enc = Zalnovel.Ide.Core.EncodingType.GetType(fname);
            MetaTextLine root = MetaTextParser.ParseFile(fname, reporter, enc);
            if (root != null)
                ValidateRoot(root, reporter);
        }
    }
}
