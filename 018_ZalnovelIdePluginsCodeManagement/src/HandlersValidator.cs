/*
 * Validates a handlers meta-text file. Diagnostics and quick fixes are reported through the
 * logging stream. BeforeCheck resets the per-file state and loads procedures, DSL templates and
 * module variables from the file's folder. The root value handler collects every variable
 * assignment in the whole tree and picks a mode: declarative, with generated protocol procedures
 * and unused-variable checks, or scanning machine.cpp for context variable names. Each handler
 * section is then checked as a code block by a family of mutually recursive Send, Receive, Raise,
 * Answer, Invoke, Verify and DSL validators, which share the Event and Activator descriptors and
 * the collected send sections. AfterCheck runs the cross-file passes: procedure-extraction hints,
 * repeated-send detection, machine handler indexing and handler coverage against the state machine
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Zalnovel.Ai;
using Zalnovel.Ai.Validator;
using Zalnovel.Core;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.CodeManagement.QuickFixes;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Platform;
using Zalnovel.Refactoring;
using ChangeKeyValueQuickFix = Zalnovel.Refactoring.ChangeKeyValueQuickFix;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    /// <summary>
    /// Declarative validator for handlers files, driven by a pattern resource and a messages
    /// resource embedded in the executing assembly. Most checks keep state in instance fields
    /// between BeforeCheck and AfterCheck, so an instance checks one file at a time.
    /// </summary>
    public sealed class HandlersValidator : DeclarativeValidator
    {
        /// <summary>
        /// Passes the executing assembly and two resource names to the base class, then binds the
        /// two pattern values this class handles to its own methods.
        /// </summary>
        public HandlersValidator()
            : base(Assembly.GetExecutingAssembly(),
                  "Zalnovel.Ide.Plugins.CodeManagement.MetaText.Handlers.pattern",
                  "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
        {
            // The root value is handled by ValidateUnitNameHandler and every handler entry by
            // ValidateHandler; no other pattern value gets a custom handler here.
            AddValueValidationHandler("handlers:root", ValidateUnitNameHandler);
            AddValueValidationHandler("handlers:handler", ValidateHandler);
        }

        /// <summary>
        /// Holds the DSL templates loaded from the Templates folder in BeforeCheck; IsDsl,
        /// ChooseDsl, Dsl and GetDslRegEx all read from it.
        /// </summary>
        private readonly DslController FController = new DslController();

        /// <summary>
        /// Names of all procedures accepted by LoadProcedures, refilled on each load and cleared in
        /// BeforeCheck.
        /// </summary>
        private readonly HashSet<string> FNotUsedProcedures = new HashSet<string>();

        /// <summary>
        /// Static, so one dictionary is shared by every validator instance; it is handed to the DSL
        /// controller on every template lookup.
        /// </summary>
        private static readonly
            Dictionary<string, IList<string>> FGlobalVariableTypes = new Dictionary<string, IList<string>>();

        /// <summary>
        /// Project context derived from FileName in BeforeCheck; every WorkspaceData message and
        /// answer lookup in this class is scoped by it, except the one in ValidateSendMessage.
        /// </summary>
        private string FContext;

        /// <summary>
        /// True when no machine.cpp sits beside the file. It turns on procedure generation and
        /// unused-variable checks in ValidateUnitNameHandler and CompareSendSections in AfterCheck.
        /// </summary>
        private bool FIsFullDeclarative;
        /// <summary>
        /// Root line stored by ValidateUnitNameHandler; AfterCheck searches it for procedure
        /// entries and ValidateHandlersUsage anchors missing-handler errors on it.
        /// </summary>
        private MetaTextLine FRoot;

        /// <summary>
        /// Procedures from the Templates folder keyed by descriptor name, holding only descriptors
        /// with at least one step. VerifyCall resolves calls against these keys and GetProcRegEx
        /// builds its pattern from them.
        /// </summary>
        private readonly Dictionary<string, ProcedureDescriptor> FProcedures =
            new Dictionary<string, ProcedureDescriptor>();

        /// <summary>
        /// Procedures generated into the Temp folder whose names are not already in FProcedures;
        /// AfterCheck offers them as extraction candidates with a separate warning text.
        /// </summary>
        private readonly Dictionary<string, ProcedureDescriptor> FPossibleProcedures =
            new Dictionary<string, ProcedureDescriptor>();

        /// <summary>
        /// Known variable names stored without angle brackets and without duplicates.
        /// ClearVariables reseeds it with "self", so after any clear it holds at least that entry.
        /// </summary>
        private readonly List<string> FVariables = new List<string>();
        private readonly List<string> FIterators = new List<string>();

        /// <summary>
        /// Set back to null whenever FProcedures is reloaded.
        /// </summary>
        private Regex FProcRegex;
        /// <summary>
        /// Cached alternation built by GetVariablesRegExp; every change to FVariables sets it to
        /// null so the next call rebuilds it.
        /// </summary>
        private Regex FVariablesRegex;

        /// <summary>
        /// Maps each variable to the first line that assigned it, or to null for variables from
        /// module.utx and machine.cpp. Later assignments never replace the first entry.
        /// </summary>
        private readonly Dictionary<string, MetaTextLine> FAssigments =
            new Dictionary<string, MetaTextLine>();

        /// <summary>
        /// Send, Answer, Invoke and Receive lines gathered in visit order while handlers are
        /// validated; CompareSendSections compares them pairwise in AfterCheck.
        /// </summary>
        internal readonly List<MetaTextLine> FSendSections = new List<MetaTextLine>();
        /// <summary>
        /// Records argument values seen in Send and DSL lines so QueryPossibleArgumentValue can
        /// suggest the most frequent value per message argument.
        /// </summary>
        private readonly DataMiner FDataMiner = new DataMiner();

        /// <summary>
        /// Key of the root line; AfterCheck scans "&lt;FMachineName&gt;.utx" beside the file as the
        /// state machine.
        /// </summary>
        private string FMachineName;

        /// <summary>
        /// Scan wrappers for the machine file and for module.utx; their callbacks fill the machine
        /// indexes and FModuleVariables.
        /// </summary>
        private readonly CachedAction FMachineScan = new CachedAction();
        private readonly CachedAction FModuleScan = new CachedAction();

        /// <summary>
        /// Handler name mapped to the key of the machine transition that names it; filled by
        /// UpdateMachineIndexes and read through TryGetActivator.
        /// </summary>
        private readonly Dictionary<string, string> FActivators = new Dictionary<string, string>();
        /// <summary>
        /// Handler name mapped to the transition keys of the state its transition leads to; read
        /// through TryGetSuccessor.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> FSuccessors = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Keys of the Connections and Properties sections of module.utx, added as variables on
        /// every BeforeCheck.
        /// </summary>
        private readonly List<string> FModuleVariables = new List<string>();

        /// <summary>
        /// One descriptor per distinct handler section name, in file order; a repeated name is
        /// reported and not added again.
        /// </summary>
        private readonly List<HandlerDescriptor> FHandlers = new List<HandlerDescriptor>();

        /// <summary>
        /// Numbering for the placeholders MatchBlocks invents; reset before each pair comparison,
        /// so names start at "v1" for every pair.
        /// </summary>
        private int FCounter = 0;

        /// <summary>
        /// Handler names referenced by Handler nodes in the machine file; ValidateHandlersUsage
        /// compares it with FHandlers in both directions.
        /// </summary>
        private readonly HashSet<string> FMachineHandler = new HashSet<string>();

        #region Declarative methods
        /// <summary>
        /// Resets all per-file state before the base class walks the pattern. FContext is set first
        /// because later lookups depend on it. ClearVariables runs before the module variables are
        /// added, so those variables and "self" survive into validation. FNotUsedProcedures is
        /// cleared before LoadProcedures refills it.
        /// </summary>
        protected override void BeforeCheck(IMetaTextLoggingStream reporter)
        {
            FContext = ProjectInfrastructure.ContextOf(FileName);
            base.BeforeCheck(reporter);
            FHandlers.Clear();
            ClearVariables();
            FVariablesRegex = null;
            FProcRegex = null;
            FNotUsedProcedures.Clear();
            FDataMiner.Clear();
            FProcedures.Clear();
            var dir = Path.GetDirectoryName(FileName);
            // Procedures and the DSL normally live in the "Templates" folder beside the file; a
            // file inside "Templates" loads its own folder.
            if (!dir.EndsWith("Templates"))
            {
                LoadProcedures(reporter, dir + "\\Templates");
                FController.LoadDsl(dir + "\\Templates");
            }
            else
            {
                LoadProcedures(reporter, dir);
                FController.LoadDsl(dir);
            }
            string module = dir + "\\module.utx";
            // Reads module.utx beside the file and refreshes FModuleVariables through
            // DetectVariableNames.
            FModuleScan.Scan(module, DetectVariableNames);
            foreach (string v in FModuleVariables)
            {
                // A null assignment line means an unused module variable is reported at file level
                // by name rather than on a line.
                AddVariable(v,null);
            }

            // Cleared here so CompareSendSections in AfterCheck only sees sections collected
            // during this check.
            FSendSections.Clear();
        }

        /// <summary>
        /// Returns the DSL template the line matches, or null; every DSL branch in the code-block
        /// validators goes through this.
        /// </summary>
        private DslTemplate IsDsl(MetaTextLine line)
        {
            return FController.IsDsl(line, FGlobalVariableTypes);
        }

        /// <summary>
        /// Same template lookup as IsDsl but for a raw pattern string, for callers outside the
        /// validation walk.
        /// </summary>
        public DslTemplate ChooseDsl(string pattern)
        {
            return FController.IsDsl(pattern, FGlobalVariableTypes);
        }

        public IEnumerable<DslTemplate> Dsl
        {
            get { return FController.Templates; }
        }

        /// <summary>
        /// Runs after the base walk, so FRoot, FProcedures, FPossibleProcedures and FSendSections
        /// are complete. UpdateMachineIndexes has to run before ValidateHandlersUsage because it
        /// refills FMachineHandler, which that check compares with the file's handlers.
        /// </summary>
        protected override void AfterCheck(IMetaTextLoggingStream reporter)
        {
            base.AfterCheck(reporter);
            // Procedure-extraction hints are searched over the whole root tree, in both modes.
            ValidatePossibleProcedureEntry(reporter, FileName, FRoot);
            if (FIsFullDeclarative)
            {
                CompareSendSections(reporter);
            }
            var dir = Path.GetDirectoryName(FileName);

            // The machine file is named after the root key, e.g. root key "Pump" in folder D gives
            // "D\Pump.utx".
            string sm = dir + "\\" + FMachineName +".utx";
            FMachineScan.Scan(sm, reporter, UpdateMachineIndexes);
            ValidateHandlersUsage(reporter);
        }


        /// <summary>
        /// Root handler. DetectVariables runs over the entire tree first, so every "-&gt;" target
        /// and Set child is known before any handler body is checked, whatever order the handlers
        /// appear in.
        /// </summary>
        private bool ValidateUnitNameHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            FRoot = l;
            FMachineName = l.Key;
            DetectVariables(reporter, l);
            var dir = Path.GetDirectoryName(FileName);
            string path = dir + "\\machine.cpp";
            // The presence of machine.cpp selects between the declarative mode and the
            // source-scanning mode for the rest of the check.
            FIsFullDeclarative = !File.Exists(path);
            if (FIsFullDeclarative)
            {
                // Generation must come before AfterCheck, which offers the generated procedures;
                // the unused-variable pass needs the variables collected just above.
                GenerateProtocolProcedures(dir, l);
                DetectNotUsedVariables(reporter, l);
            }
            else
            {
                // In source mode, SetContextVariable names found in machine.cpp become extra
                // variables with no assignment line.
                ScanMachineSource(path);
            }
            return true;
        }

        /// <summary>
        /// A repeated handler name gets an error and is not added to FHandlers again, but its body
        /// is still validated like any other.
        /// </summary>
        private bool ValidateHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
        {
            if (FHandlers.Find(x => x.Name == l.Key) != null)
            {
                reporter.RegisterMessage(Severity.Error,MetaTextSelectionMode.None,l,GetErrorText("Error","08000025"));
            }
            else
            {
                FHandlers.Add(new HandlerDescriptor { Line = l.Index, Name = l.Key});
            }
            // The handler body is checked as a sequential code block; see ValidateCodeBlock for
            // the ordering rules.
            ValidateCodeBlock(reporter, l);
            return true;
        }
        #endregion

        #region Accessors and Mutators
        /// <summary>
        /// Exposes the live variable list, not a copy, so its contents follow later AddVariable and
        /// ClearVariables calls.
        /// </summary>
        public IEnumerable<string> Variables
        {
            get { return FVariables; }
        }
        #endregion

        /// <summary>
        /// Rebuilds FProcedures from every "*.utx" file in incdir via the IDE descriptor cache. A
        /// descriptor with zero steps is reported with its name and left out. Every accepted name
        /// is also added to FNotUsedProcedures.
        /// </summary>
        private void LoadProcedures(IMetaTextLoggingStream reporter, string incdir)
        {
            FProcedures.Clear();
            FProcRegex = null;
            if (!Directory.Exists(incdir)) return; // don't report partially assembled machines
            foreach (string path in Directory.GetFiles(incdir,"*.utx"))
            {
                var d = IdeCache.QueryDescriptor<ProcedureDescriptor>(path);
                if (d.StepsCount == 0)
                {
                    reporter.RegisterMessage(Severity.Error, GetErrorText("Error", "08000048") + d.Name);
                }
                else
                    FProcedures.Add(d.Name, d);
            }
            if (FProcedures.Count > 0)
            {
                foreach (var procedure in FProcedures)
                {
                    FNotUsedProcedures.Add(procedure.Value.Name);
                }
            }
        }

        /// <summary>
        /// With needClear left at true the previous candidates are dropped. A generated descriptor
        /// whose name already exists in FProcedures is skipped, so real procedures take precedence.
        /// </summary>
        private void LoadPossibleProcedures(string incdir,bool needClear = true)
        {
            if (needClear)
                FPossibleProcedures.Clear();
            if (!Directory.Exists(incdir)) return; // don't report partially assembled machines
            foreach (string path in Directory.GetFiles(incdir,"*.utx"))
            {
                var d = IdeCache.QueryDescriptor<ProcedureDescriptor>(path);
                if (!FProcedures.ContainsKey(d.Name))
                    FPossibleProcedures.Add(d.Name,d);
            }
        }

        /// <summary>
        /// Trims the name and, when MetaText.IsVariable accepts it, drops its first and last
        /// characters, so a bracketed "&lt;count&gt;" is stored as "count". The regex cache is
        /// invalidated only when a new name is added. The assignment line is kept only for the
        /// first registration, and a null line is allowed.
        /// </summary>
        private void AddVariable(string var, MetaTextLine l)
        {
            var = var.Trim();
            if (MetaText.IsVariable(var))
                var = var.Substring(1, var.Length - 2);
            if (!FVariables.Contains(var))
            {
                FVariables.Add(var);
                FVariablesRegex = null;
            }
            if (!FAssigments.ContainsKey(var))
            {
                FAssigments.Add(var,l);
            }
        }

        /// <summary>
        /// Applies the same trimming and bracket stripping as AddVariable, so "&lt;count&gt;" and
        /// "count" find the same entry; returns null for a name never registered.
        /// </summary>
        internal MetaTextLine FindAssignment(string var)
        {
            var = var.Trim();
            if (MetaText.IsVariable(var))
                var = var.Substring(1, var.Length - 2);
            if (FAssigments.ContainsKey(var))
            {
                return FAssigments[var];
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive lookup on stored names, so callers must pass the name without
        /// brackets.
        /// </summary>
        private bool HasVariable(string x)
        {
            return FVariables.Contains(x);
        }

        /// <summary>
        /// Besides clearing, reseeds "self" so it is accepted as an address and skipped by
        /// DetectNotUsedVariables.
        /// </summary>
        internal void ClearVariables()
        {
            FIterators.Clear();
            FVariables.Clear();
            FAssigments.Clear();
            FVariables.Add("self");
            FVariablesRegex = null;
        }

        /// <summary>
        /// Returns FProcRegex when one is set; otherwise builds a pattern from the current
        /// procedure names through RegexConstructor.
        /// </summary>
        internal Regex GetProcRegEx()
        {
            if (FProcRegex != null) return FProcRegex;
            return RegexConstructor.Create<ProcedureDescriptor>(FProcedures.Keys);
        }

        /// <summary>
        /// Builds one alternation of all variables wrapped in angle brackets; e.g. "self" and "my
        /// var" give "(&lt;self&gt;|&lt;my\svar&gt;)". Only spaces and hyphens are rewritten before
        /// insertion. Returns null when the list is empty.
        /// </summary>
        internal Regex GetVariablesRegExp()
        {
            if (FVariablesRegex != null)
                return FVariablesRegex;
            if (FVariables.Count > 0)
            {
                var temp = "(";
                foreach (var variable in FVariables)
                {
                    var test = variable;
                    test = test.Replace(" ", "\\s").Replace("-", "\\-");
                    // A name is wrapped unless it already starts with "<" or ends with ">".
                    if (!test.StartsWith("<") && !test.EndsWith(">"))
                        test = "<" + test + ">";
                    temp += test + "|";
                }
                // Drops the trailing "|" left by the loop before closing the group.
                temp = temp.Substring(0, temp.Length - 1);
                temp += ")";
                return FVariablesRegex = new Regex(temp);
            }
            return null;
        }

        /// <summary>
        /// An Except section must have at least one child line.
        /// </summary>
        private void ValidateExcept(IMetaTextLoggingStream reporter, MetaTextLine instr)
        {
            if (instr.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         instr, GetErrorText("Error", "08000027"));
        }

        /// <summary>
        /// A foreach inside Try must have a body.
        /// </summary>
        private void VerifyForeach(IMetaTextLoggingStream reporter, MetaTextLine l)
        {
            if (l.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         l, GetErrorText("Error", "08000037"));
        }

        /// <summary>
        /// An error only when the Set has neither children nor an inline value. Otherwise each
        /// child key is registered as a variable with that child as its assignment line; an inline
        /// value with no children registers nothing.
        /// </summary>
        private void ValidateSet(IMetaTextLoggingStream reporter, MetaTextLine l)
        {
            if (l.Nodes.Count == 0 && string.IsNullOrEmpty(l.KeyValue))
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         l, GetErrorText("Error", "08000035"));
            else
            {
                foreach (MetaTextLine arg in l.Nodes)
                {
                    AddVariable(arg.Key,arg);
                }
            }
        }

        /// <summary>
        /// Recursive pre-pass over the tree. A value "-&gt; total" registers "total"; "-&gt; ?x" is
        /// skipped because "?" names are event or activator references. A Set line hands its
        /// children to ValidateSet and is not descended further.
        /// </summary>
        public void DetectVariables(IMetaTextLoggingStream reporter, MetaTextLine line)
        {
            var value = line.KeyValue;
            if (value.StartsWith("->"))
            {
                string v = value.Substring(2).Trim();
                if (!v.StartsWith("?"))
                    AddVariable(v,line);
            }
            // A line counts as Set either by its key or by a value beginning with "Set".
            if (line.Key == "Set" || line.KeyValue.StartsWith("Set"))
                ValidateSet(reporter, line);
            else
            {
                foreach (MetaTextLine item in line.Nodes)
                {
                    DetectVariables(reporter, item);
                }
            }
        }

        /// <summary>
        /// Returns whether an address text names something valid. For Send only the part before the
        /// first comma is checked, so "unit1, 5" checks "unit1". "?activator." and "?event." paths
        /// are checked against the given descriptors. An "IfWin32:" prefix is followed by a comma
        /// list that must validate entirely. Otherwise the name must be a known variable or the
        /// literal "master" or "Self".
        /// </summary>
        private bool ValidateAddress(string v, bool isReceive, MessageDescriptor activator = null, MessageDescriptor evt = null)
        {
            if (!isReceive)
            {
                var idx = v.IndexOf(",", StringComparison.InvariantCulture);
                if (idx > 0)
                {
                    v = v.Substring(0, idx);
                }
            }
            v = Refactor.GetVariableName(v);
            if (isReceive)
            {
                // A receive address of "*" accepts any sender.
                if (v == "*")
                    return true;
            }
            if (activator != null)
            {
                if (v.StartsWith("?activator."))
                {
                    // 11 is the length of "?activator.", so the rest is the attribute name, e.g.
                    // "?activator.Port" gives "Port".
                    var atr = v.Substring(11);
                    // SourceId and TargetId pass without a descriptor lookup.
                    if (atr == "SourceId" || atr == "TargetId") return true;
                    return activator.QueryArgument(atr) != null;
                }
            }
            if (evt != null)
            {
                if (v.StartsWith("?event."))
                {
                    // 7 is the length of "?event.".
                    var atr = v.Substring(7);
                    if (atr == "SourceId" || atr == "TargetId") return true;
                    return evt.QueryArgument(atr) != null;
                }
            }
            // With no descriptor to check against, any activator or event path is accepted.
            if (v.StartsWith("?activator.") || v.StartsWith("?event.")) return true;
            int idx2 = v.IndexOf(":", StringComparison.Ordinal);
            if (idx2 > 0)
            {
                var platform = v.Substring(0, idx2);
                if (platform == "IfWin32")
                {
                    // Each comma-separated part is validated recursively with the same
                    // descriptors; one failing part makes the whole address invalid.
                    var addresses = v.Substring(idx2 + 1).Trim().Split(new[] { ',' });
                    foreach (var address in addresses)
                    {
                        if (!ValidateAddress(address.Trim(), isReceive, activator, evt)) return false;
                    }
                    return true;
                }
            }
            return HasVariable(v) || v == "master" || v == "Self";
        }

        /// <summary>
        /// Resolves the procedure name from the call line and reports an unknown one. For a
        /// numbered step such as key "3" with value "Call Foo", the name comes from the value and
        /// "Call " is stripped to "Foo". With expand set, returns a clone of the procedure Template
        /// with arguments substituted; otherwise returns null even when the name resolves.
        /// </summary>
        private MetaTextLine VerifyCall(IMetaTextLoggingStream reporter, MetaTextLine l, bool expand = false)
        {
            var procName = l.Key;
            int n;
            // A numeric step key or a bare "Call" key means the procedure name is carried in the
            // value.
            if (int.TryParse(procName, out n) || procName == "Call")
                procName = l.KeyValue;
            if (procName.StartsWith("Call "))
                procName = procName.Substring(5).Trim();
            procName = Refactor.GetVariableName(procName);
            if (!FProcedures.ContainsKey(procName))
            {
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         l, GetErrorText("Error", "08000033"));
                return null;
            }
            if (!expand) return null;

            // Argument defaults are loaded first and explicit child lines override them; e.g.
            // defaults Unit="a", Count="1" with a child "Count : 5" yield Unit="a", Count="5".
            var descriptor = FProcedures[procName];
            var vars = new Dictionary<string, string>();
            foreach (var arg in descriptor.Arguments)
            {
                vars.Add(arg.Name,arg.DefaultValue);
            }
            foreach (MetaTextLine arg in l.Nodes)
            {
                vars[arg.Key] = arg.KeyValue;
            }
            // Cloning keeps the substitution from editing the descriptor's own Template tree.
            var body = descriptor.Schema.QueryNode("Template").Clone();
            UpdateProcedureBody(body,vars);
            return body;
        }

        /// <summary>
        /// Substitutes arguments in the cloned body, depth first. Child values are rewritten first,
        /// recording the original keys. Keys are then renamed where substitution changes them.
        /// Under a line whose value is "Set", a key equal to a bare argument name is replaced by
        /// that argument's value, so Set targets follow the caller's names.
        /// </summary>
        private static void UpdateProcedureBody(MetaTextLine body, Dictionary<string, string> arguments)
        {
            List<string> keys = new List<string>();
            string key;
            foreach (MetaTextLine child in body.Nodes)
            {
                keys.Add(child.Key);
                key = UpdateValue(child.KeyValue,arguments);
                child.KeyValue = key;
                UpdateProcedureBody(child,arguments);
            }
            // Set lines list their targets as child keys, which is why bare argument names are
            // matched there.
            bool bSet = body.KeyValue == "Set";
            foreach (string k in keys)
            {
                key = UpdateValue(k, arguments);
                if (key != k)
                {
                    // Renamed in place, so the child keeps its place, value and children.
                    body.QueryNode(k).Key = key;
                    continue;
                }
                // Only reached when substitution left the key unchanged, i.e. it had no "<name>"
                // or "?name" placeholder.
                if (bSet && arguments.ContainsKey(k))
                {
                    body.QueryNode(k).Key = arguments[k];
                }
            }
        }

        /// <summary>
        /// Applies every argument to s in the dictionary's enumeration order. A "?name" key is used
        /// as the placeholder as written, any other key as "&lt;name&gt;". When an argument's value
        /// is itself "&lt;other&gt;" and "other" is an argument, that argument's value is used, one
        /// level deep. E.g. Unit="&lt;Target&gt;", Target="m1" turns "&lt;Unit&gt;" into "m1".
        /// </summary>
        private static string UpdateValue(string s, IDictionary<string, string> arguments)
        {
            var result = s;
            foreach (var argument in arguments)
            {
                // проверяем связанные минилейблы
                var var = argument.Key.StartsWith("?") ? argument.Key : "<" + argument.Key + ">";
                var newval = argument.Value;
                if (newval.Length > 1 && newval[0] == '<' && newval[newval.Length - 1] == '>')
                {
                    var newlabel = newval.Substring(1, newval.Length - 2);
                    if (arguments.ContainsKey(newlabel))
                        newval = arguments[newlabel];
                }
                result = Replace(result, var, newval);
            }
            return result;
        }

        /// <summary>
        /// Replaces only whole occurrences. A match is replaced when it ends the string or is
        /// followed by a space, ",", "&gt;", "[" or "."; e.g. for "?x" in "?xy, ?x.Port" the first
        /// hit is skipped and the second replaced. Matching is ordinal.
        /// </summary>
        private static string Replace(string result, string var, string newval)
        {
            int pos = 0;
            while (pos >= 0)
            {
                pos = result.IndexOf(var, pos, StringComparison.Ordinal);
                if (pos == -1)
                    return result;
                if (result.Length > pos + var.Length)
                {
                    if (result[pos + var.Length] != ' ' && result[pos + var.Length] != ',' &&
                        result[pos + var.Length] != '>' && result[pos + var.Length] != '[' &&
                        result[pos + var.Length] != '.')
                    {
                        // Not a token boundary, so the search resumes one character further on.
                        pos += 1;
                        continue;
                    }
                }

                string temp = result.Substring(0, pos);
                temp += newval;
                temp += result.Substring(pos + var.Length);
                result = temp;
                // Skips past the inserted text so a value containing the placeholder is not
                // replaced again.
                pos += newval.Length;
            }
            return result;
        }

        /// <summary>
        /// Collects the action children of a receive branch: Send, Raise, "Call ..." lines and DSL
        /// template lines. ValidateReceiveBody compares these between neighbouring branches.
        /// </summary>
        private List<MetaTextLine> GetActionBlocks(MetaTextLine root)
        {
            var result = new List<MetaTextLine>();
            foreach (MetaTextLine l in root.Nodes)
            {
                switch (l.Key)
                {
                    case "Send":
                        result.Add(l);
                        continue;
                    case "Raise":
                        result.Add(l);
                        continue;
                }
                if (l.Key.StartsWith("Call "))
                    result.Add(l);
                else
                {
                    var isDsl = IsDsl(l);
                    if (isDsl != null)
                    {
                        result.Add(l);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// First direct Set child of a branch, or null when there is none.
        /// </summary>
        private static MetaTextLine GetAdditionalBlock(MetaTextLine root)
        {
            var r = root.QueryNode("Set");
            return r;
        }

        /// <summary>
        /// First child that is not Send or Raise, or null; ValidateReceiveBody uses it as the
        /// branch's condition when looking for redundant branches.
        /// </summary>
        private static MetaTextLine GetConditionBlock(MetaTextLine root)
        {
            foreach (var l in root.Nodes)
            {
                if (l.Key == "Send" || l.Key == "Raise")
                    continue;
                return l;
            }
            return null;
        }

        /// <summary>
        /// Checks a Try section whose children carry instructions in their values. Each value is
        /// split at the first space into a keyword and the rest, e.g. "Send unit1" gives "Send" and
        /// "unit1". foreach, Send, Receive and Call are checked, Raise passes, and any other
        /// keyword is an error.
        /// </summary>
        private void ValidateTry(IMetaTextLoggingStream reporter, MetaTextLine instr)
        {
            if (instr.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         instr, GetErrorText("Error", "08000028"));
            else
            {
                foreach (MetaTextLine child in instr.Nodes)
                {
                    var c = child.KeyValue.Trim();
                    var idx = c.IndexOf(' ');
                    string k, v;
                    if (idx > 0)
                    {
                        k = c.Substring(0, idx).Trim();
                        v = c.Substring(idx).Trim();
                    }
                    else
                    {
                        k = c;
                        v = "";
                    }
                    switch (k)
                    {
                        case "foreach":
                            VerifyForeach(reporter, child);
                            break;
                        case "Send":
                            if (!ValidateAddress(v, false))
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line,
                                                         child, GetErrorText("Error", "08000034"));
                            break;
                        case "Raise":
                            break;
                        case "Receive":
                            if (!ValidateAddress(v, true))
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line,
                                                         child, GetErrorText("Error", "08000034"));
                            break;
                        case "Call":
                            VerifyCall(reporter, child);
                            break;
                        default:
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line,
                                                     child, GetErrorText("Error", "08000029"));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits a comma-separated list while keeping commas inside double quotes or nested angle
        /// brackets. E.g. a, &lt;f:x,y&gt;, "p,q" gives three items, and each item is trimmed.
        /// Leading spaces are skipped, a trailing comma adds no empty item, and an empty string
        /// gives an empty array.
        /// </summary>
        private static string[] ParseInstructions(string val)
        {
            var result = new List<string>();
            int ln = val.Length;
            int i = 0, begin = 0;
            while (i < ln && val[i] == ' ') i++;
            while (i < ln)
            {
                char c = val[i];
                switch (c)
                {
                    // Skips a quoted run up to the next double quote; there is no escape handling.
                    case '"':
                        i++;
                        int nest2 = 1;
                        while (i < ln && nest2 > 0)
                        {
                            if (val[i] == '"')
                                nest2--;
                            i++;
                        }
                        break;
                    // Each top-level comma closes an item; spaces after it are skipped so the next
                    // item starts on text.
                    case ',':
                        result.Add(val.Substring(begin, i - begin).Trim());
                        i++;
                        while (i < ln && val[i] == ' ') i++;
                        begin = i;
                        break;
                    // Skips an angle-bracket group, counting nested "<" and ">" so inner commas
                    // stay in the item.
                    case '<':
                        i++;
                        int nest3 = 1;
                        while (i < ln && nest3 > 0)
                        {
                            c = val[i];
                            switch (c)
                            {
                                case '<':
                                    nest3++;
                                    break;
                                case '>':
                                    nest3--;
                                    break;
                            }
                            i++;
                        }
                        break;
                    default:
                        i++;
                        break;
                }
            }
            // Adds the text after the last comma, if any remains.
            if (begin < i)
            {
                result.Add(val.Substring(begin, i - begin).Trim());
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns the index of the first "-&gt;" outside angle brackets, parentheses and braces,
        /// or -1. E.g. "&lt;f: a, b&gt; -&gt; x" returns 10, the "-" after the closing bracket.
        /// Closing characters never push a counter below zero.
        /// </summary>
        private static int FindArrow(string x)
        {
            int i = 0;
            int nestSmile = 0, nestBracket = 0, nestCurly = 0, nestVerbatim = 0;
            while (i < x.Length)
            {
                char c = x[i];
                switch (c)
                {
                    case '<':
                        nestSmile++;
                        break;
                    case '>':
                        if (nestSmile > 0)
                            nestSmile--;
                        break;
                    case '-':
                        // Only an arrow at nesting level zero counts; arrows inside a bracketed
                        // expression are passed over.
                        if (nestSmile == 0 && nestBracket == 0 && nestCurly == 0 && nestVerbatim == 0 &&
                            (i + 1 < x.Length && x[i + 1] == '>'))
                            return i;
                        break;
                    case '(':
                        nestBracket++;
                        break;
                    case ')':
                        if (nestBracket > 0)
                            nestBracket--;
                        break;
                    case '{':
                        nestCurly++;
                        break;
                    case '}':
                        if (nestCurly > 0)
                            nestCurly--;
                        break;
                    case '=':
                        break;
                    case '|':
                        break;
                }
                i++;
            }
            var idx = x.IndexOf("->", StringComparison.Ordinal);
            if (idx != -1)
                Console.WriteLine("Skipped: " + x);
            return -1;
        }

        /// <summary>
        /// Checks activator references in a line's value against the Activator descriptor; nothing
        /// is reported while Activator is null. A bare "?activator.X" value is checked directly.
        /// For a bracketed "&lt;tag:args&gt;" value containing activator references, any top-level
        /// arrow part is cut off, each simple "?activator.X" argument is checked, and the rebuilt
        /// text is written back to l.KeyValue.
        /// </summary>
        private void CheckActivatorInCodeTree(IMetaTextLoggingStream reporter, MetaTextLine l)
        {
            var val = l.KeyValue.Trim();
            if (val.StartsWith("?activator."))
            {
                var atr = val.Substring(11);
                if (!string.IsNullOrEmpty(atr))
                {
                    if (Activator != null)
                        if (Activator.QueryArgument(atr) == null)
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, l,
                                                     GetErrorText("Error", "08000046"));
                }
                return;
            }
            // Only an expression wholly enclosed in angle brackets is taken apart here.
            if (val.Contains("?activator.") && val.StartsWith("<") && val.EndsWith(">"))
            {
                var idx1 = FindArrow(val);
                if (idx1 > 0)
                {
                    val = val.Substring(0, idx1).Trim();
                }
                var idx2 = val.IndexOf(':');
                if (idx2 > 0)
                {
                    var tag = val.Substring(1, idx2 - 1);
                    // The substring drops the colon and the final ">", leaving only the argument
                    // list for ParseInstructions.
                    var args = ParseInstructions(val.Substring(idx2 + 1, val.Length - idx2 - 2));
                    var nval = "<" + tag + ":";
                    foreach (var addr in args)
                    {
                        if (addr.StartsWith("?activator."))
                        {
                            var atr = addr.Substring(11);
                            // Only single-level attributes are looked up; a dotted path such as
                            // "?activator.A.B" goes into the rebuilt value unchecked.
                            if (!string.IsNullOrEmpty(atr) && !atr.Contains("."))
                            {
                                if (Activator != null)
                                    if (Activator.QueryArgument(atr) == null)
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, l,
                                                                 GetErrorText("Error", "08000046"));
                            }
                            else
                                nval += addr;
                        }
                        else
                            nval += addr;
                        nval += ",";
                    }
                    if (nval.EndsWith(","))
                    {
                        nval = nval.Substring(0, nval.Length - 1);
                    }
                    nval += ">";
                    l.KeyValue = nval;
                }
            }
        }

        /// <summary>
        /// Checks a literal argument value against the declared type t. Outputs ("-&gt;"), "?"
        /// references and bracketed expressions are not type-checked; the expressions are checked
        /// for activator references instead. Only "bool" is enforced: the value must be exactly
        /// "True" or "False", and two quick fixes offer both.
        /// </summary>
        private void ValidateArgumentValue(IMetaTextLoggingStream reporter,
                                           MetaTextLine arg, string value, string t)
        {
            if (value.StartsWith("->"))
                return;
            if (value.StartsWith("?"))
                return;
            if (value.StartsWith("<") && value.EndsWith(">"))
            {
                CheckActivatorInCodeTree(reporter, arg);
                return;
            }
            if (value.StartsWith("?") && Activator != null)
            {
                CheckActivatorInCodeTree(reporter, arg);
            }
            switch (t)
            {
                case "bool":
                    if (value != "True" && value != "False")
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line,
                                                 arg, GetErrorText("Error", "08000013"),
                                                 new ChangeKeyValueQuickFix("Исправить на True", "True", arg),
                                                 new ChangeKeyValueQuickFix("Исправить на False", "False", arg));
                    break;
            }
        }

        /// <summary>
        /// Checks one argument line of a message. The key is cut at the first dot, so
        /// "Port.SourceId" is looked up as "Port". An unknown name is an error unless it is a
        /// variable or SourceId, TargetId or Generation. For a known argument the value is
        /// type-checked, and its verb children (IsSet, IsNotSet, SetTo) are validated; SetTo
        /// registers the target as a variable.
        /// </summary>
        private void ValidateMessageArgument(IMetaTextLoggingStream reporter,
                                             MessageDescriptor m, MetaTextLine arg, bool isReceive)
        {
            var name = arg.Key;
            // если это вариабл, нужно отрезать .SourceId|TargetId|Generation|Priority
            var idx = name.IndexOf(".", StringComparison.Ordinal);
            if (idx >= 0)
            {
                name = name.Substring(0, idx);
            }

            ArgumentDescriptor q = m.QueryArgument(name);
            if (q == null)
            {
                if (!MetaText.IsVariable(name) && name != "SourceId" && name != "TargetId" && name != "Generation")
                {
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                             arg, GetErrorText("Error", "08000049"));
                }
            }
            else
            {
                var value = arg.KeyValue;
                // Receive arguments with value "*" skip the value check because the wildcard is
                // not a literal.
                if (!isReceive || value != "*")
                    ValidateArgumentValue(reporter, arg, value, q.Type);
                else
                {
                    // A wildcard receive argument with no verbs underneath is an error.
                    if (value == "*" && arg.Nodes.Count == 0)
                    {
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, arg,
                                                 GetErrorText("Error", "08000032"));
                    }
                }
                {
                    // This branch handles Receive arguments; for a Send argument it only runs when
                    // there are no children, so the loop does nothing and Send verbs are handled
                    // by the loop below.
                    if (isReceive || arg.Nodes.Count <= 0)
                    {
                        foreach (MetaTextLine verb in arg.Nodes)
                        {
                            switch (verb.Key)
                            {
                                case "IsSet":
                                    continue;
                                case "IsNotSet":
                                    continue;
                                case "SetTo":
                                    if (string.IsNullOrEmpty(verb.KeyValue))
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 verb, GetErrorText("Error", "08000052"));
                                    }
                                    else
                                    {
                                        // Capturing a wildcard with SetTo gets a hint whose quick
                                        // fix rewrites it with the arrow operator.
                                        if (arg.KeyValue == "*")
                                        {
                                            reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.Line, arg,
                                                                GetErrorText("Warning", "08000008"),
                                                                new UseArrowOperatorQuickFix(arg));
                                        }
                                        AddVariable(verb.KeyValue, verb);
                                    }
                                    break;
                                default:
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             verb, GetErrorText("Error", "08000015"));
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // On the sending side only SetTo is accepted; it still registers the
                        // variable but gets a warning hint. Any other verb gets
                        // ConvertToArgumentQuickFix.
                        foreach (MetaTextLine verb in arg.Nodes)
                        {
                            switch (verb.Key)
                            {
                                case "SetTo":
                                    if (string.IsNullOrEmpty(verb.KeyValue))
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 verb, GetErrorText("Error", "08000052"));
                                    }
                                    else
                                    {
                                        AddVariable(verb.KeyValue, verb);
                                        reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None,
                                                                 verb, GetErrorText("Warning", "08000008"));
                                    }
                                    break;
                                default:
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             verb, GetErrorText("Error", "08000014"),
                                                             new ConvertToArgumentQuickFix(verb));
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the received message by name in the current context, using the value as the
        /// generation when it parses as an integer and 0 otherwise. A found message needs a
        /// non-empty value, and its arguments are checked as receive arguments. An unknown name is
        /// an error unless it is a default message or an expression. Returns the descriptor or
        /// null; callers store it in Event.
        /// </summary>
        private MessageDescriptor ValidateReceiveMessage(IMetaTextLoggingStream reporter,
                                            MetaTextLine message)
        {
            var name = message.Key;
            var value = message.KeyValue;
            int g;
            if (!int.TryParse(value, out g))
                g = 0;
            MessageDescriptor m = WorkspaceData.QueryMessageDescriptor(FContext, name, "", g);
            if (m != null)
            {
                if (string.IsNullOrEmpty(value))
                {
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                             message, GetErrorText("Error", "08000011"));
                }
                else
                {
                    foreach (MetaTextLine arg in message.Nodes)
                    {
                        ValidateMessageArgument(reporter, m, arg, true);
                    }
                }
            }
            else if (!WorkspaceData.IsDefaultMessage(FContext, name, "", g) && !MetaText.IsExpression(name))
            {
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         message, GetErrorText("Error", "08000010"));
            }
            return m;
        }

        /// <summary>
        /// Checks that parameter p exists on the descriptor. SourceId, TargetId, Priority and Kind
        /// always pass, and nothing is checked when the descriptor is null. The reported text is
        /// the given error text followed by the parameter name.
        /// </summary>
        private void ValidateMessageParam(IMetaTextLoggingStream reporter,
                                          MetaTextLine l, string p, MessageDescriptor descriptor, string error)
        {
            if (p == "SourceId" || p == "TargetId" || p == "Priority" || p == "Kind") return;
            if (descriptor != null)
            {
                var arg = descriptor.QueryArgument(p);
                if (arg == null)
                {
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, l, error + p);
                }
            }
        }

        /// <summary>
        /// True when c1 and c2 share key and value and every child of c2 has a child in c1 with the
        /// same key and value; c1 may have extra children. E.g. c1 {A:1, B:2} and c2 {A:1} give
        /// true, while c2 {A:3} gives false. A c2 with no children always gives true.
        /// </summary>
        private static bool IsMoreGeneral(MetaTextLine c1, MetaTextLine c2)
        {
            if (c1.Key != c2.Key || c1.KeyValue != c2.KeyValue)
                return false;
            int n = c2.Nodes.Count;
            if (n == 0)
                return true;
            int m = c1.Nodes.Count;
            if (m < n)
                return false;
            for (int i = 0; i < n; i++)
            {
                MetaTextLine bc = c2.Nodes[i];
                MetaTextLine l = c1.QueryNode(bc.Key);
                if (l != null)
                {
                    string vc = bc.KeyValue;
                    string vl = l.KeyValue;
                    if (vc != vl)
                        return false;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when both lines share key and value, have the same child count, every child of c1
        /// has a same-key child in c2, and at most one pair of values differs. E.g. {A:1, B:2} and
        /// {A:1, B:3} give true, while {A:1, B:2} and {A:5, B:3} give false. A difference involving
        /// an "-&gt;" output value is never mergeable.
        /// </summary>
        private static bool CanBeMergedWithOneOf(MetaTextLine c1, MetaTextLine c2)
        {
            if (c1.Key != c2.Key || c1.KeyValue != c2.KeyValue)
                return false;
            var n1 = c1.Nodes.Count;
            var n2 = c2.Nodes.Count;
            if (n1 != n2) return false;
            bool diff = false;
            var mFound = 0;
            for (int i = 0; i < n1; i++)
            {
                var ch1 = c1.Nodes[i];
                var ch2 = c2.QueryNode(ch1.Key);
                if (ch2 != null)
                {
                    mFound++;
                    var v1 = ch1.KeyValue;
                    var v2 = ch2.KeyValue;
                    if (v1 != v2)
                    {
                        if (v1.StartsWith("->") || v2.StartsWith("->"))
                            return false;
                        if (!diff)
                            diff = true;
                        else
                            return false;
                    }
                }
            }
            return mFound == n2;
        }

        /// <summary>
        /// Looks for the variable in the follow-up of a receive branch. With no Send or Raise
        /// child, an Invoke child alone counts as use. Otherwise the variable must appear in that
        /// send's Receive block, or anywhere in the send when it has an Await instead of a Receive.
        /// </summary>
        private static bool IsLocalVariableUsedIn2NdLevelBlock(MetaTextLine instr, string variable)
        {
            var c = instr.QueryNode("Send") ?? instr.QueryNode("Raise");
            if (c == null)
            {
                c = instr.QueryNode("Invoke");
                return c != null;
            }
            var receive = c.QueryNode("Receive");
            if (receive == null)
            {
                if (c.QueryNode("Await") != null)
                {
                    return FindVariableInBlock(c, variable);
                }
                return false;
            }
            return FindVariableInBlock(receive, variable);
        }

        /// <summary>
        /// Depth-first search for a line whose value equals the variable or is a bracketed
        /// expression mentioning it; a null block gives false.
        /// </summary>
        private static bool FindVariableInBlock(MetaTextLine data, string variable)
        {
            if (data == null) return false;
            if (data.KeyValue == variable || IsLamdaContainsVariable(data.KeyValue,variable)) return true;
            foreach (var item in data.Nodes)
            {
                if (FindVariableInBlock(item, variable)) return true;
            }
            return false;
        }

        /// <summary>
        /// Tests a bracketed expression for the variable followed by "&gt;" or ","; e.g.
        /// "&lt;Max:?a,?b&gt;" contains "?a" and "?b", but "?ab" would not match "?a".
        /// </summary>
        private static bool IsLamdaContainsVariable(string lambda, string variable)
        {
            if (!lambda.StartsWith("<") || !lambda.EndsWith(">")) return false;
            if (lambda.IndexOf(variable + ">", StringComparison.InvariantCulture) > 0) return true;
            return lambda.IndexOf(variable + ",", StringComparison.InvariantCulture) > 0;
        }

        /// <summary>
        /// Warns about captured event values that are never used. Only Receive lines are inspected
        /// directly; Send and Raise are only followed into their Receive child, and any other key
        /// returns at once. Within each non-Default branch, an argument captured as "-&gt; ?name"
        /// gets a hint when IsLocalVariableUsedIn2NdLevelBlock cannot find "?name" in the branch's
        /// follow-up.
        /// </summary>
        private void CheckEventVariableUsage(IMetaTextLoggingStream reporter, MetaTextLine instr)
        {
            switch (instr.Key)
            {
                case "Raise":
                    break;
                case "Send":
                    break;
                case "Receive":
                    foreach (var l in instr.Nodes)
                    {
                        if (l.Key != "Default")
                        {
                            foreach (var arg in l.Nodes)
                            {
                                switch (arg.Key)
                                {
                                    case "Raise":
                                    case "Send": 
                                        // Nested Send and Raise steps are checked recursively, so
                                        // receives at deeper levels are covered too.
                                        CheckEventVariableUsage(reporter, arg);
                                        break;
                                    default:
                                        foreach (var v in arg.Nodes)
                                        {
                                            var value = v.KeyValue;
                                            // Only "->" captures into "?" names are checked; plain
                                            // variable captures are handled by the unused-variable
                                            // pass.
                                            if (!value.StartsWith("->")) continue;
                                            value = value.Substring(2).TrimStart();
                                            if (!value.StartsWith("?",StringComparison.InvariantCulture)) continue;
                                            if (!IsLocalVariableUsedIn2NdLevelBlock(l,value))
                                                reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None,
                                                                         v, GetErrorText("Warning", "08000006"),
                                                                         new UseEventVariableQuickFix(v));
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    break;
                default:
                    return;
            }
            // Continues into a Receive child of this line, if any.
            var receive = instr.QueryNode("Receive");
            if (receive != null)
            {
                CheckEventVariableUsage(reporter, receive);
            }
        }

        /// <summary>
        /// Runs every loaded procedure and every generated candidate against the root tree. Each
        /// set reports under its own warning text, and the quick fix is told whether the match came
        /// from the generated set by comparing the warning text.
        /// </summary>
        private void ValidatePossibleProcedureEntry(IMetaTextLoggingStream reporter, string testFile, MetaTextLine line)
        {
            var tname = Path.GetFileNameWithoutExtension(testFile);
            var warning = GetErrorText("Warning", "08000021");
            foreach (KeyValuePair<string, ProcedureDescriptor> pair in FProcedures)
            {
                FindPossibleProcedureEntry(reporter,tname,pair.Value,line,warning);
            }
            warning = GetErrorText("Warning", "08000022");
            foreach (KeyValuePair<string, ProcedureDescriptor> pair in FPossibleProcedures)
            {
                FindPossibleProcedureEntry(reporter, tname, pair.Value, line, warning);
            }
        }

        /// <summary>
        /// Needs both a Template and a Procedure node in the descriptor. For each child position a
        /// fresh argument map is built from the Procedure child keys, all unbound (""). If the
        /// template steps match consecutive children starting there, an Info message with a
        /// CallProcedureQuickFix is placed on the first child, unless the checked file has the
        /// procedure's own name; otherwise the search descends into that child.
        /// </summary>
        private void FindPossibleProcedureEntry(IMetaTextLoggingStream reporter,
            string testName, ProcedureDescriptor descriptor, MetaTextLine line,string warning)
        {
            var template = descriptor.Schema.QueryNode("Template");
            if (template == null) return;
            var procedure = descriptor.Schema.QueryNode("Procedure");
            if (procedure == null) return;
            for (int n = line.Nodes.Count, index = 0; index < n; index++)
            {
                var args = new Dictionary<string, string>();
                foreach (var arg in procedure.Nodes)
                {
                    if (!args.ContainsKey(arg.Key))
                        args.Add(arg.Key,"");
                }
                // E.g. a two-step template tested at index 1 compares steps 1 and 2 with children
                // 1 and 2; a match skips descending into that child, but index 2 is still tried
                // next.
                if (CheckEquivalence(ref args,template, line, index))
                {
                    if (testName != descriptor.Name)
                        reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.None,
                                                     line.Nodes[index],
                                                     warning + " " + descriptor.Name,
                                                     new CallProcedureQuickFix(line.Nodes[index],
                                                                               Path.GetDirectoryName(FileName),
                                                                               descriptor, args,
                                                                               warning !=
                                                                               GetErrorText("Warning", "08000021")));
                    continue;
                }
                FindPossibleProcedureEntry(reporter, testName, descriptor, line.Nodes[index], warning);
            }
        }

        /// <summary>
        /// Matches template step i against child index + i and fails when the children run out. The
        /// map is shared by reference across steps, so an argument bound in one step must agree in
        /// the next.
        /// </summary>
        private static bool CheckEquivalence(ref Dictionary<string, string> arguments,
            MetaTextLine proc, MetaTextLine l, int index)
        {
            int n = proc.Nodes.Count;
            for (int i = 0; i < n; i++)
            {
                if (l.Nodes.Count <= index + i)
                    return false;
                if (!MatchStep(ref arguments, proc.Nodes[i], l.Nodes[index + i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Step keys are not compared, only child counts, values and children. Both child lists are
        /// sorted in place before pairing, so key order does not block a match; this also reorders
        /// the children of both trees.
        /// </summary>
        private static bool MatchStep(ref Dictionary<string, string> arguments, MetaTextLine pr, MetaTextLine scr)
        {
            int n = pr.Nodes.Count;
            if (n != scr.Nodes.Count)
                return false;
            if (!MatchString(ref arguments, pr.KeyValue, scr.KeyValue))
                return false;
            pr.SortChildren();
            scr.SortChildren();
            for (int i = 0; i < n; i++)
            {
                if (!Match(ref arguments, pr.Nodes[i], scr.Nodes[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Matches a template line recursively. Keys are compared unless the parent is Send,
        /// Receive or Verify, and values are always compared; each template child is then found in
        /// the script by key. A template child keyed "&lt;arg&gt;" with no same-key script child
        /// may pair with the script's only child, binding the argument to that child's key when it
        /// is still unbound.
        /// </summary>
        private static bool Match(ref Dictionary<string, string> arguments, MetaTextLine pr, MetaTextLine scr)
        {
            int n = pr.Nodes.Count;
            if (n != scr.Nodes.Count)
                return false;
            if (pr.Parent.Key != "Send"
                && pr.Parent.Key != "Receive"
                && pr.Parent.Key != "Verify")
            if (!MatchString(ref arguments, pr.Key, scr.Key))
                return false;
            if (!MatchString(ref arguments, pr.KeyValue, scr.KeyValue))
                return false;
            foreach (MetaTextLine ch in pr.Nodes)
            {
                MetaTextLine q = scr.QueryNode(ch.Key);
                if (q == null)
                {
                    var fpk = ch.Key;
                    if (fpk.Length > 0 && fpk[0] == '<' && fpk[fpk.Length - 1] == '>')
                    {
                        fpk = fpk.Substring(1, fpk.Length - 2);
                        if (arguments.ContainsKey(fpk) && scr.Nodes.Count == 1)
                        {
                            string k;
                            if (arguments.TryGetValue(fpk, out k))
                            {
                                if (!string.IsNullOrEmpty(k))
                                {
                                    q = scr.Nodes[0];
                                }
                                else
                                {
                                    arguments[fpk] = scr.Nodes[0].Key;
                                    q = scr.Nodes[0];
                                }
                            }
                            else
                            {
                                arguments[fpk] = scr.Nodes[0].Key;
                                q = scr.Nodes[0];
                            }
                        }
                        else return false;
                    }
                    else return false;
                }
                if (!Match(ref arguments, ch, q)) return false;
            }
            return true;
        }

        /// <summary>
        /// Matches a template string against script text and binds arguments. A "&lt;name&gt;"
        /// naming an argument binds or compares its value. A "&lt;head:args&gt;" is matched part by
        /// part against a script "head:args". Otherwise the common prefix and suffix are stripped
        /// and the middles are matched recursively. E.g. "x&lt;N&gt;y" with N unbound against "x5y"
        /// strips "x" and "y", then binds N to "5".
        /// </summary>
        private static bool MatchString(ref Dictionary<string, string> arguments, string proc, string scr)
        {
            if (proc.Length > 0 && proc[0] == '<' && proc[proc.Length - 1] == '>')
            {
                // ReSharper disable RedundantAssignment
                var mark = proc.Substring(1, proc.Length - 2);
                // Reduces the placeholder to its argument name, so the binding code below handles
                // it.
                if (arguments.ContainsKey(mark))
                    proc = mark;
                else
                {
                    var l1 = proc.IndexOf(":", StringComparison.Ordinal);
                    var l2 = scr.IndexOf(":", StringComparison.Ordinal);
                    if (l1 > 0 && l2 > 0)
                    {
                        var pr = proc.Substring(0, l1).Trim();
                        var si = proc.Substring(l1 + 1, proc.Length - l1 - 1).Trim();
                        var ps = scr.Substring(0, l2).Trim();
                        var sx = scr.Substring(l2 + 1, scr.Length - l2 - 1).Trim();
                        // ReSharper restore RedundantAssignment
                        var ax = ParseInstructions(si);
                        var ax2 = ParseInstructions(sx);
                        if (MatchString(ref arguments, pr, ps))
                        {
                            // Bindings are snapshotted after the heads matched, so a failed
                            // element-by-element try can be rolled back before matching the
                            // argument text as one string.
                            var begin = new Dictionary<string, string>(arguments);
                            if (ax.Length == ax2.Length)
                            {
                                bool fm = true;
                                for (int i = 0; fm && i < ax.Length; i++)
                                {
                                    fm = MatchString(ref arguments, ax[i], ax2[i]);
                                }
                                if (fm)
                                    return true;
                                arguments = begin;
                                if (MatchString(ref arguments, si, sx))
                                    return true;
                            }
                            else
                            {
                                if (MatchString(ref arguments, si, sx))
                                    return true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Plain template text only matches identical text at this point, or through the
                // stripping below.
                if (proc == scr) return true;
            }

            string newval;
            // Reached for argument names and unmatched bracketed text. An unbound argument ("")
            // binds to the script text and matches; a bound one is replaced by its value and
            // compared.
            if (arguments.TryGetValue(proc, out newval))
            {
                if (!string.IsNullOrEmpty(newval))
                    proc = newval;
                else
                {
                    arguments[proc] = scr;
                    proc = scr;
                }
            }
            if (proc == scr) return true;
            bool fnd = false;
            // Strips equal leading characters but stops at "<" so a placeholder is kept whole;
            // emptying either side ends in no match.
            while (scr.Length > 0 && proc.Length > 0 && proc[0] == scr[0] && proc[0] != '<')
            {
                proc = proc.Substring(1);
                scr = scr.Substring(1);
                if (string.IsNullOrEmpty(proc)) return false;
                if (string.IsNullOrEmpty(scr)) return false;
                fnd = true;
            }
            // Strips equal trailing characters but stops at ">" for the same reason.
            while (scr.Length > 0 && proc.Length > 0 && proc[proc.Length - 1] == scr[scr.Length - 1] && proc[proc.Length - 1] != '>')
            {
                proc = proc.Substring(0, proc.Length - 1);
                scr = scr.Substring(0, scr.Length - 1);
                if (string.IsNullOrEmpty(proc)) return false;
                if (string.IsNullOrEmpty(scr)) return false;
                fnd = true;
            }
            // Recursion is allowed only if something was stripped, so each call works on shorter
            // text and the recursion ends.
            return fnd && MatchString(ref arguments, proc, scr);
        }

        /// <summary>
        /// Exact structural equality: same key, value and child count, and children equal in the
        /// same order.
        /// </summary>
        private static bool CompareBlocks(MetaTextLine l1, MetaTextLine l2)
        {
            if (l1.Key != l2.Key || l1.KeyValue != l2.KeyValue) return false;
            int i = l1.Nodes.Count;
            int n = l2.Nodes.Count;
            if (i != n) return false;
            for (int k = 0; k < i; k++)
            {
                if (!CompareBlocks(l1.Nodes[k], l2.Nodes[k])) return false;
            }
            return true;
        }

        /// <summary>
        /// Order-insensitive list equality. Each line of l1 consumes one equal line from a copy of
        /// l2; e.g. [A, B] equals [B, A] but [A, A] does not equal [A, B].
        /// </summary>
        private static bool CompareBlocks(IList<MetaTextLine> l1, IList<MetaTextLine> l2)
        {
            int i = l1.Count;
            if (i != l2.Count) return false;
            var temp = new List<MetaTextLine>(l2);
            for (int k = 0; k < i; k++)
            {
                bool found = false;
                for (int j = 0; j < temp.Count; j++)
                {
                    if (CompareBlocks(l1[k],temp[j]))
                    {
                        found = true;
                        temp.RemoveAt(j);
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the most frequent value recorded for message.argument during the last check, or
        /// "" when none was seen.
        /// </summary>
        public string QueryPossibleArgumentValue(string message, string argument)
        {
            return FDataMiner.Query(message, argument);
        }

        /// <summary>
        /// Checks the send target value p of line l. "?activator.X" and "?event.X" are checked
        /// against the Activator and Event descriptors. Otherwise l.Key is looked up as a message:
        /// unknown child arguments get a hint with a delete fix, known ones are recorded in the
        /// data miner, and each argument without a default that is missing gets a hint naming it.
        /// </summary>
        private void ValidateSendTo(IMetaTextLoggingStream reporter, MetaTextLine l, string p)
        {
            if (p.StartsWith("?activator."))
            {
                ValidateMessageParam(reporter, l, p.Substring(11), Activator,
                                        GetErrorText("Error", "08000030"));
            }
            else if (p.StartsWith("?event."))
            {
                ValidateMessageParam(reporter, l, p.Substring(7), Event,
                                        GetErrorText("Error", "08000031"));
            }
            else
            {
                CheckActivatorInCodeTree(reporter, l);
                var md = WorkspaceData.QueryMessageDescriptor(FContext, l.Key, "", 0);
                if (md != null)
                {
                    var cargs = new HashSet<string>();
                    foreach (MetaTextLine arg in l.Nodes)
                    {
                        if (md.QueryArgument(arg.Key) == null)
                        {
                            reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None, arg,
                                                     GetErrorText("Warning",
                                                                  "08000023"),
                                                     new QuickFixDeleteLine(arg, "Удалить неизвестный параметр"));
                        }
                        else
                        {
                            cargs.Add(arg.Key);
                            FDataMiner.Register(l.Key,arg.Key,arg.KeyValue);
                        }
                    }
                    // cargs holds the argument names given on the line, so only required arguments
                    // that are absent are reported.
                    foreach (ArgumentDescriptor arg in md.Arguments)
                    {
                        if (!cargs.Contains(arg.Name) && !arg.HaveDefault)
                            reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None,
                                                     l,
                                                     GetErrorText("Warning",
                                                                  "08000024") + " : " + arg.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Checks each argument of a message line through ValidateSendTo and hints on "-&gt;"
        /// outputs used while sending. It then looks the message up with an empty context and
        /// compares it with Activator and Event using ==. When every argument just forwards the
        /// same-named field, e.g. "Port : ?activator.Port", and the counts match, a warning offers
        /// a shorter form.
        /// </summary>
        private void ValidateSendMessage(IMetaTextLoggingStream reporter, MetaTextLine line)
        {
            foreach (MetaTextLine arg in line.Nodes)
            {
                if (arg.KeyValue.StartsWith("->"))
                {
                    reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.Line, arg,
                                                GetErrorText("Warning", "08000007"));
                }
                ValidateSendTo(reporter, arg, arg.KeyValue);
            }
            var md0 = WorkspaceData.QueryMessageDescriptor("", line.Key, "", 0);
            if (Activator != null && md0 == Activator)
            {
                bool matched = true;
                foreach (MetaTextLine arg in line.Nodes)
                {
                    if (arg.KeyValue != "?activator." + arg.Key)
                    {
                        matched = false;
                        break;
                    }
                }
                // The count check makes sure every argument of the descriptor is forwarded, not
                // just the ones written.
                if (matched && line.Nodes.Count == Activator.Arguments.Count)
                {
                    reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.None, line,
                                                GetErrorText("Warning", "08000018"),
                                                new UseActivatorQuickFix(line));
                }
            }
            if (Event != null && md0 == Event)
            {
                bool matched = true;
                foreach (MetaTextLine arg in line.Nodes)
                {
                    if (arg.KeyValue != "?event." + arg.Key)
                    {
                        matched = false;
                        break;
                    }
                }
                if (matched && line.Nodes.Count == Event.Arguments.Count)
                {
                    reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.None, line,
                                                GetErrorText("Warning", "08000019"),
                                                new UseEventQuickFix(line));
                }
            }
        }

        /// <summary>
        /// Checks a line that carries the address in its value and the message in its children. It
        /// needs both a value and children, and the address is validated unless checkAddress is
        /// false. Try, Receive, Send and Raise children are errors; the first other child triggers
        /// one check of the whole line as a message, and each further one is an error.
        /// </summary>
        private void ValidateSendMessageFormat1(IMetaTextLoggingStream reporter, MetaTextLine line,
            bool checkAddress = true)
        {
            if (line.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, line,
                                         GetErrorText("Error", "08000022"));
            if (string.IsNullOrEmpty(line.KeyValue))
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, line,
                                         GetErrorText("Error", "08000023"));
            else
            {
                if (checkAddress && !ValidateAddress(line.KeyValue, false))
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, line,
                                             GetErrorText("Error", "08000034"));
            }
            bool parsed = false;
            foreach (MetaTextLine item in line.Nodes)
            {
                switch (item.Key)
                {
                    case "Try":
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, line,
                                                 GetErrorText("Error", "08000026"));
                        break;
                    case "Receive":
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, line,
                                                 GetErrorText("Error", "08000020"));
                        break;
                    case "Send":
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, line,
                                                 GetErrorText("Error", "08000016"));
                        break;
                    case "Raise":
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, line,
                                                 GetErrorText("Error", "08000017"));
                        break;
                    default:
                        if (!parsed)
                        {
                            ValidateSendMessage(reporter, line);
                            parsed = true;
                        }
                        else
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, line,
                                                     GetErrorText("Error", "08000024"));
                        break;
                }
            }
        }

        /// <summary>
        /// Descriptor used to resolve "?event." references. It is set from received messages,
        /// expected answers and Await; ValidateReceiveBody clears it after each branch and
        /// ValidateAsync clears it on entry.
        /// </summary>
        private MessageDescriptor Event { get; set; }

        /// <summary>
        /// Descriptor used to resolve "?activator." references. In the shown code it is only set
        /// while a Verify body is validated, and cleared again after each branch there.
        /// </summary>
        private MessageDescriptor Activator { get; set; }

        /// <summary>
        /// True when the line has exactly two children, one of them a Receive with a single branch,
        /// and that branch has exactly one child whose key is not a keyword.
        /// </summary>
        private static bool CheckInvokable(MetaTextLine instr)
        {
            if ((instr.Nodes.Count != 2)) return false;
            var c = instr.QueryNode("Receive");
            if (c == null) return false;
            if (c.Nodes.Count != 1) return false;
            var n = 0;
            foreach (var child in c.Nodes[0].Nodes)
            {
                if (!child.Key.IsKeyword()) n++;
            }
            return n == 1;
        }


        /// <summary>
        /// Checks an On response block. Lines whose key starts with "Call" are checked as procedure
        /// calls; the first Send or Raise is validated and any later one is an error. Continue and
        /// Set pass, and other keys are not checked here.
        /// </summary>
        internal void ValidateOn(IMetaTextLoggingStream reporter, MetaTextLine l)
        {
            if (l.Nodes.Count == 0) return;
            bool handlerParsed = false;
            foreach (var arg in l.Nodes)
            {
                var key = arg.Key;
                if (key.StartsWith("Call"))
                {
                    VerifyCall(reporter, arg);
                    continue;
                }
                switch (key)
                {
                    case "Send":
                        if (handlerParsed)
                        {
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, arg,
                                                     GetErrorText("Error", "08000012"));
                        }
                        else
                        {
                            handlerParsed = true;
                            ValidateSend(reporter, arg);
                        }
                        break;
                    case "Raise":
                        if (handlerParsed)
                        {
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, arg,
                                                     GetErrorText("Error", "08000012"));
                        }
                        else
                        {
                            handlerParsed = true;
                            ValidateRaise(reporter, arg);
                        }
                        break;
                    case "Continue":
                        break;
                    case "Set":
                        break;
                    case "Call":
                        VerifyCall(reporter, arg);
                        break;
                }
            }
        }

        /// <summary>
        /// Checks a Send section in one of two forms. With an empty value the children hold the
        /// step sequence. With a value, that value is the address and the children hold the message
        /// and its reply handling. A non-empty section is recorded in FSendSections before its
        /// children are checked.
        /// </summary>
        private void ValidateSend(IMetaTextLoggingStream reporter, MetaTextLine instr)
        {
            if (instr.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         instr, GetErrorText("Error", "08000015"));
            else
            {
                FSendSections.Add(instr);
                // Empty-value form. parsed marks that the reply part has begun and receiveParsed
                // that a waiting step was seen; Send, Raise, Answer and Invoke are only accepted
                // after parsed.
                if (string.IsNullOrEmpty(instr.KeyValue))
                {
                    bool receiveParsed = false;
                    bool parsed = false;
                    foreach (MetaTextLine argData in instr.Nodes)
                    {
                        switch (argData.Key)
                        {
                            case "Try":
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, argData,
                                                         GetErrorText("Error", "08000026"));
                                break;
                            case "Receive":
                                // Only the first Receive is checked, and only before any other
                                // reply step; any later one is an error.
                                if (!receiveParsed && !parsed)
                                {
                                    ValidateReceive(reporter, argData);
                                    receiveParsed = true;
                                    parsed = true;
                                }
                                else
                                {
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000020"));
                                }

                                break;
                            case "Send":
                                if (parsed)
                                {
                                    ValidateSend(reporter, argData);
                                }
                                else
                                {
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000016"));
                                }
                                break;
                            case "Raise":
                                if (parsed)
                                {
                                    ValidateRaise(reporter, argData);
                                }
                                else
                                {
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000017"));
                                }
                                break;
                            case "Answer":
                                if (parsed)
                                {
                                    ValidateAnswer(reporter, argData);
                                }
                                else
                                {
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000038"));
                                }
                                break;
                            case "Invoke":
                                if (parsed)
                                {
                                    ValidateAsync(reporter, argData);
                                }
                                else
                                {
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000016"));
                                }
                                break;
                            // Set lines before the reply part are passed over without checks.
                            case "Set":
                                if (parsed)
                                    ValidateSet(reporter, argData);
                                break;
                            // Await needs a value and counts as the waiting step, so it cannot
                            // follow a Receive.
                            case "Await":
                                if (string.IsNullOrEmpty(argData.KeyValue))
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000044"));
                                if (receiveParsed)
                                {
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000020"));
                                }
                                else
                                {
                                    parsed = true;
                                    receiveParsed = true;
                                }
                                break;
                            default:
                                DslTemplate t = IsDsl(argData);
                                if (t != null)
                                {
                                    if (receiveParsed)
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000020"));
                                    else
                                    {
                                        VerifyDsl(reporter, argData, t);
                                        // A chained template leaves receiveParsed false, so
                                        // another waiting step may still follow it.
                                        receiveParsed = !t.IsChain;
                                    }
                                    break;
                                }
                                // A procedure call acts as the waiting step here.
                                if (argData.Key.StartsWith("Call "))
                                {
                                    if (receiveParsed && !parsed)
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000020"));
                                    else
                                    {
                                        VerifyCall(reporter, argData);
                                        receiveParsed = true;
                                    }
                                }
                                else if (parsed)
                                {
                                    if (argData.Key.StartsWith("Call "))
                                    {
                                        if (receiveParsed)
                                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                     argData,
                                                                     GetErrorText("Error", "08000020"));
                                        else
                                        {
                                            VerifyCall(reporter, argData);
                                            receiveParsed = true;
                                        }
                                    }
                                    else
                                        ValidateSendMessageFormat1(reporter, argData);
                                }
                                else
                                    ValidateSendMessageFormat1(reporter, argData);
                                break;
                        }
                    }
                    // Child-count hints. A single child suggests the short Send syntax; with two
                    // children a Receive suggests a simpler form, and an invokable shape suggests
                    // UseInvokeExQuickFix.
                    switch (instr.Nodes.Count)
                    {
                        case 1: 
                            reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.None,
                                                     instr, GetErrorText("Warning", "08000002"),
                                                     new UseShortSendSyntaxQuickFix(instr));
                            break;
                        case 2:
                            bool receive = false;
                            foreach (MetaTextLine argData in instr.Nodes)
                                if (argData.Key == "Receive")
                                    receive = true;
                            if (receive)
                            {
                                reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.None,
                                                         instr, GetErrorText("Warning", "08000016"),
                                                         new SimplifySendQuickFix(instr));
                            }
                            if (CheckInvokable(instr))
                            {
                                reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.None,
                                                         instr, GetErrorText("Warning", "08000015"),
                                                         new UseInvokeExQuickFix(instr));
                            }
                            break;
                    }
                }
                else
                {
                    // Value form: the value is the target address, checked with Send rules, so
                    // "unit1, 5" checks "unit1".
                    if (!ValidateAddress(instr.KeyValue, false))
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, instr,
                                                 GetErrorText("Error", "08000034"));
                    // Sending back to the activator's source gets an Info hint with a quick fix
                    // for the Answer construction.
                    if (instr.KeyValue.Trim() == "?activator.SourceId")
                    {
                        reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.None,
                                                instr, GetErrorText("Warning", "08000011"),
                                                new UseAnswerConstructionQuickFix(instr));
                    }
                    if (CheckInvokable(instr))
                    {
                        reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.None,
                                                 instr, GetErrorText("Warning", "08000014"),
                                                 new UseInvokeQuickFix(instr));
                    }
                    // Checks the section's own target value and activator references.
                    ValidateSendTo(reporter, instr, instr.KeyValue);
                    bool sendParsed = false;
                    bool receiveParsed = false;
                    bool receiveVerified = false;
                    foreach (MetaTextLine argData in instr.Nodes)
                    {
                        switch (argData.Key)
                        {
                            case "Receive":
                                if (receiveParsed)
                                {
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000020"));
                                }
                                else
                                {
                                    ValidateReceive(reporter, argData);
                                    receiveParsed = true;
                                }
                                break;
                            // A plain On before any reply step also counts as the sent message, so
                            // a later message line is an error; a later On is only accepted after
                            // an "On ..." line has been seen.
                            case "On":
                                if (!receiveParsed)
                                {
                                    sendParsed = true;
                                    ValidateOn(reporter, argData);
                                    receiveParsed = true;
                                }
                                else
                                {
                                    if (!receiveVerified)
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000020"));
                                    }
                                    else
                                    {
                                        ValidateOn(reporter, argData);
                                    }
                                }
                                break;
                            case "Try":
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, argData,
                                                         GetErrorText("Error", "08000026"));
                                break;
                            case "Send":
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, argData,
                                                         GetErrorText("Error", "08000016"));
                                break;
                            case "Raise":
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, argData,
                                                         GetErrorText("Error", "08000017"));
                                break;
                            case "Answer":
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, argData,
                                                         GetErrorText("Error", "08000038"));
                                break;
                            default:
                                {
                                    DslTemplate t = IsDsl(argData);
                                    if (t != null)
                                    {
                                        if (receiveParsed)
                                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                     argData,
                                                                     GetErrorText("Error", "08000020"));
                                        else
                                        {
                                            VerifyDsl(reporter, argData, t);
                                            receiveParsed = !t.IsChain;
                                        }
                                    }
                                    else if (argData.Key.StartsWith("Call ") || argData.Key.StartsWith("Call<"))
                                    {
                                        if (receiveParsed)
                                        {
                                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                     argData,
                                                                     GetErrorText("Error", "08000020"));
                                        }
                                        else
                                        {
                                            // The call is expanded while being checked here; the
                                            // expanded body is not used.
                                            VerifyCall(reporter, argData,true);
                                            receiveParsed = true;
                                        }
                                    }
                                    else if (argData.Key.StartsWith("On "))
                                    {
                                        // The first "On ..." line sets receiveVerified, after
                                        // which further On blocks are accepted.
                                        if (receiveParsed)
                                        {
                                            if (!receiveVerified)
                                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                         argData,
                                                                         GetErrorText("Error", "08000020"));
                                            else
                                                ValidateOn(reporter, argData);
                                        }
                                        else
                                        {
                                            receiveVerified= true;
                                            ValidateOn(reporter, argData);
                                            receiveParsed = true;
                                        }
                                    }
                                    else
                                    {
                                        // Only one message line per Send is allowed.
                                        if (sendParsed)
                                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                     argData,
                                                                     GetErrorText("Error", "08000019"));
                                        else
                                        {
                                            ValidateSendMessage(reporter, argData);
                                            // The expected answer is looked up as the message key
                                            // plus "Answer"; when found it becomes Event for the
                                            // checks that follow.
                                            var md = WorkspaceData.QueryAnswer(FContext, argData.Key + "Answer", "", 0);
                                            if (md != null)
                                            {
                                                Event = md;
                                            }
                                            sendParsed = true;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks an Invoke section: a target address in the value, one message child and at most
        /// one follow-up action. Event is cleared first so references from an outer step don't
        /// apply, and the section is recorded in FSendSections. Receive and On children are errors
        /// here; Set is always checked.
        /// </summary>
        private void ValidateAsync(IMetaTextLoggingStream reporter, MetaTextLine instr)
        {
            if (instr.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         instr, GetErrorText("Error", "08000015"));
            else
            {
                Event = null;
                FSendSections.Add(instr);
                if (!ValidateAddress(instr.KeyValue, false))
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, instr,
                                             GetErrorText("Error", "08000034"));

                ValidateSendTo(reporter, instr, instr.KeyValue);
                bool messageParsed = false;
                bool sendParsed = false;
                foreach (MetaTextLine argData in instr.Nodes)
                {
                    switch (argData.Key)
                    {
                        case "Receive":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000020"));
                            break;
                        case "On":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000041"));
                            break;
                        case "Try":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000026"));
                            break;
                        // Send, Raise, Answer, Invoke, Call, "Call ..." and non-chained DSL lines
                        // share one follow-up slot tracked by sendParsed.
                        case "Send":
                            if (!sendParsed)
                            {
                                ValidateSend(reporter, argData);
                                sendParsed = true;
                            }
                            else
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000042"));
                            break;
                        case "Set":
                            ValidateSet(reporter, argData);
                            break;
                        case "Raise":
                            if (!sendParsed)
                            {
                                ValidateRaise(reporter, argData);
                                sendParsed = true;
                            }
                            else
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000042"));
                            break;
                        case "Answer":
                            if (!sendParsed)
                            {
                                ValidateAnswer(reporter, argData);
                                sendParsed = true;
                            }
                            else
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000042"));
                            break;
                        case "Invoke":
                            if (!sendParsed)
                            {
                                ValidateAsync(reporter, argData);
                                sendParsed = true;
                            }
                            else
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000042"));
                            break;
                        // Await value "Proto:count" is split at the first colon, e.g.
                        // "Sys.Reply:2" gives "Sys.Reply" and "2". Without a colon the count text
                        // is "1". The count goes to ProjectInfrastructure.ToGeneration with 0 as
                        // the second argument, and a found answer becomes Event.
                        case "Await":
                            if (string.IsNullOrEmpty(argData.KeyValue))
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000044"));
                            else
                            {
                                var val = argData.KeyValue;
                                var idx = val.IndexOf(":", StringComparison.Ordinal);
                                string prot, count;
                                if (idx > 0)
                                {
                                    prot = val.Substring(0, idx).Trim();
                                    count = val.Substring(idx + 1);
                                }
                                else
                                {
                                    prot = val;
                                    count = "1";
                                }
                                var md = WorkspaceData.QueryAnswer(FContext,
                                                                   prot, "",
                                                                   ProjectInfrastructure.ToGeneration(count, 0));
                                if (md != null)
                                {
                                    Event = md;
                                }
                            }
                            break;
                        case "Call":
                            if (!sendParsed)
                            {
                                VerifyCall(reporter, argData);
                                sendParsed = true;
                            }
                            else
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, argData,
                                                        GetErrorText("Error", "08000042"));
                            break;
                        default:
                            DslTemplate t = IsDsl(argData);
                            if (t != null)
                            {
                                if (!sendParsed)
                                {
                                    VerifyDsl(reporter, argData, t);
                                    // A chained template does not use up the follow-up slot.
                                    sendParsed = !t.IsChain;
                                }
                                else
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000042"));
                            }
                            else if (argData.Key.StartsWith("Call "))
                            {
                                if (!sendParsed)
                                {
                                    VerifyCall(reporter, argData);
                                    sendParsed = true;
                                }
                                else
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000042"));

                            }
                            else if (argData.Key.StartsWith("On "))
                            {
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000041"));
                            }
                            else
                            {
                                // Only the first message line is accepted; its "<Key>Answer"
                                // descriptor becomes Event when found.
                                if (messageParsed)
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000019"));
                                else
                                {
                                    ValidateSendMessage(reporter, argData);
                                    {
                                        var md = WorkspaceData.QueryAnswer(FContext,
                                                                           argData.Key + "Answer", "", 0);
                                        if (md != null)
                                        {
                                            Event = md;
                                        }
                                    }
                                    messageParsed = true;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks an Answer section. A non-empty value is an error, but ValidateSendTo still runs
        /// on it. After that: at most one Receive, no nested Try, Send, Raise or Answer, and one
        /// message line. The section is recorded in FSendSections.
        /// </summary>
        internal void ValidateAnswer(IMetaTextLoggingStream reporter, MetaTextLine instr)
        {
            if (instr.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         instr, GetErrorText("Error", "08000015"));
            else
            {
                FSendSections.Add(instr);
                if (!string.IsNullOrEmpty(instr.KeyValue))
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, instr,
                                             GetErrorText("Error", "08000039"));

                ValidateSendTo(reporter, instr, instr.KeyValue);
                bool sendParsed = false;
                bool receiveParsed = false;
                foreach (MetaTextLine argData in instr.Nodes)
                {
                    switch (argData.Key)
                    {
                        case "Receive":
                            if (receiveParsed)
                            {
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000020"));
                            }
                            else
                            {
                                ValidateReceive(reporter, argData);
                                receiveParsed = true;
                            }
                            break;
                        case "Try":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000026"));
                            break;
                        case "Send":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000016"));
                            break;
                        case "Raise":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000017"));
                            break;
                        case "Answer":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000038"));
                            break;
                        // Any other key is the answer message; only the first is accepted.
                        default:
                            if (sendParsed)
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData, GetErrorText("Error", "08000019"));
                            else
                            {
                                ValidateSendMessage(reporter, argData);
                                sendParsed = true;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks a Raise section like Answer, but with no address check and no entry in
        /// FSendSections. A second message line gets its own error text.
        /// </summary>
        private void ValidateRaise(IMetaTextLoggingStream reporter, MetaTextLine instr)
        {
            if (instr.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         instr, GetErrorText("Error", "08000014"));
            else
            {
                bool receiveParsed = false;
                bool sendParsed = false;
                foreach (MetaTextLine argData in instr.Nodes)
                {
                    switch (argData.Key)
                    {
                        case "Receive":
                            if (receiveParsed)
                            {
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000020"));
                            }
                            else
                            {
                                ValidateReceive(reporter, argData);
                                receiveParsed = true;
                            }
                            break;
                        case "Try":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000026"));
                            break;
                        case "Send":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000016"));
                            break;
                        case "Raise":
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     argData,
                                                     GetErrorText("Error", "08000017"));
                            break;
                        default:
                            if (sendParsed)
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         argData,
                                                         GetErrorText("Error", "08000018"));
                            else
                            {
                                ValidateSendMessage(reporter, argData);
                                sendParsed = true;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// A Receive with no branches is reported but still recorded and walked. Exactly one branch
        /// with a single non-keyword child gets a hint suggesting Await.
        /// </summary>
        private void ValidateReceive(IMetaTextLoggingStream reporter, MetaTextLine line)
        {
            if (line.Nodes.Count == 0)
                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                         line, GetErrorText("Error", "08000021"));
            FSendSections.Add(line);
            ValidateReceiveBody(reporter, line);
            if (line.Nodes.Count == 1)
            {
                int n = 0;
                foreach (var verb in line.Nodes[0].Nodes)
                {
                    if (!verb.Key.IsKeyword()) n++;
                }
                if (n == 1)
                {
                    reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None, line,
                                             GetErrorText("Warning", "08000017"),
                                             new UseAwaitQuickFix(line));
                }
            }
        }

        /// <summary>
        /// Validates each branch, then clears Event, and in verify mode Activator, so one branch's
        /// message doesn't leak into the next. Then it looks for redundant neighbours: each branch
        /// is compared with the one right after it, skipping Default, Ignore and Continue branches
        /// and branches without action blocks.
        /// </summary>
        private void ValidateReceiveBody(IMetaTextLoggingStream reporter, MetaTextLine line, bool verify = false)
        {
            foreach (MetaTextLine l in line.Nodes)
            {
                ValidateReceiveBlock(reporter, l, verify);
                Event = null;
                if (verify) Activator = null;
            }
            // n is the index of the last branch, so the inner loop bound min(i + 2, n + 1) gives
            // only j = i + 1.
            int n = line.Nodes.Count - 1;
            for (int i = 0; i < n; i++)
            {
                if (line.Nodes[i].Key == "Default")
                    continue;
                if (line.Nodes[i].Key == "Ignore")
                    continue;
                if (line.Nodes[i].Key == "Continue")
                    continue;
                var block1 = GetActionBlocks(line.Nodes[i]);
                if (block1.Count == 0) continue;
                for (int j = i + 1; j < System.Math.Min(i + 2, n + 1); j++)
                {
                    if (line.Nodes[j].Key == "Default")
                        continue;
                    if (line.Nodes[j].Key == "Ignore")
                        continue;
                    if (line.Nodes[j].Key == "Continue")
                        continue;
                    var block2 = GetActionBlocks(line.Nodes[j]);
                    if (block2.Count == 0) continue;

                    // Neighbours are only compared when their action blocks are equal as multisets
                    // and their Set blocks are both absent or equal.
                    if (CompareBlocks(block1, block2))
                    {
                        var add1 = GetAdditionalBlock(line.Nodes[i]);
                        var add2 = GetAdditionalBlock(line.Nodes[j]);
                        if (add1 != null && add2 == null) continue;
                        if (add1 == null && add2 != null) continue;
                        if (add1 != null)
                        {
                            if (!CompareBlocks(add1, add2)) continue;
                        }
                        var ifBlock1 = GetConditionBlock(line.Nodes[i]);
                        var ifBlock2 = GetConditionBlock(line.Nodes[j]);
                        if (ifBlock1 != null && ifBlock2 != null)
                        {
                            HashSet<string> a1, a2;
                            DetectAssignments(ifBlock1, out a1);
                            DetectAssignments(ifBlock2, out a2);
                            // Branches that capture into different "->" targets are never treated
                            // as redundant.
                            if (!IsEqual(a1, a2)) continue;
                            // E.g. branch i condition {Port:1, Mode:2} and branch j {Port:1} with
                            // the same actions: branch i is covered by j and reported with a quick
                            // fix that removes it.
                            if (IsMoreGeneral(ifBlock1, ifBlock2))
                            {
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, line.Nodes[i],
                                                GetErrorText("Error","08000036") +
                                                " : блок " + line.Nodes[i].Key +
                                                " поглощается блоком " + line.Nodes[j].Key,
                                                new RemoveRedundantSectionQuickFix(line.Nodes[i])
                                                );
                            }
                            else if (CanBeMergedWithOneOf(ifBlock1,ifBlock2))
                            {
                            // Conditions that differ in exactly one value get a hint with
                            // UseOneOfQuickFix.
                            reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None, line.Nodes[i],
                                                GetErrorText("Warning","08000005") +
                                                " : блок " + line.Nodes[i].Key +
                                                " может быть интегрирован в блок " + line.Nodes[j].Key,
                                                new UseOneOfQuickFix(line.Nodes[i])
                                                );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set equality by size and containment; with hash sets as input this is exact equality.
        /// </summary>
        private static bool IsEqual(ICollection<string> s1, ICollection<string> s2)
        {
            if (s1.Count != s2.Count) return false;
            foreach (var s in s1)
            {
                if (!s2.Contains(s)) return false;
            }
            return true;
        }

        /// <summary>
        /// Collects the text after the first "-&gt;" in each direct child's value; e.g. value "5
        /// -&gt; ?p" adds "?p".
        /// </summary>
        private static void DetectAssignments(MetaTextLine c, out HashSet<string> assignments)
        {
            assignments = new HashSet<string>();
            foreach (MetaTextLine item in c.Nodes)
            {
                var idx = item.KeyValue.IndexOf("->", StringComparison.Ordinal);
                if (idx >= 0)
                    assignments.Add(item.KeyValue.Substring(idx + 2).Trim());
            }
        }

        /// <summary>
        /// Checks one Receive branch by its key. Default needs children, and gets a hint unless it
        /// sits under Verify. Ignore, Set and Call keys are accepted (Call is checked). Answer,
        /// Send, Raise and Verify as a branch key are errors. Any other key is an address filter:
        /// "-" means no address, anything else is checked with receive rules, which accept "*".
        /// </summary>
        private void ValidateReceiveBlock(IMetaTextLoggingStream reporter, MetaTextLine l, bool verify = false)
        {
            switch (l.Key)
            {
                case "Default":
                {
                    if (l.Parent.Key != "Verify")
                        reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None, l,
                                             GetErrorText("Warning", "08000012"));
                    if (l.Nodes.Count == 0)
                    {
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, l,
                                                     GetErrorText("Error", "08000009"));
                    }
                    // In a Default branch, once a Send, Raise, Invoke or Answer has appeared only
                    // Set lines may follow.
                    bool argTail = false;
                    foreach (MetaTextLine arg in l.Nodes)
                    {
                        MetaTextLine argData = arg;
                        string argKey = argData.Key;
                        if (argTail)
                        {
                            switch (argKey)
                            {
                                case "Set":
                                    break;
                                default: reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                  argData,
                                                                  GetErrorText("Error", "08000010"));
                                    break;
                            }
                        }
                        else if (argKey.StartsWith("Call"))
                        {
                            VerifyCall(reporter,argData);
                        }
                        else
                        {
                            switch (argKey)
                            {
                                case "Continue":
                                    break;
                                case "Set": break;
                                case "Call":
                                    VerifyCall(reporter, l);
                                    break;
                                case "Send":
                                    argTail = true;
                                    ValidateSend(reporter, argData);
                                    break;
                                case "Raise":
                                    argTail = true;
                                    ValidateRaise(reporter, argData);
                                    break;
                                case "Invoke":
                                    argTail = true;
                                    ValidateAsync(reporter, argData);
                                    break;
                                case "Answer":
                                    argTail = true;
                                    ValidateAnswer(reporter, argData);
                                    break;
                                default:
                                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                             argData,
                                                             GetErrorText("Error", "08000011"));
                                    break;
                            }
                        }
                    }
                    break;
                }

                case "Ignore":
                    break;
                case "Set": break;
                case "Call":
                    VerifyCall(reporter, l);
                    break;
                case "Answer":
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                             l, GetErrorText("Error", "08000005"));
                    break;
                case "Send":
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                             l, GetErrorText("Error", "08000005"));
                    break;
                case "Raise":
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                             l, GetErrorText("Error", "08000006"));
                    break;
                case "Verify":
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                             l, GetErrorText("Error", "08000007"));
                    break;
                default:
                    if (string.IsNullOrEmpty(l.KeyValue))
                    {
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line,
                                                 l, GetErrorText("Error", "08000008"));
                    }
                    // Branch with no address filter: call lines are checked, one Send or Raise is
                    // allowed, and other keys are not checked here.
                    if (l.KeyValue == "-")
                    {
                        bool argTail = false;
                        foreach (MetaTextLine arg in l.Nodes)
                        {
                            MetaTextLine argData = arg;
                            string filterKey = argData.Key;
                            if (filterKey.StartsWith("Call"))
                            {
                                VerifyCall(reporter, argData);
                                continue;
                            }
                            switch (filterKey)
                            {
                                case "Send":
                                    if (argTail)
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000012"));
                                    }
                                    else
                                    {
                                        argTail = true;
                                        ValidateSend(reporter, argData);
                                    }
                                    break;
                                case "Raise":
                                    if (argTail)
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000012"));
                                    }
                                    else
                                    {
                                        argTail = true;
                                        ValidateRaise(reporter, argData);
                                    }
                                    break;
                                case "Continue":
                                    break;
                                case "Set": break;
                                case "Call":
                                    VerifyCall(reporter, argData);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Branch with an address filter. DSL lines and calls are checked first;
                        // then one Send, Invoke, Raise or Answer is allowed.
                        if (!ValidateAddress(l.KeyValue, true))
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Line, l,
                                                     GetErrorText("Error", "08000034"));
                        bool argTail = false;
                        foreach (MetaTextLine arg in l.Nodes)
                        {
                            MetaTextLine argData = arg;
                            string filterKey = argData.Key;
                            DslTemplate t = IsDsl(argData);
                            if (t != null)
                            {
                                VerifyDsl(reporter, argData, t);
                                continue;
                            }
                            if (filterKey.StartsWith("Call"))
                            {
                                VerifyCall(reporter, argData);
                                continue;
                            }
                            switch (filterKey)
                            {
                                case "Send":
                                    if (argTail)
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000012"));
                                    }
                                    else
                                    {
                                        argTail = true;
                                        ValidateSend(reporter, argData);
                                    }
                                    break;
                                case "Invoke":
                                    if (argTail)
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000012"));
                                    }
                                    else
                                    {
                                        argTail = true;
                                        ValidateAsync(reporter, argData);
                                    }
                                    break;
                                case "Raise":
                                    if (argTail)
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000012"));
                                    }
                                    else
                                    {
                                        argTail = true;
                                        ValidateRaise(reporter, argData);
                                    }
                                    break;
                                case "Set": break;
                                case "Continue": break;
                                case "Answer":
                                    if (argTail)
                                    {
                                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                                 argData,
                                                                 GetErrorText("Error", "08000012"));
                                    }
                                    else
                                    {
                                        argTail = true;
                                        ValidateAnswer(reporter, argData);
                                    }
                                    break;
                                case "Call":
                                    VerifyCall(reporter, argData);
                                    break;
                                default:
                                    // Any other key is an expected message; its descriptor becomes
                                    // Event, and under Verify also Activator, for the lines that
                                    // follow in this branch.
                                    Event = ValidateReceiveMessage(reporter, argData);
                                    if (verify) Activator = Event;
                                    break;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Each child must be a header key of the template unless the template accepts variable
        /// content, and every child value is recorded in the data miner under the line key.
        /// Children named by header keys are then checked as nested code blocks. With expand set,
        /// the template transforms clones of the line and of its next sibling, so the document
        /// itself is left unchanged.
        /// </summary>
        private MetaTextLine VerifyDsl(IMetaTextLoggingStream reporter,
            MetaTextLine line, DslTemplate t, bool expand=false)
        {
            foreach (MetaTextLine argData in line.Nodes)
            {
                var a = argData;
                var ma = t.Header.QueryNode(a.Key);
                if (ma == null)
                {
                    if (!t.IsVariableContent)
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                 a, GetErrorText("Error", "08000051"));
                }
                FDataMiner.Register(line.Key, a.Key, a.KeyValue);
            }
            foreach (MetaTextLine m in t.Header.Nodes)
            {
                var p = line.QueryNode(m.Key);
                if (p != null)
                {
                    ValidateCodeBlock(reporter, p);
                }
            }
            // The clones are parented to a fresh empty root, which is what the method returns.
            var expanded = new MetaTextLine(0, "");
            var ev = line.Clone();
            ev.Parent = expanded;
            if (expand)
            {
                if (line.Parent != null)
                {
                    int idx = line.Parent.Nodes.IndexOf(line);
                    var nl = idx + 1 < line.Parent.Nodes.Count ? line.Parent.Nodes[idx + 1].Clone() : null;
                    if (nl != null) nl.Parent = expanded;
                    t.Transform(ev, nl);
                }
                else
                {
                    t.Transform(ev, null);
                }
            }
            return expanded;
        }

        /// <summary>
        /// Checks a Verify section. No branches is an error. A single Default branch gets a
        /// simplification hint. A single other branch with two children gets a removal hint for
        /// each non-Send, non-Raise child that has no children. The body is then validated in
        /// verify mode so Activator follows each matched message. Finally the expected messages of
        /// the branches are compared.
        /// </summary>
        private void ValidateVerify(IMetaTextLoggingStream reporter, MetaTextLine instr)
        {
            switch (instr.Nodes.Count)
            {
                case 0:
                    reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                             instr, GetErrorText("Error", "08000004"));
                    break;
                case 1:
                    if (instr.Nodes[0].Key == "Default")
                    {
                        reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.None,
                                                 instr, GetErrorText("Warning", "08000001"),
                                                 new SimplifyVerifyQuickFix(instr));
                    }
                    else
                    {
                        if (instr.Nodes[0].Nodes.Count == 2)
                        {
                            foreach (MetaTextLine t in instr.Nodes[0].Nodes)
                            {
                                var vi = t;
                                switch (vi.Key)
                                {
                                    case "Raise": break;
                                    case "Send": break;
                                    default:
                                        if (vi.Nodes.Count == 0)
                                        {
                                            reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None,
                                                                         instr,
                                                                         GetErrorText("Warning", "08000004"),
                                                                         new RemoveVerifyQuickFix(instr));
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    break;
            }
            ValidateReceiveBody(reporter, instr, true);
            var lines = new List<MetaTextLine>();
            var vars = new HashSet<string>();
            var send = "";
            bool hasDefault = false;
            // Collects expected message lines from address branches: children other than Raise,
            // Send, Invoke, Answer, Call lines and Set. The first key seen is taken as the primary
            // message.
            foreach (MetaTextLine arg in instr.Nodes)
            {
                if (arg.Key == "Default")
                {
                    hasDefault = true;
                    continue;
                }
                foreach (MetaTextLine av in arg.Nodes)
                {
                    MetaTextLine pv = av;
                    switch (pv.Key)
                    {
                        case "Raise": continue;
                        case "Send": continue;
                        case "Invoke": continue;
                        case "Answer": continue;
                        default:
                            if (pv.Key.StartsWith("Call"))
                                break;
                            if (arg.KeyValue != "-" && pv.Key != "Set")
                            {
                                if (string.IsNullOrEmpty(send)) send = pv.Key;
                                lines.Add(pv);
                                vars.Add(pv.Key);
                            }
                            // Each "-> ?name" capture must also appear in the branch's Set block,
                            // otherwise a hint offers UseActivatorVariableQuickFix.
                            foreach (MetaTextLine pm in pv.Nodes)
                            {
                                var v = pm.KeyValue;
                                if (v.StartsWith("->"))
                                {
                                    v = v.Substring(2).Trim();
                                    if (v.StartsWith("?", StringComparison.InvariantCulture) 
                                        && 
                                        !FindVariableInBlock(arg.QueryNode("Set"), v))
                                                reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None,
                                                                                 pm, GetErrorText("Warning", "08000003"),
                                                                                 new UseActivatorVariableQuickFix(pm));
                                    // не общие переменные, а переменные, объявленные в Set
                                }
                            }
                            break;
                    }
                }
            }

            // With several distinct expected messages and no Default branch, each non-DSL line
            // whose key is not the primary message gets a hint. E.g. branches expecting A, B and A
            // mark the B lines.
            if (vars.Count > 1 && !hasDefault)
            {
                vars.Remove(send);
                foreach (MetaTextLine line in lines)
                {
                    var t = IsDsl(line);
                    if (t == null)
                    {
                        if (vars.Contains(line.Key))
                            reporter.RegisterMessage(Severity.Hint, MetaTextSelectionMode.None,
                                                     line,
                                                     GetErrorText("Warning", "08000010"));
                    }
                }
            }
        }

        /// <summary>
        /// Reports variables never used anywhere under root, skipping "self". An unused variable
        /// with an assignment line is reported on that line; one without a line, such as a module
        /// variable, gets a file-level message with its name.
        /// </summary>
        private void DetectNotUsedVariables(IMetaTextLoggingStream reporter, MetaTextLine root)
        {
            var used = new HashSet<string>();
            CheckVariablesUsage(reporter, used, root);
            foreach (var v in FVariables)
            {
                if (v == "self") continue;
                if (!used.Contains(v))
                {
                    var l = FindAssignment(v);
                    if (l != null)
                        reporter.RegisterMessage(Severity.Error,MetaTextSelectionMode.Line,
                                                l,GetErrorText("Error","08000043"));
                    else
                    {
                        reporter.RegisterMessage(Severity.Error,
                            GetErrorText("Error", "08000043") + ": " + v);
                    }
                }
            }
        }

        /// <summary>
        /// Collects used variable names by substring search in line values. Assignments are not
        /// uses: values starting with "-&gt;" and Set lines are skipped. Call lines are also
        /// checked through their expanded procedure body. In "-" branches of Verify or Receive,
        /// child keys equal to "name" or "&lt;name&gt;" count as uses.
        /// </summary>
        private void CheckVariablesUsage(IMetaTextLoggingStream reporter, ISet<string> usedVariables, MetaTextLine line)
        {
            var value = line.KeyValue;
            if (!value.StartsWith("->") && line.Key != "Set")
            {
                foreach (var v in FVariables)
                {
                    var name = v;
                    if (value.IndexOf(name,StringComparison.Ordinal) >= 0)
                        usedVariables.Add(name);
                }
            }
            DslTemplate t = IsDsl(line);
            if (t != null)
            {
                foreach (MetaTextLine arg in line.Nodes)
                {
                    var a = arg;
                    CheckVariablesUsage(reporter, usedVariables, a);
                }
            }
            else if (line.Key.StartsWith("Call"))
            {
                foreach (MetaTextLine arg in line.Nodes)
                {
                    var a = arg;
                    CheckVariablesUsage(reporter, usedVariables, a);
                }
                // Expanding the call lets variables passed into a procedure count as used by the
                // procedure body.
                var p = VerifyCall(reporter, line, true);
                if (p != null)
                    CheckVariablesUsage(reporter, usedVariables, p);
            }
            else if (line.Key == "Verify" || line.Key == "Receive")
            {
                foreach (MetaTextLine arg in line.Nodes)
                {
                    var a = arg;
                    if (a.KeyValue == "-")
                    {
                        foreach (MetaTextLine x in a.Nodes)
                        {
                            foreach (var name in FVariables)
                            {
                                if (x.Key == name || x.Key == "<" + name + ">")
                                    usedVariables.Add(name);
                            }
                            // Reads Value here rather than KeyValue as elsewhere.
                            value = x.Value;
                            foreach (var name in FVariables)
                            {
                                if (value.IndexOf(name, StringComparison.Ordinal) >= 0)
                                    usedVariables.Add(name);
                            }
                            CheckVariablesUsage(reporter, usedVariables, x);
                        }
                    }
                    else
                    {
                        CheckVariablesUsage(reporter, usedVariables, a);
                    }
                }
            }
            else
            {
                foreach (MetaTextLine arg in line.Nodes)
                {
                    var a = arg;
                    CheckVariablesUsage(reporter, usedVariables, a);
                }
            }
        }

        /// <summary>
        /// Rebuilds the three machine indexes from the States section; a missing States node is a
        /// file-level error. For each transition with a Handler child, e.g. transition "Start :
        /// Running" with Handler "OnStart", it sets FActivators[OnStart] = "Start" and
        /// FSuccessors[OnStart] to the transition keys of state Running. A later transition with
        /// the same handler overwrites the earlier entries.
        /// </summary>
        private void UpdateMachineIndexes(IMetaTextLoggingStream reporter, MetaTextLine sm)
        {
            FActivators.Clear();
            FSuccessors.Clear();
            FMachineHandler.Clear();
            var states = sm.QueryNode("States");
            if (states == null)
                reporter.RegisterMessage(Severity.Error, GetErrorText("Error", "02000002"));
            else
            {
                foreach (var st in states.Nodes)
                {
                    var t = st.QueryNode("Transitions");
                    foreach (var tr in t.Nodes)
                    {
                        var h = tr.QueryNode("Handler");
                        if (h != null)
                        {
                            var name = h.KeyValue;
                            FMachineHandler.Add(name);
                            FActivators[name] = tr.Key;
                            FSuccessors[name] = DetectSuccessors(states, tr.KeyValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the keys of the named state's transitions, or an empty set when the state does
        /// not exist.
        /// </summary>
        private static HashSet<string> DetectSuccessors(MetaTextLine states, string s)
        {
            var st = states.QueryNode(s);
            var result = new HashSet<string>();
            if (st != null)
            {
                var t = st.QueryNode("Transitions");
                foreach (var tr in t.Nodes)
                {
                    result.Add(tr.Key);
                }
            }
            return result;
        }

        /// <summary>
        /// Checks a sequential code block. Once a terminating step appears (Verify, Raise, Answer,
        /// Send, Invoke, On, an "On ..." line or a "Call "/"Call&lt;" line), only Set lines may
        /// follow and anything else is an error. DSL lines and a bare "Call" key do not end the
        /// block.
        /// </summary>
        private void ValidateCodeBlock(IMetaTextLoggingStream reporter, MetaTextLine l)
        {
            bool exceptCaused = false;
            foreach (MetaTextLine arg in l.Nodes)
            {
                if (exceptCaused)
                {
                    switch (arg.Key)
                    {
                        case "Set":
                            break;
                        default:
                            reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                     arg,
                                                     GetErrorText("Error", "08000002"));
                            break;
                    }
                }
                else
                    switch (arg.Key)
                    {
                        case "Try":
                            ValidateTry(reporter, arg);
                            break;

                        case "Except":
                            ValidateExcept(reporter, arg);
                            break;

                        case "Verify":
                            ValidateVerify(reporter, arg);
                            exceptCaused = true;
                            break;

                        case "Call":
                            VerifyCall(reporter, arg);
                            break;

                        case "Set":
                            break;

                        // Send and Raise also get the captured-event usage check; for Send it runs
                        // after ValidateSend.
                        case "Raise":
                            ValidateRaise(reporter, arg);
                            CheckEventVariableUsage(reporter,arg);
                            exceptCaused = true;
                            break;

                        case "Answer":
                            ValidateAnswer(reporter, arg);
                            exceptCaused = true;
                            break;

                        case "Send":
                            ValidateSend(reporter, arg);
                            exceptCaused = true;
                            CheckEventVariableUsage(reporter, arg);
                            break;

                        case "Invoke":
                            ValidateAsync(reporter, arg);
                            exceptCaused = true;
                            break;

                        case "On":
                            ValidateOn(reporter, arg);
                            exceptCaused = true;
                            break;

                        // Any other key must be a DSL template, an "On ..." line or a procedure
                        // call; everything else is an error.
                        default:
                            DslTemplate t = IsDsl(arg);
                            if (t != null)
                            {
                                VerifyDsl(reporter, arg, t);
                            }
                            else if (arg.Key.StartsWith("On "))
                            {
                                ValidateOn(reporter, arg); // реальные строки с On
                                exceptCaused = true;
                            }
                            else if (arg.Key.StartsWith("Call ") || arg.Key.StartsWith("Call<"))
                            {
                                VerifyCall(reporter, arg);
                                exceptCaused = true;
                            }
                            else
                                reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None,
                                                         arg, GetErrorText("Error", "08000003"));
                            break;
                    }

            }
        }

        /// <summary>
        /// Replaces FModuleVariables with the child keys of the module's Connections and Properties
        /// sections; either section may be missing.
        /// </summary>
        private void DetectVariableNames(MetaTextLine line)
        {
            FModuleVariables.Clear();
            MetaTextLine t = line.QueryNode("Connections");
            if (t != null)
            {
                foreach (MetaTextLine item in t.Nodes)
                {
                    MetaTextLine l = item;
                    FModuleVariables.Add(l.Key);
                }
            }
            t = line.QueryNode("Properties");
            if (t != null)
            {
                foreach (MetaTextLine item in t.Nodes)
                {
                    MetaTextLine l = item;
                    FModuleVariables.Add(l.Key);
                }
            }
        }

        /// <summary>
        /// Generates candidate procedures into a Temp folder under root. Any old folder is deleted
        /// and recreated, then FUsed is reset. The handler tree is scanned, writing one template
        /// per message pair, and the results are loaded into FPossibleProcedures. The folder is
        /// deleted again, so only the loaded descriptors remain.
        /// </summary>
        private void GenerateProtocolProcedures(string root, MetaTextLine line)
        {
            var tmp = root + "\\Temp";
            if (Directory.Exists(tmp))
                Directory.Delete(tmp, true);

            if (!Directory.Exists(tmp))
                Directory.CreateDirectory(tmp);

            FUsed.Clear();
            ScanHandler(line, tmp);
            LoadPossibleProcedures(tmp);

            if (Directory.Exists(tmp))
                Directory.Delete(tmp, true);
        }

        /// <summary>
        /// Finds lines whose value starts with "Send" and that have exactly one message child. The
        /// child key is split at its last dot, e.g. "Net.Ping" gives protocol "Net" and message
        /// "Ping". A trailing "Answer" is removed so a request and its answer share one template.
        /// Other lines are searched recursively; Send lines are not.
        /// </summary>
        private void ScanHandler(MetaTextLine line, string tempDir)
        {
            foreach (var l in line.Nodes)
            {
                var t = l.KeyValue;
                if (t.StartsWith("Send"))
                {
                    if (l.Nodes.Count == 1)
                    {
                        // 1) находим полноразмерное имя (Protocol + MessageName)
                        var ch = l.Nodes[0];
                        var f = ch.Key;
                        var idx = f.LastIndexOf('.');
                        // A key without a dot, or starting with one, is skipped.
                        if (idx > 0)
                        {
                            var protocol = f.Substring(0, idx);
                            var msgName = f.Substring(idx + 1);
                            if (msgName.EndsWith("Answer")) msgName = msgName.Substring(0, msgName.Length - 6);
                            var dirName = ProjectInfrastructure.UnitNameOf(protocol);
                            var test = protocol + "." + msgName;
                            // 2) проверяем, что такие пытались уже генерировать
                            if (!FUsed.Contains(test))
                            {
                                // FUsed makes sure each protocol.message pair is generated once
                                // per scan.
                                FUsed.Add(test);
                                CreateDirectTemplate(FContext, tempDir, protocol, msgName, dirName);
                            }
                        }
                    }
                }
                else
                    ScanHandler(l, tempDir);
            }
        }

        /// <summary>
        /// Groups matching send sections greedily. Each section that has not been absorbed is
        /// compared with all later ones; a match counts toward the earlier section and marks the
        /// later one so it doesn't start its own group. The first match's placeholder map is kept
        /// for the quick fix. A section matched by more than two later sections gets an Info
        /// message with CreateProcedureQuickFix.
        /// </summary>
        private void CompareSendSections(IMetaTextLoggingStream reporter)
        {
            int n = FSendSections.Count;
            var sendVariants = new IDictionary<string, string>[n];
            var sendCount = new int[n];
            var filter = new bool[n];
            for (int i = 0; i < n; i++) filter[i] = true;
            for (int i = 0; i < n; i++)
            {
                if (!filter[i]) continue;
                MetaTextLine g = FSendSections[i];
                for (int j = i + 1; j < n; j++)
                {
                    MetaTextLine h = FSendSections[j];
                    var args1 = new Dictionary<string, string>();
                    var args2 = new Dictionary<string, string>();
                    // Reset so each pair names its placeholders from "v1".
                    FCounter = 0;
                    if (MatchBlocks(g, h, ref args1, ref args2))
                    {
                        if (sendCount[i] == 0)
                            sendVariants[i] = args1;
                        sendCount[i]++;
                        filter[j] = false;
                    }
                }
            }
            for (int i = 0; i < n; i++)
                if (sendCount[i] > 2)
                {
                    reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.None, FSendSections[i],
                        GetErrorText("Warning", "08000009") + " " + sendCount[i] + " раз. Рекомендуется создать процедуру.",
                        new CreateProcedureQuickFix(FSendSections[i], Path.GetDirectoryName(FileName), sendVariants[i])
                        );
                }

        }

        /// <summary>
        /// Structural match in which values may differ if they differ consistently. Each new
        /// differing pair (a, b) gets a fresh placeholder in both maps, and later occurrences must
        /// map to the same one. E.g. "Send u1 {Port:5}" and "Send u2 {Port:7}" give u1/u2 as "v1"
        /// and 5/7 as "v2". Keys must match exactly, and children are paired by key.
        /// </summary>
        private bool MatchBlocks(MetaTextLine l1, MetaTextLine l2, ref Dictionary<string, string> args1, ref Dictionary<string, string> args2)
        {
            if (l1.Key != l2.Key) return false;
            var v1 = l1.KeyValue;
            var v2 = l2.KeyValue;
            if (v1 != v2)
            {
                string v;
                if (args1.TryGetValue(v1, out v))
                {
                    v1 = v;
                    if (v1 != v2)
                    {
                        if (args2.TryGetValue(v2, out v))
                        {
                            v2 = v;
                            if (v1 != v2)
                                return false;
                        }
                        else
                        {
                            // The second block's value is bound to the placeholder already chosen
                            // for the first block's value.
                            args2.Add(l2.KeyValue, v1);
                        }
                    }
                }
                else
                {
                    if (args2.TryGetValue(v2, out v))
                    {
                        v2 = v;
                        if (v1 != v2)
                            return false;
                    }
                    else
                    {
                        FCounter++;
                        var x = "v" + FCounter;
                        args1.Add(l1.KeyValue, x);
                        args2.Add(l2.KeyValue, x);
                    }
                }
            }
            // Child counts must agree, so an extra line on either side breaks the match.
            if (l1.Nodes.Count != l2.Nodes.Count) return false;
            foreach (MetaTextLine item in l1.Nodes)
            {
                MetaTextLine q = l2.QueryNode(item.Key);
                if (q == null) return false;
                if (!MatchBlocks(item, q, ref args1, ref args2)) return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the file's handler sections with the machine's handlers. A section the machine
        /// never references is an error with a remove fix. A machine handler with no section gets a
        /// create fix, anchored on FRoot when there is one.
        /// </summary>
        private void ValidateHandlersUsage(IMetaTextLoggingStream reporter)
        {
            foreach (var handler in FHandlers)
            {
                if (!FMachineHandler.Contains(handler.Name))
                {
                    reporter.RegisterMessage(Severity.Error, GetErrorText("Error", "08000047") + " " + handler.Name, 
                        new RemoveHandlerQuickFix(handler.Name, FRoot.QueryNode(handler.Name)));
                }
            }
            foreach (var h in FMachineHandler)
            {
                // Machine handlers with no section in the file are reported.
                if (FHandlers.Count <= 0 || FHandlers.Find(x => x.Name == h) == null)
                {
                    if (FRoot != null)
                        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.None, FRoot,
                                                 GetErrorText("Error", "08000050") + " " + h, 
                                                 new CreateHandlerQuickFix(h,FRoot));
                    else
                        reporter.RegisterMessage(Severity.Error,
                                                 GetErrorText("Error", "08000050") + " " + h, 
                                                 new CreateHandlerQuickFix(h,null));
                }
            }
        }

        /// <summary>
        /// Reads machine.cpp and calls SelectContextVariableName for each "SetContextVariable"
        /// occurrence, which can register the first argument as a variable.
        /// </summary>
        private void ScanMachineSource(string path)
        {
            using (var reader = new StreamReader(File.OpenRead(path)))
            {
                var text = reader.ReadToEnd();
                LoadEnumerationsAndArrays(text);
                int pos = 0;
                while (pos != -1)
                {
                    pos = text.IndexOf("SetContextVariable", pos, StringComparison.Ordinal);
                    // SelectContextVariableName returns the '(' position, which moves the search
                    // forward; if no '(' follows, it returns -1, and that ends the loop.
                    if (pos >= 0)
                    {
                        pos = SelectContextVariableName(pos, text);
                    }
                }
            }
        }

        private static void LoadEnumerationsAndArrays(string text)
        {
        }
        /// <summary>
        /// 18 is the length of "SetContextVariable", so the search for "(" starts right after the
        /// name. The first argument is the text between "(" and the next ",", e.g. ("Mode", x)
        /// gives "\"Mode\"", which SimplifyExpression turns into "Mode". Returns the "(" position,
        /// or -1 when there is none.
        /// </summary>
        private int SelectContextVariableName(int k, string text)
        {
            k += 18;
            k = text.IndexOf("(", k, StringComparison.Ordinal);
            if (k > 0)
            {
                int p = text.IndexOf(",", k + 1, StringComparison.Ordinal);
                if (p > 0)
                {
                    var tmp = text.Substring(k + 1, p - k - 1).Trim();
                    var s = SimplifyExpression(tmp, text);
                    if (!string.IsNullOrEmpty(s))
                        AddVariable(s,null);
                }
            }
            return k;
        }

        private static string SimplifyExpression(string tmp, string text)
        {
            tmp = tmp.Trim();
            // Only arguments starting with a double quote are considered; anything else yields ""
            // and registers no variable.
            if (!tmp.StartsWith("\"")) return "";
            // A complete quoted literal becomes its inner text.
            if (tmp.StartsWith("\"") && tmp.EndsWith("\"")) return tmp.Substring(1, tmp.Length - 2);
            if (tmp.EndsWith("]"))
            {
                var ix = tmp.IndexOf("[", StringComparison.Ordinal);
                if (ix <= 0) return "";
                var index = tmp.Substring(ix + 1, tmp.Length - ix - 2);
                var idx = EvalIndex(text, index);
                if (idx < 0) return "";
                return EvalArrayItem(text, tmp.Substring(0, ix), idx);
            }
            var j = text.IndexOf(tmp, StringComparison.Ordinal);
            if (j > 0)
            {
                var i = text.IndexOf("=", j, StringComparison.Ordinal);
                return SelectString(text, i);
            }
            return tmp;
        }

        private static string EvalArrayItem(string text, string item, int idx)
        {
            return "";
        }

        private static int EvalIndex(string text, string index)
        {
            if (index.StartsWith("(unsigned)")) index = index.Substring(10).Trim();
            if (index.StartsWith("(int)")) index = index.Substring(5).Trim();
            if (index.StartsWith("(") && index.EndsWith(")")) index = index.Substring(1, index.Length - 2).Trim();
            var idx = index.IndexOf("::", StringComparison.Ordinal);
            if (idx > 0)
            {
                var el = index.Substring(0, idx);
                var i = index.Substring(idx + 2);
                return EvalEnumValue(text, el, i);
            }
            return -1;
        }

        private static int EvalEnumValue(string text, string sEnum, string sValue)
        {
            return -1;
        }

        /// <summary>
        /// Takes the rest of the line after position y, trims it, drops one trailing ";" and
        /// surrounding double quotes; e.g. text = "abc"; gives abc.
        /// </summary>
        private static string SelectString(string text, int y)
        {
            var i = y;
            while (text[i] != '\n') i++;
            var s = text.Substring(y + 1, i - y - 1).Trim();
            if (s.EndsWith(";")) s = s.Substring(0, s.Length - 1);
            if (s.StartsWith("\"") && s.EndsWith("\""))
                return s.Substring(1, s.Length - 2);
            return s.Trim();
        }

        /// <summary>
        /// Looks up the transition key recorded for a handler during the last machine scan.
        /// </summary>
        public bool TryGetActivator(string name, out string value)
        {
            return FActivators.TryGetValue(name, out value);
        }

        /// <summary>
        /// Returns the stored successor set itself, not a copy.
        /// </summary>
        public bool TryGetSuccessor(string name, out HashSet<string> value)
        {
            return FSuccessors.TryGetValue(name, out value);
        }

        /// <summary>
        /// Validates a file outside the normal check. It sets FileName, loads procedures from its
        /// Templates folder and resets variables. The text is read with the detected encoding in a
        /// share mode that allows others to keep writing, split on "\n" and parsed; ValidateRoot
        /// runs only when parsing produced a root.
        /// </summary>
        public void ValidateFile(IMetaTextLoggingStream reporter, string fname)
        {
            FileName = fname;
            var dir = Path.GetDirectoryName(fname);
            var incdir = Path.Combine(dir, "Templates");
            LoadProcedures(reporter, incdir);
            ClearVariables();
            var enc = EncodingType.GetType(fname);
            string text;
            using (TextReader reader = new StreamReader(File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), enc))
            {
                text = reader.ReadToEnd();
            }
            var strings = new List<string>();
            strings.AddRange(text.Split('\n'));
            var root = MetaTextParser.Parse(strings, reporter);
            if (root != null)
                ValidateRoot(root, reporter);
        }

        private static void ClearFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        /// <summary>
        /// Static, so the generated protocol.message pairs are shared by all instances;
        /// GenerateProtocolProcedures clears it before each scan.
        /// </summary>
        private static readonly HashSet<string> FUsed = new HashSet<string>();

        /// <summary>
        /// Last dot-separated segment, e.g. "Sys.Net" gives "Net"; text without a dot, or whose
        /// only dot is at position 0, is returned unchanged.
        /// </summary>
        private static string GetProtocolLastPartName(string protocol)
        {
            var idx = protocol.LastIndexOf(".", StringComparison.Ordinal);
            return idx > 0 ? protocol.Substring(idx + 1) : protocol;
        }

        /// <summary>
        /// Writes a two-step procedure for a message that has an answer; nothing is written unless
        /// both the message and "&lt;message&gt;Answer" exist in the context. The procedure takes
        /// Unit plus the union of request and answer argument names. Step 1 sends the request to
        /// &lt;Unit&gt; with each argument bound to its placeholder, and step 2 receives the answer
        /// the same way, so FindPossibleProcedureEntry can bind real values.
        /// </summary>
        private static void CreateDirectTemplate(string context,string includeDir, string protocol, string message, string unit)
        {
            var md = WorkspaceData.QueryMessageDescriptor(context, protocol + "." + message, "", 0);
            if (md == null) return;
            var ma = WorkspaceData.QueryAnswer(context,
                                                protocol + "." + message + "Answer", "", 0);
            if (ma == null) return;
            var path = includeDir + "\\" + message + ".utx";
            string msg = message;
            // On a name clash the file is prefixed with the protocol's last segment, e.g. existing
            // "Ping.utx" with protocol "Sys.Net" gives "NetPing.utx". An old file under that name
            // is deleted first because the file is opened with CreateNew.
            if (File.Exists(path))
            {
                msg = GetProtocolLastPartName(protocol) + message;
                path = includeDir + "\\" + msg + ".utx";
                ClearFile(path);
            }
            using (TextWriter writer = new StreamWriter(File.Open(path, FileMode.CreateNew),
                Encoding.GetEncoding(1251)))
            {
                writer.WriteLine("; Обеспечивает проверку работы команды " + md.Name + " (позитивный сценарий)");
                writer.WriteLine("Procedure: " + msg);
                writer.WriteLine("  Unit    | Исполняющий команду модуль");
                var dcn = new List<string>();
                foreach (ArgumentDescriptor m in md.Arguments)
                {
                    writer.WriteLine("  " + m.Name + " | " + m.Description);
                    dcn.Add(m.Name);
                }
                // Answer arguments already listed among the request arguments are not declared
                // twice.
                foreach (ArgumentDescriptor m in ma.Arguments)
                {
                    if (!dcn.Contains(m.Name))
                        writer.WriteLine("  " + m.Name + " | " + m.Description);
                }
                writer.WriteLine("Template  ; Тело процедуры");
                writer.WriteLine("  1 : Send <Unit>");
                writer.WriteLine("    " + protocol + "." + message + " : " + md.Generation);
                foreach (ArgumentDescriptor m in md.Arguments)
                {
                    writer.WriteLine("      " + m.Name + " : <" + m.Name + ">");
                    
                }
                writer.WriteLine("  2 : Receive <Unit> ");
                writer.WriteLine("    " + protocol + "." + ma.Name + " : " + ma.Generation);
                foreach (ArgumentDescriptor m in ma.Arguments)
                {
                    writer.WriteLine("      " + m.Name + " : <" + m.Name + ">");
                }
            }
        }

        /// <summary>
        /// Delegates to the DSL controller's pattern over its templates.
        /// </summary>
        internal Regex GetDslRegEx()
        {
            return FController.GetDslRegEx();
        }


        /// <summary>
        /// Counts how often each distinct value was recorded.
        /// </summary>
        private class DataMiningHive
        {
            private readonly Dictionary<string, int> FValues = new Dictionary<string, int>();

            public void Add(string s)
            {
                int n;
                if (FValues.TryGetValue(s, out n))
                    FValues[s] = n + 1;
                else
                    FValues.Add(s,1);
            }

            /// <summary>
            /// Returns the first key in enumeration order whose count equals the maximum, so ties
            /// go to the earliest-enumerated value. Hives are only created in Register, which adds
            /// a value right away, so Max never runs on an empty set.
            /// </summary>
            public string QueryMostCommon()
            {
                return FValues.FirstOrDefault(x => x.Value == FValues.Values.Max()).Key;
            }
        }

        /// <summary>
        /// Groups recorded values by "message.argument" key; cleared in BeforeCheck, so it reflects
        /// one check.
        /// </summary>
        private class DataMiner
        {
            private readonly Dictionary<string, DataMiningHive> FMessages = new Dictionary<string, DataMiningHive>();

            /// <summary>
            /// E.g. Register("Net.Ping", "Port", "5") counts "5" under key "Net.Ping.Port",
            /// creating the hive on first use.
            /// </summary>
            public void Register(string message, string argument, string value)
            {
                var k = message + "." + argument;
                DataMiningHive t;
                if (!FMessages.TryGetValue(k, out t))
                {
                    t = new DataMiningHive();
                    FMessages[k] = t;
                }
                t.Add(value);
            }

            /// <summary>
            /// Returns "" for a key never registered, otherwise the most common value.
            /// </summary>
            public string Query(string message, string argument)
            {
                var k = message + "." + argument;
                DataMiningHive t;
                if (!FMessages.TryGetValue(k, out t)) return string.Empty;
                return t.QueryMostCommon();
            }

            public void Clear()
            {
                FMessages.Clear();
            }
        }
    }
}
