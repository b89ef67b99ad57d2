/*
 * Checks test scripts held as MetaText line trees and reports warnings and hints, most with quick
 * fixes, through an IMetaTextLoggingStream. BeforeCheck resets the per-file state.
 * ValidateScriptSteps then walks the steps in document order and hands each command to its own
 * validator. Those validators look up message descriptors in WorkspaceData and procedure
 * descriptors loaded by LoadProcedures. As they go, they record the variables that Set, SetTo,
 * Intercept, Repeat and out arguments introduce, so later steps can refer to them. A second path
 * matches runs of script steps against procedure bodies (CheckEquivalence, MatchStep, Match,
 * MatchString), binding argument placeholders, and suggests replacing those steps with a call.
 * GenerateProtocolProcedures creates candidate procedures in a temporary folder, loads them as
 * PossibleProcedures and then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Zalnovel.Ai;
using Zalnovel.Ai.Validator;
using Zalnovel.Core;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.TestManagement.Generators;
using Zalnovel.Ide.Plugins.TestManagement.QuickFixes;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Platform;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement
{
  /// <summary>
  /// Variable knowledge builds up while steps are validated, so a step is checked only against
  /// names introduced by the steps visited before it. A reference that comes ahead of its
  /// definition is therefore reported.
  /// </summary>
  public class CommonTestValidator : DeclarativeValidator
  {
    #region Поля

    /// <summary>
    /// Maps a key to a variable name. ValidatePossibleVariableEntry looks up literal values among
    /// the keys, and CheckInterceptedObject searches the values to map a variable back to its key.
    /// </summary>
    protected readonly Dictionary<string, string> FGlobals = new Dictionary<string, string>();
    /// <summary>
    /// Iterator prefixes: HasIterator accepts any name that begins with one of these entries.
    /// BeforeCheck empties the list.
    /// </summary>
    protected readonly List<string> FIterators = new List<string>();
    /// <summary>
    /// Real procedures keyed by descriptor Name. LoadProcedures fills it with descriptors that have
    /// at least one step. ValidateCall and the replacement search read it.
    /// </summary>
    protected readonly Dictionary<string, ProcedureDescriptor> FProcedures = new Dictionary<string, ProcedureDescriptor>();
    /// <summary>
    /// Candidate procedures whose names are not already in FProcedures. They are matched like real
    /// ones but reported with a different warning text.
    /// </summary>
    private readonly Dictionary<string, ProcedureDescriptor> FPossibleProcedures = new Dictionary<string, ProcedureDescriptor>();
    /// <summary>
    /// Known variable names kept without their enclosing delimiters. BeforeCheck seeds the list
    /// with Empty and self, so those two are accepted in every file.
    /// </summary>
    protected readonly List<string> FVariables = new List<string>();
    /// <summary>
    /// The line that first introduced each variable. Later assignments never replace it, so a
    /// variable resolves to its earliest definition.
    /// </summary>
    private readonly Dictionary<string, MetaTextLine> FAssigments = new Dictionary<string, MetaTextLine>();
    /// <summary>
    /// Seeded with every procedure name LoadProcedures keeps. ReportWarningAboutNotUsedProcedures
    /// reports each remaining entry against that procedure's file.
    /// </summary>
    protected readonly HashSet<string> FNotUsedProcedures = new HashSet<string>();
    /// <summary>
    /// Project context of the file being checked. Every WorkspaceData message descriptor lookup in
    /// this pass receives it.
    /// </summary>
    protected string FContext;
    /// <summary>
    /// Include folder path. IncludeRoot computes it on first use and caches it here.
    /// </summary>
    protected string FIncludeRoot;
    /// <summary>
    /// When set, GetProcRegEx returns it as is. LoadProcedures resets it to null whenever the
    /// procedure set changes.
    /// </summary>
    protected Regex FProcRegex;
    /// <summary>
    /// Cache for GetVariablesRegExp. It is set to null whenever a new variable is added and in
    /// BeforeCheck, so the pattern is rebuilt from the current list.
    /// </summary>
    private Regex FVariablesRegex;

    /// <summary>
    /// Passes the assembly, pattern name and messages straight to DeclarativeValidator. Per-file
    /// state starts empty and is filled later by BeforeCheck and the validators.
    /// </summary>
    public CommonTestValidator(Assembly assembly, string patternName, string messages)
      : base(assembly, patternName, messages)
    {
    }

    #endregion

    #region Свойства

    /// <summary>
    /// Returns the live list rather than a copy, so callers that add prefixes change what
    /// HasIterator accepts.
    /// </summary>
    public IList<string> Iterators
    {
      get { return FIterators; }
    }

    #endregion

    /// <summary>
    /// Runs before each file is checked. It resets the variable, iterator, global and assignment
    /// state but leaves the loaded procedures alone, so LoadProcedures must be called separately
    /// when the include folder changes.
    /// </summary>
    protected override void BeforeCheck(IMetaTextLoggingStream reporter)
    {
      base.BeforeCheck(reporter);
      // The context depends on FileName, so it is recomputed here before any descriptor lookup of
      // this pass.
      FContext = ProjectInfrastructure.ContextOf(FileName);
      FIterators.Clear();
      FVariables.Clear();
      FVariables.Add("Empty");
      FVariables.Add("self");
      FGlobals.Clear();
      FAssigments.Clear();
      // The variable list was just rebuilt, so any cached pattern built from the previous file's
      // names is dropped.
      FVariablesRegex = null;
    }

    #region IncludeRoot

    /// <summary>
    /// Derives the directory from FileName and appends \Include unless the directory already ends
    /// with it. For example, Tests\Suite\a.utx gives Tests\Suite\Include, while
    /// Tests\Suite\Include\p.utx keeps Tests\Suite\Include. The result is cached once it is
    /// non-empty.
    /// </summary>
    public string IncludeRoot
    {
      get
      {
        if (String.IsNullOrEmpty(FIncludeRoot))
        {
          FIncludeRoot = Path.GetDirectoryName(FileName);
          if (!FIncludeRoot.EndsWith(@"\Include")) FIncludeRoot += @"\Include";
        }
        return FIncludeRoot;
      }
    }

    #endregion

    #region ProcRegex

    /// <summary>
    /// Returns the cached FProcRegex when one is present. Otherwise it builds a pattern from the
    /// current procedure names through RegexConstructor on each call and does not store it.
    /// </summary>
    public Regex GetProcRegEx()
    {
      if (FProcRegex != null) return FProcRegex;
      return RegexConstructor.Create<ProcedureDescriptor>(FProcedures.Keys);
    }

    #endregion

    /// <summary>
    /// Builds one alternation of all known variables, each wrapped in angle brackets, with spaces
    /// turned into \s and hyphens escaped. For example, Empty, self and "my var" give
    /// (&lt;Empty&gt;|&lt;self&gt;|&lt;my\svar&gt;). The result is cached until a new variable
    /// arrives. It returns null only when the list is empty.
    /// </summary>
    public Regex GetVariablesRegExp()
    {
      if (FVariablesRegex != null) return FVariablesRegex;
      if (FVariables.Count > 0)
      {
        String variables = "(";
        String s;
        foreach (String variable in FVariables)
        {
          s = variable.Replace(" ", "\\s").Replace("-", "\\-");
          // Brackets are added only when the name has neither a leading "<" nor a trailing ">"; a
          // name that has just one of them is used unchanged.
          if (!s.StartsWith("<") && !s.EndsWith(">")) s = "<" + s + ">";
          variables = variables + s + "|";
        }
        // Drops the trailing "|" left by the loop before closing the group.
        variables = variables.Substring(0, variables.Length - 1);
        variables += ")";
        return FVariablesRegex = new Regex(variables);
      }
      return null;
    }

    #region Variables

    /// <summary>
    /// Exposes the live list, so anything added through it is also seen by HasVariable and by the
    /// next regex rebuild. The cached regex is not cleared by such additions.
    /// </summary>
    public IList<string> Variables
    {
      get { return FVariables; }
    }

    #endregion

    /// <summary>
    /// Records a variable and the line that defines it. Null or empty input is ignored. The name is
    /// trimmed, and when MetaText.IsVariable accepts it, its first and last characters are dropped,
    /// so the bracketed and bare forms share one entry. A name that is new invalidates the cached
    /// regex. Only the first defining line is kept.
    /// </summary>
    protected void AddVariable(string var, MetaTextLine l)
    {
      if (string.IsNullOrEmpty(var)) return;
      var = var.Trim();
      if (MetaText.IsVariable(var)) var = var.Substring(1, var.Length - 2);
      if (!FVariables.Contains(var))
      {
        FVariables.Add(var);
        FVariablesRegex = null;
      }
      if (!FAssigments.ContainsKey(var))
      {
        FAssigments.Add(var, l);
      }
    }

    /// <summary>
    /// Uses the same trimming and delimiter stripping as AddVariable, so a lookup finds the key
    /// that AddVariable stored. Returns null when the variable was never assigned.
    /// </summary>
    private MetaTextLine FindAssignment(string var)
    {
      var = var.Trim();
      if (MetaText.IsVariable(var)) var = var.Substring(1, var.Length - 2);
      if (FAssigments.ContainsKey(var))
      {
        return FAssigments[var];
      }
      return null;
    }

    /// <summary>
    /// Exact, case-sensitive lookup with no trimming or delimiter stripping. Callers pass names
    /// already reduced, for example through GetVariableName.
    /// </summary>
    public bool HasVariable(string x)
    {
      return FVariables.Contains(x);
    }

    /// <summary>
    /// Prefix test: iterator "item" accepts "item.Name" but also "items", because any name starting
    /// with an entry matches.
    /// </summary>
    protected bool HasIterator(string x)
    {
      foreach (var iterator in FIterators)
      {
        if (x.StartsWith(iterator)) return true;
      }
      return false;
    }

    #region NotUsedProcedures

    /// <summary>
    /// Exposes the live set; entries present at report time each produce one hint.
    /// </summary>
    public IEnumerable<string> NotUsedProcedures
    {
      get { return FNotUsedProcedures; }
    }

    #endregion

    #region Procedures

    public IDictionary<string, ProcedureDescriptor> Procedures
    {
      get { return FProcedures; }
    }

    public IDictionary<string, ProcedureDescriptor> PossibleProcedures
    {
      get { return FPossibleProcedures; }
    }

    #endregion

    /// <summary>
    /// Rebuilds the real procedure set from every *.utx file in incdir, using the full path as the
    /// IdeCache descriptor key. Descriptors with zero steps are skipped. Each kept name is also
    /// marked as not used. If the folder is missing, the procedure state is left empty.
    /// </summary>
    public void LoadProcedures(String incdir)
    {
      FNotUsedProcedures.Clear();
      FProcedures.Clear();
      // The procedure names are changing, so a regex built for the old set must not be returned by
      // GetProcRegEx.
      FProcRegex = null;
      if (!Directory.Exists(incdir)) return;
      String procId;
      ProcedureDescriptor p;
      foreach (string s in Directory.GetFiles(incdir, "*.utx"))
      {
        procId = s;
        p = IdeCache.QueryDescriptor<ProcedureDescriptor>(procId);
        if (p.StepsCount != 0)
        {
          FProcedures.Add(p.Name, p);
          FNotUsedProcedures.Add(p.Name);
        }
      }
    }

    /// <summary>
    /// Adds descriptors from incdir whose names are not real procedures. Unlike LoadProcedures, it
    /// keeps descriptors with zero steps. Because of that exclusion it should run after
    /// LoadProcedures. With needClear false, earlier candidates are kept and new ones are appended.
    /// </summary>
    public void LoadPossibleProcedures(String incdir, bool needClear = true)
    {
      if (needClear) FPossibleProcedures.Clear();
      if (!Directory.Exists(incdir)) return;
      String procId;
      ProcedureDescriptor p;
      foreach (string s in Directory.GetFiles(incdir, "*.utx"))
      {
        procId = s;
        p = IdeCache.QueryDescriptor<ProcedureDescriptor>(procId);
        if (!FProcedures.ContainsKey(p.Name)) FPossibleProcedures.Add(p.Name, p);
      }
    }

    /// <summary>
    /// A filter's value must be exactly Include or Exclude (case-sensitive); otherwise a warning
    /// offers both values as fixes. A filter with no entries is flagged. Each entry's key must name
    /// a message descriptor in the current context, at the generation given by its value.
    /// </summary>
    internal void ValidateFilter(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      var mode = l.KeyValue;
      if (mode != "Include" && mode != "Exclude")
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000028"),
          new[]
          {
            new QuickFixUpdateValue("Исправить режим фильтрации на", l, "Include"),
            new QuickFixUpdateValue("Исправить режим фильтрации на", l, "Exclude")
          });
      if (l.Nodes.Count == 0)
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, l, GetErrorText("Error", "00000029"));
      MessageDescriptor m;
      foreach (var n in l.Nodes)
      {
        // The entry key names the message; its value goes through ToGeneration, with 0 as the
        // second argument, to choose the generation.
        m = WorkspaceData.QueryMessageDescriptor(FContext, n.Key, "", ProjectInfrastructure.ToGeneration(n.KeyValue, 0));
        if (m != null) continue;
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, n, GetErrorText("Error", "00000010")); //Unknown argument
      }
    }

    /// <summary>
    /// The intercepted object name (the line's Parameter) becomes a variable only when the line
    /// format is valid, so a malformed line introduces nothing. Every child must be a Filter, and
    /// each Filter is validated as such.
    /// </summary>
    internal void ValidateIntercept(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      else AddVariable(l.Parameter, l);
      String key;
      foreach (MetaTextLine child in l.Nodes)
      {
        key = child.Key;
        if (key != "Filter") reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, child, GetErrorText("Error", "00000018"));
        else ValidateFilter(child, reporter);
      }
    }

    /// <summary>
    /// A Send needs exactly one message child. Its target must be "*", a known variable or a
    /// module. The message must resolve to a descriptor and carry a generation value. Its arguments
    /// are validated in send mode, where SetTo children register variables and message-typed
    /// arguments recurse.
    /// </summary>
    internal void ValidateSend(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      if (l.Nodes.Count == 0)
      {
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Line, l, GetErrorText("Error", "00000008"));
      }
      // The alias is reduced to a bare name before the lookup; the wildcard "*" skips the check
      // entirely.
      var addr = l.GetAlias().GetVariableName();
      if (addr != "*" && !HasVariable(addr) && !HasModule(addr))
      {
        ReportVariableRequiredError(l, reporter, addr);
      }
      // Only the first child is taken as the message; children from index 1 onward are each
      // reported.
      if (l.Nodes.Count > 1)
      {
        ReportErrorOnChidrensFrom(reporter, l, 1, GetErrorText("Error", "00000009"));
      }
      else if (l.Nodes.Count == 1)
      {
        MetaTextLine arg = l.Nodes[0];
        String key = arg.Key;
        String val = arg.KeyValue;
        MessageDescriptor m = WorkspaceData.QueryMessageDescriptor(FContext, key, "", ProjectInfrastructure.ToGeneration(val, 0));
        if (m != null)
        {
          if (String.IsNullOrEmpty(val))
          {
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, arg, GetErrorText("Error", "00000011"));
          }
          else
          {
            // Missing mandatory arguments are reported only when no argument key is itself a
            // variable.
            bool reportMissedArguments = true;
            foreach (var a in arg.Nodes)
            {
              ValidateMessageArgument(m, a, false, reporter);
              if (MetaText.IsVariable(a.Key)) reportMissedArguments = false;
            }
            if (reportMissedArguments)
            {
              // Arguments that have a default or are already present are not reported. Each
              // remaining one produces its own Info entry naming the argument.
              foreach (ArgumentDescriptor argument in m.Arguments)
              {
                if (!argument.HaveDefault && arg.QueryNode(argument.Name) == null)
                {
                  reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Key, arg, GetErrorText("Warning", "00000020") + " : " + argument.Name);
                }
              }
            }
          }
        }
        else
        {
          // An unknown message key is accepted without a warning when MetaText.IsVariable accepts
          // it.
          if (!MetaText.IsVariable(key)) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, arg, GetErrorText("Error", "00000010")); //Unknown argument
        }
      }
    }

    /// <summary>
    /// Always offers to introduce the variable. When PlausibleCorrection finds a differently cased
    /// known name, it also offers to change the value to that name.
    /// </summary>
    private void ReportVariableRequiredError(MetaTextLine l, IMetaTextLoggingStream reporter, String addr)
    {
      String replace = PlausibleCorrection(addr);
      if (String.IsNullOrEmpty(replace))
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000052"), new QuickFixIntroduceVariable(l));
      else
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000052"),
          new ChangeKeyValueQuickFix("Изменить на " + replace, replace, l), new QuickFixIntroduceVariable(l));
    }

    /// <summary>
    /// Tries the name with its first letter capitalized. For example, "counter" returns "Counter"
    /// made into variable form when Counter is a known variable or module. Otherwise it returns
    /// empty, and the caller then offers only to introduce the variable.
    /// </summary>
    private string PlausibleCorrection(string addr)
    {
      var variant = addr.CapitalizeFirstLetter();
      if (HasVariable(variant) || HasModule(variant)) return variant.MakeVariableName();
      return string.Empty;
    }

    /// <summary>
    /// Checks a Call line against the procedure it names. When isInInjectedCode is true, the line
    /// comes from a called procedure's own script. In that case messages are placed on
    /// toPlaceMessages, the outer call line, with the call chain text appended, and no quick fixes
    /// are attached. Otherwise messages go on the offending line itself.
    /// </summary>
    private void ValidateCall(MetaTextLine l, MetaTextLine toPlaceMessages, String callstack, IMetaTextLoggingStream reporter,
      bool isInInjectedCode = false)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      String s = l.GetAlias();
      // An empty alias means no procedure name was given.
      if (String.IsNullOrEmpty(s))
      {
        //Не указана процедура или файл
        if (isInInjectedCode)
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, toPlaceMessages,
            GetErrorText("Error", "00000033") + ", при встраивании процедур: " + callstack + " -> " + l.Value);
        else
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000033"));
      }
      else
      {
        // A name without angle brackets is rejected, so the procedure name must be written as a
        // bracketed literal.
        if (!s.StartsWith("<") && !s.EndsWith(">"))
        {
          //Вычисление Имени процедуры/файла не поддерживается
          if (isInInjectedCode)
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, toPlaceMessages,
              GetErrorText("Error", "00000034") + ", при встраивании процедур, " + callstack + " -> " + l.Value);
          else
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000034"));
        }
        else
        {
          // Removes the brackets: "<Login>" gives "Login".
          String procName = s.Substring(1, s.Length - 2);
          // A name that itself reads as a variable cannot be resolved here, so the call is left
          // unchecked.
          if (MetaText.IsVariable(procName)) return;
          // Indirect call: when the name is not a procedure but is a known variable, the value on
          // its first defining line is used instead. For example, a Set child "target : Login"
          // makes Call <target> resolve to Login.
          if (!FProcedures.ContainsKey(procName) && FVariables.Contains(procName))
          {
            var assignment = FindAssignment(procName);
            if (assignment != null)
            {
              procName = assignment.KeyValue;
            }
          }
          if (FProcedures.ContainsKey(procName))
          {
            // InterceptObjects is special-cased because its Objects argument introduces new
            // variables.
            if (procName == "InterceptObjects" && l.Nodes.Count > 0)
            {
              CheckInterceptedObject(l);
            }
            ProcedureDescriptor p = FProcedures[procName];
            if (p.IsRedundant)
            {
              if (isInInjectedCode)
                reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, toPlaceMessages,
                  GetErrorText("Error", "00000076") + ", при встраивании процедур, " + callstack + " -> " + l.Value);
              else
                reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l,
                  GetErrorText("Error", "00000076"), new QuickFixProcedureCall(l, this));
            }

            // Starts with all mandatory arguments; each passed argument found in the descriptor is
            // removed from the list, and whatever remains after the loop is reported as missing.
            List<String> m = p.QueryMandatoryArguments();
            ProcedureArgument a;
            foreach (MetaTextLine arg in l.Nodes)
            {
              a = p.FindArgument(arg.Key);
              if (a == null)
              {
                if (isInInjectedCode)
                  reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, toPlaceMessages,
                    GetErrorText("Error", "00000035") + " (" + arg.Key + "), при встраивании процедур, " + callstack + " -> " + l.Value);
                else
                  reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, arg,
                    GetErrorText("Error", "00000035") + " (" + arg.Key + ")", new QuickFixCommentParameter(arg),
                    new QuickFixDeleteParameterPass(arg));
              }
              else m.Remove(a.Name);
              // Passed arguments must be flat; every nested line under an argument is reported
              // separately.
              if (arg.Nodes.Count > 0)
              {
                for (int i = 0; i < arg.Nodes.Count; i++)
                  if (isInInjectedCode)
                    reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, toPlaceMessages,
                      GetErrorText("Error", "00000036") + ", при встраивании процедур, " + callstack + " -> " + l.Value);
                  else
                    reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, arg.Nodes[i], GetErrorText("Error", "00000036"));
              }

              if (a != null)
              {
                string defaultValue = a.DefaultValue;
                // Passing exactly the default value is a hint, with a fix that deletes the line.
                if (arg.KeyValue == defaultValue)
                {
                  if (isInInjectedCode)
                    reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Value, toPlaceMessages,
                      GetErrorText("Warning", "00000012") + ", при встраивании процедур, " + callstack + " -> " + l.Value);
                  else
                    reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Key, arg,
                      GetErrorText("Warning", "00000012"), new QuickFixDeleteLine(arg, "Использовать значение по-умолчанию"));
                }
                // A parameter whose default is "<out>" is an output, so the passed value becomes a
                // variable defined by this argument line.
                if (defaultValue == "<out>") AddVariable(arg.KeyValue, arg);

              }
              // Bracketed values without a colon must name a variable, module, message or
              // enumeration. This check runs only for the document's own lines, not for injected
              // procedure code.
              if (!isInInjectedCode && arg.KeyValue.StartsWith("<") && arg.KeyValue.EndsWith(">") && !arg.KeyValue.Contains(":"))
              {
                var variableName = arg.KeyValue.GetVariableName();
                if (!HasVariable(variableName) && !HasModule(variableName) && !WorkspaceData.IsMessage(variableName) &&
                    !WorkspaceData.IsEnumeration(variableName))
                {
                  ReportVariableRequiredError(arg, reporter, variableName);
                }
              }
            }
            foreach (String arg in m)
            {
              if (isInInjectedCode)
                reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, toPlaceMessages,
                  GetErrorText("Error", "00000037") + " (" + arg + "), при встраивании процедур, " + callstack + " -> " + l.Value);
              else
                reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l,
                  GetErrorText("Error", "00000037") + " (" + arg + ")",
                  new QuickFixPassParameter(l, arg, DetectPossibleValue(arg)));
            }
            // Scans the called procedure's script. Variables that the body introduces become
            // visible to later steps, and nested Calls are validated with the call chain extended
            // by this line.
            if (p.Schema != null)
            {
              MetaTextLine script = p.Schema.QueryNode("Script");
              if (script != null)
              {
                DetectVariables(script, l, toPlaceMessages, callstack + " -> " + l.Value, reporter);
              }
            }
          }
          else
          {
            // Unknown procedure: the warning covers the alias text within the line value and
            // offers to create a procedure template in IncludeRoot. Injected code gets a plain
            // error with no position.
            int index = l.Value.IndexOf(s, StringComparison.Ordinal);
            if (isInInjectedCode)
              reporter.RegisterError(GetErrorText("Error", "00000038") + ", при встраивании процедур, " + callstack + " -> " + l.Value);
            else
              reporter.RegisterMessage(Severity.Warning, l.Index, index, (index + s.Length), GetErrorText("Error", "00000038"),
                new QuickFixMakeProcedureTemplate(l, IncludeRoot, Procedures));
          }
        }
      }
    }

    /// <summary>
    /// Turns the Objects value of an InterceptObjects call into new variables, in three stages. A
    /// variable reference is mapped to the key of a global holding it. A [a.b] form is looked up in
    /// Data\data.utx. A {x,"y"} list is split, and each element, with its quotes removed, becomes a
    /// variable.
    /// </summary>
    private void CheckInterceptedObject(MetaTextLine l)
    {
      var objects = l.QueryNode("Objects");
      if (objects == null) return;
      var value = objects.KeyValue;
      if (MetaText.IsVariable(value))
      {
        value = value.Substring(1, value.Length - 2);
        if (FGlobals.ContainsValue(value))
        {
          foreach (var g in FGlobals) if (g.Value == value) value = g.Key;
        }
      }
      if (value.StartsWith("[") && value.EndsWith("]"))
      {
        // The data file sits next to the Include folder, because the folder's parent directory is
        // used.
        var dataFile = Path.Combine(Path.GetDirectoryName(IncludeRoot), "Data", "data.utx");
        if (File.Exists(dataFile))
        {
          var dataDomMt = IdeCache.LoadMetaText(dataFile, Terminator.Instance);
          // Dots become path separators for Select. For example, [Users.Admin] looks up
          // Users\Admin, and the found node's value replaces the text. When nothing is found, the
          // stripped path stays as the value.
          value = value.Substring(1, value.Length - 2).Replace(".", "\\");
          dataDomMt = dataDomMt.Select(value);
          if (dataDomMt != null) value = dataDomMt.KeyValue;
        }
      }
      if (value.StartsWith("{") && value.EndsWith("}"))
      {
        value = value.Substring(1, value.Length - 2);
        // For example, {"Door", "Window"} splits into "Door" and " Window" with quotes removed.
        // AddVariable trims the leading space, so Door and Window are registered.
        var interceptedObjects = value.Split(',');
        foreach (var interceptedObject in interceptedObjects)
        {
          AddVariable(interceptedObject.Replace("\"", ""), objects);
        }
      }
    }

    /// <summary>
    /// isReceive defaults to true, so a "*" value skips the value check. Send and Set pass false. A
    /// message key that resolves to a descriptor has its arguments validated. InterceptedMessage
    /// also gets generation and inner-message checks. An unresolved key that is an expression or
    /// variable is only scanned for SetTo targets.
    /// </summary>
    private void ValidateMessage(MetaTextLine message, IMetaTextLoggingStream reporter, bool isReceive = true)
    {
      String key = message.Key;
      String typeValue = message.KeyValue;
      MessageDescriptor m = WorkspaceData.QueryMessageDescriptor(FContext, key, "", ProjectInfrastructure.ToGeneration(typeValue, 0));
      if (m != null)
      {
        if (String.IsNullOrEmpty(typeValue))
        {
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, message, GetErrorText("Error", "00000011")); //Itit value missed
        }
        else
        {
          foreach (MetaTextLine child in message.Nodes)
          {
            MetaTextLine arg = child;
            ValidateMessageArgument(m, arg, isReceive, reporter);

          }
          // An intercepted message without Message.Generation gets a hint. Its fix inserts that
          // line two spaces deeper than the message, filled with the descriptor's generation.
          if (m.Name == "InterceptedMessage")
          {
            var generation = message.QueryNode("Message.Generation");
            if (generation == null)
            {
              var messageGeneration = m.Generation;
              reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Key, message, GetErrorText("Warning", "00000011"),
                new QuickFixInsertLine(message, "Установить контроль поколения", new string(' ', message.IdentSize + 2) + "Message.Generation : " + messageGeneration));
            }
            ValidateInterceptedMessage(message, reporter);
          }
        }
      }
      else
      {
        if (!MetaText.IsExpression(key) && !MetaText.IsVariable(key)) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, message, GetErrorText("Error", "00000010")); //Uknown argument
        else
        {
          // The message type is not known, so only SetTo children are used, to register the
          // variables they name.
          foreach (MetaTextLine child in message.Nodes)
          {
            var arg = child;
            var setTo = arg.QueryNode("SetTo");
            if (setTo != null) AddVariable(setTo.KeyValue, setTo);
          }
        }
      }
    }

    /// <summary>
    /// Runs only when both Message.Kind and Message.Generation are present. Kind must be an
    /// expression whose variable name gives the inner message type. Each descriptor argument
    /// missing as a Message.&lt;Name&gt; line gets a hint whose fix fills in a value from
    /// GetPossibleValue. Missing SourceId and TargetId lines are reported separately.
    /// </summary>
    private void ValidateInterceptedMessage(MetaTextLine message, IMetaTextLoggingStream reporter)
    {
      var kind = message.QueryNode("Message.Kind");
      var generation = message.QueryNode("Message.Generation");
      if (kind != null && generation != null)
      {
        String typeValue = kind.KeyValue;
        // A Kind that is not an expression is reported but still used unchanged for the descriptor
        // lookup below.
        if (!typeValue.IsExpression()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, kind, GetErrorText("Error", "00000074"));
        else typeValue = typeValue.GetVariableName();
        String g = generation.KeyValue;
        MessageDescriptor m = WorkspaceData.QueryMessageDescriptor(FContext, typeValue, "", ProjectInfrastructure.ToGeneration(g, 0));
        if (m != null)
        {
          if (String.IsNullOrEmpty(g))
          {
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, generation, GetErrorText("Error", "00000011")); //Itit value missed
          }
          else
          {
            foreach (var argument in m.Arguments)
            {
              if (message.QueryNode("Message." + argument.Name) == null)
              {
                // A vector argument counts as controlled when its Length or any of the elements
                // [0] to [9] appears; only those eleven forms are checked.
                if (argument.Type == "vector<byte>" || argument.Type == "vector<variant>")
                {
                  if (
                    message.QueryNode("Message." + argument.Name + ".Length") == null &&
                    message.QueryNode("Message." + argument.Name + "[0]") == null &&
                    message.QueryNode("Message." + argument.Name + "[1]") == null &&
                    message.QueryNode("Message." + argument.Name + "[2]") == null &&
                    message.QueryNode("Message." + argument.Name + "[3]") == null &&
                    message.QueryNode("Message." + argument.Name + "[4]") == null &&
                    message.QueryNode("Message." + argument.Name + "[5]") == null &&
                    message.QueryNode("Message." + argument.Name + "[6]") == null &&
                    message.QueryNode("Message." + argument.Name + "[7]") == null &&
                    message.QueryNode("Message." + argument.Name + "[8]") == null &&
                    message.QueryNode("Message." + argument.Name + "[9]") == null)
                  {
                    reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Value, kind, GetErrorText("Warning", "00000019") + " : " + argument.Name,
                        new QuickFixControlParameter(kind, argument.Name, GetPossibleValue(kind, argument.Name, argument.GetDefaultTypeValue())));
                  }
                }
                else
                {
                  reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Value, kind, GetErrorText("Warning", "00000019") + " : " + argument.Name,
                        new QuickFixControlParameter(kind, argument.Name, GetPossibleValue(kind, argument.Name, argument.GetDefaultTypeValue())));
                }
              }
            }
            if (message.QueryNode("Message.SourceId") == null) reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Value, kind, GetErrorText("Warning", "00000021"), new QuickFixSourceId(kind));
            if (message.QueryNode("Message.TargetId") == null) reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Value, kind, GetErrorText("Warning", "00000022"), new QuickFixTargetId(kind));

          }
        }
        else
        {
          // An unresolved kind is reported unless its value is a lambda or the type name is a
          // known variable.
          if (!kind.KeyValue.IsLambda() && !HasVariable(typeValue)) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, kind, GetErrorText("Error", "00000010")); //Uknown argument
        }
      }
    }

    /// <summary>
    /// Only the part before the first dot selects the descriptor argument, so "Header.Id" is
    /// checked as "Header". Unknown names are reported with a delete fix unless they are variables.
    /// The value is checked against the argument type. Children are then handled differently for
    /// sending and for receiving.
    /// </summary>
    private void ValidateMessageArgument(MessageDescriptor m, MetaTextLine arg, bool isReceive, IMetaTextLoggingStream reporter)
    {
      String argName = arg.Key;
      int s = argName.IndexOf(".", StringComparison.Ordinal);
      if (s >= 0)
      {
        argName = argName.Substring(0, s);
      }
      ArgumentDescriptor d = m.QueryArgument(argName);
      if (d == null)
      {
        if (!MetaText.IsVariable(argName))
        {
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, arg, GetErrorText("Error", "00000012"),
            new QuickFixDeleteLine(arg, "Удалить некорректный аргумент сообщения"));
        }
      }
      else
      {
        var argType = d.Type;
        String typeValue = arg.KeyValue;
        // When receiving, "*" means any value, so no type or variable check is made.
        if (!isReceive || typeValue != "*") ValidateArgumentValue(arg, typeValue, d.Type, reporter);
        // Send mode with children: a message-typed argument validates its first child as a nested
        // send message. Other argument types allow only SetTo children, except when the value is
        // "@nonutx", which stops the checks.
        if (!isReceive && arg.Nodes.Count > 0)
        {
          if (argType == "message")
          {
            ValidateMessage(arg.Nodes[0], reporter, false);
          }
          else
          {
            if (typeValue == "@nonutx") return;
            foreach (MetaTextLine child in arg.Nodes)
            {
              var a = child;
              String action = a.Key;
              switch (action)
              {
                case "SetTo":
                  {
                    if (String.IsNullOrEmpty(a.KeyValue)) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, a, GetErrorText("Error", "00000052"));
                    else AddVariable(a.KeyValue, a);
                    break;
                  }
                default:
                  {
                    reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, a, GetErrorText("Error", "00000014"),
                      new QuickFixConvertToParameter(a));
                    break;
                  }
              }
            }
          }
        }
        else
        {
          // Reached when receiving, or when sending without children, where the loop body never
          // runs. IsSet and IsNotSet are accepted as they are. SetTo must name a variable, which
          // is then registered. Any other child is reported.
          foreach (MetaTextLine child in arg.Nodes)
          {
            var param = child;
            String key = param.Key;
            switch (key)
            {
              case "IsSet":
                {
                  break;
                }
              case "IsNotSet":
                {
                  break;
                }
              case "SetTo":
                {
                  if (String.IsNullOrEmpty(param.KeyValue)) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, param, GetErrorText("Error", "00000052"));
                  else AddVariable(param.KeyValue, param);
                  break;
                }
              default:
                {
                  reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Line, param, GetErrorText("Error", "00000015")); //invalid message condition
                  break;
                }
            }
          }
        }
      }
    }

    /// <summary>
    /// Bracketed values are accepted when they are a wildcard or master marker, use one of the
    /// listed function prefixes, name a message or enumeration, contain a colon after the first
    /// character, or are empty. Any other bracketed value must be a known variable or module.
    /// Unbracketed values are checked only for bool, which needs exactly True or False.
    /// </summary>
    private void ValidateArgumentValue(MetaTextLine a, String val, String t, IMetaTextLoggingStream reporter)
    {
      if (val.StartsWith("<") && val.EndsWith(">"))
      {
        switch (val)
        {
          case "<*>":
            return;
          case "<master>":
            return;
        }
        if (val.StartsWith("<regexp:")) return;
        if (val.StartsWith("<concat:")) return;
        if (val.StartsWith("<append:")) return;
        if (val.StartsWith("<makedate:")) return;
        if (val.StartsWith("<maketime:")) return;
        if (val.StartsWith("<makedatetime:")) return;
        if (val.StartsWith("<eval:")) return;
        // For example, "<counter>" is checked as counter, and "<ns:x>" is accepted because its
        // colon sits at a position greater than zero.
        var varName = val.Substring(1, val.Length - 2);
        if (WorkspaceData.IsMessage(varName)) return;
        if (WorkspaceData.IsEnumeration(varName)) return;
        var ns = varName.IndexOf(":", StringComparison.Ordinal);
        if (ns > 0 || varName.Length == 0) return;
        if (!HasVariable(varName) && !HasModule(varName))
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, a,
            GetErrorText("Error", "00000053")); //Undeclared variable 
      }
      else
      {
        // Only bool has a rule; values for every other type pass without a check.
        switch (t)
        {
          case "bool":
            {
              if (val != "True" && val != "False")
                reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, a, GetErrorText("Error", "00000013"),
                  new QuickFixUpdateValue(a, "True"), new QuickFixUpdateValue(a, "False")); //invalid boolean value
              break;
            }

        }
      }
    }

    /// <summary>
    /// Dispatches each child step on its value via IsThisCommand; Repeat, If and Switch recurse
    /// back here for their bodies. Steps are visited in document order, so variables introduced by
    /// earlier steps are known to later ones. An empty value and an unknown command give different
    /// warnings.
    /// </summary>
    internal void ValidateScriptSteps(MetaTextLine line, IMetaTextLoggingStream reporter)
    {
      String val;
      foreach (MetaTextLine child in line.Nodes)
      {
        val = child.KeyValue;
        if (IsThisCommand(val, "Send"))
          ValidateSend(child, reporter);
        else if (IsThisCommand(val, "ReceiveAsync"))
          ValidateReceiveAsync(child, reporter);
        else if (IsThisCommand(val, "Receive"))
          ValidateReceive(child, reporter);
        else if (IsThisCommand(val, "Skip"))
          ValidateSkip(child, reporter);
        else if (IsThisCommand(val, "Call"))
          ValidateCall(child, child, "", reporter);
        else if (IsThisCommand(val, "ObserveOutput"))
          ValidateObserveOutput(child, reporter);
        else if (IsThisCommand(val, "Observe"))
          ValidateObserve(child, reporter);
        else if (IsThisCommand(val, "Intercept"))
          ValidateIntercept(child, reporter);
        else if (IsThisCommand(val, "EmulateMQ"))
          ValidateEmulateMq(child, reporter);
        else if (IsThisCommand(val, "Set"))
          ValidateSet(child, reporter);
        else if (IsThisCommand(val, "StartTimer"))
          ValidateStartTimer(child, reporter);
        else if (IsThisCommand(val, "CheckTimer"))
          ValidateCheckTimer(child, reporter);
        else if (IsThisCommand(val, "InstallInterceptor"))
          ValidateInstallInterceptor(child, reporter);
        else if (IsThisCommand(val, "UninstallInterceptor"))
          ValidateUninstallInterceptor(child, reporter);
        else if (IsThisCommand(val, "Repeat"))
          ValidateRepeat(child, reporter);
        else if (IsThisCommand(val, "If"))
          ValidateIf(child, reporter);
        else if (IsThisCommand(val, "Switch"))
          ValidateSwitch(child, reporter);
        else if (IsThisCommand(val, "LoadMetadata"))
          ValidateLoadMetadata(child, reporter);
        else if (IsThisCommand(val, "ActivateUnit"))
          ValidateActivateUnit(child, reporter);
        else if (IsThisCommand(val, "SetOption"))
          ValidateSetOption(child, reporter);
        else if (IsThisCommand(val, "IsEqual"))
          ValidateIsEqual(child, reporter);
        else if (IsThisCommand(val, "Dispatch"))
          ValidateDispatch(child, reporter);
        else
        {
          //Unknown procedure
          if (String.IsNullOrEmpty(val))
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, child, GetErrorText("Error", "00000003"));
          else
          {
            // The unrecognised command text is appended in parentheses so the warning shows what
            // was written.
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, child,
              GetErrorText("Error", "00000004") + "(" + val + ").");
          }
        }

      }
    }

    /// <summary>
    /// The line value, once trimmed, must be exactly "Set". Each child key is registered as a
    /// variable. A child typed "message" must contain a message line, validated as a send message.
    /// Any other child must have no children.
    /// </summary>
    private void ValidateSet(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      if (l.KeyValue.Trim() != "Set")
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000021"));
      String alias;
      foreach (MetaTextLine child in l.Nodes)
      {
        alias = child.Key;
        AddVariable(alias, child);
        if (child.KeyValue == "message")
        {
          if (child.Nodes.Count == 0) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, child, GetErrorText("Error", "00000069"));
          else
          {
            ValidateMessage(child.Nodes[0], reporter, false);
          }
        }
        else if (child.Nodes.Count != 0) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, child, GetErrorText("Error", "00000024"));
      }
    }

    /// <summary>
    /// Only child keys Intercept, Emulate and LoadInternal are allowed; others are reported one by
    /// one.
    /// </summary>
    internal void ValidateEmulateMq(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      String child;
      foreach (MetaTextLine c in l.Nodes)
      {
        child = c.Key;
        if (child != "Intercept" && child != "Emulate" && child != "LoadInternal")
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, c, GetErrorText("Error", "00000017"));
      }
    }

    /// <summary>
    /// The observed name becomes a variable when the format is valid. Filter children are
    /// validated, Mode is accepted without a check, and any other child is reported.
    /// </summary>
    internal void ValidateObserveOutput(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      else AddVariable(l.Parameter, l);
      String key;
      foreach (MetaTextLine child in l.Nodes)
      {
        key = child.Key;
        switch (key)
        {
          case "Filter":
            ValidateFilter(child, reporter);
            break;
          case "Mode":
            break;
          default:
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, child, GetErrorText("Error", "00000020")); //Unknown argument
            break;
        }
      }
    }

    /// <summary>
    /// Same rules as ObserveOutput, reported with a different message for unknown children.
    /// </summary>
    private void ValidateObserve(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      else AddVariable(l.Parameter, l);
      String key;
      foreach (MetaTextLine child in l.Nodes)
      {
        key = child.Key;
        switch (key)
        {
          case "Filter":
            ValidateFilter(child, reporter);
            break;
          case "Mode":
            break;
          default:
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, child, GetErrorText("Error", "00000019")); //Unknown argument
            break;
        }
      }
    }

    /// <summary>
    /// Skip takes no children; if it has any, the whole line is flagged once.
    /// </summary>
    private void ValidateSkip(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      if (l.Nodes.Count != 0)
      {
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Line, l, GetErrorText("Error", "00000016"));
      }
    }

    /// <summary>
    /// The target must be a known module or variable, and unlike Send the "*" wildcard is not
    /// accepted. A Filter child is required and then validated.
    /// </summary>
    private void ValidateDispatch(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      String fullModule = l.GetAlias();
      if (String.IsNullOrEmpty(fullModule)) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000072"));
      else
      {
        fullModule = fullModule.GetVariableName();
        if (!HasModule(fullModule) && !HasVariable(fullModule))
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000072"));
      }
      var filter = l.QueryNode("Filter");
      if (filter == null)
      {
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000073"));
      }
      else
      {
        ValidateFilter(filter, reporter);
      }
    }

    /// <summary>
    /// Every direct child must be flat: each grandchild is reported with a delete fix, and a line
    /// with no children at all is also reported.
    /// </summary>
    private void ValidateIsEqual(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      ReportErrorIfNoSubkeys(reporter, l, GetErrorText("Error", "00000068"));
      foreach (MetaTextLine c in l.Nodes)
      {
        ReportErrorOnAllChildren(reporter, c, MetaTextSelectionMode.Key, GetErrorText("Error", "00000067"), //три значения вместо двух
                                 QuickFixFactory<QuickFixDeleteLine>.Instance);
      }
    }

    /// <summary>
    /// Needs at least one child. Only the first is used as the message, and extra children are
    /// reported. The source must be "*", a known variable or a module. The message is validated in
    /// receive mode, so "*" argument values pass.
    /// </summary>
    private void ValidateReceive(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      ReportErrorIfNoSubkeys(reporter, l, GetErrorText("Error", "00000005"));
      ReportErrorOnChidrensFrom(reporter, l, 1, GetErrorText("Error", "00000006"));
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      String addr = l.GetAlias().GetVariableName();
      if (addr != "*")
      {
        if (!HasVariable(addr) && !HasModule(addr))
        {
          ReportVariableRequiredError(l, reporter, addr);
        }
      }
      if (l.Nodes.Count > 0)
      {
        MetaTextLine message = l.Nodes[0];
        ValidateMessage(message, reporter);

      }
    }

    #region ValidateRepeat

    /// <summary>
    /// With a valid format, the text after the first colon in the value names a loop variable. For
    /// example, "Repeat &lt;list&gt; : item" registers item before the body is checked, so the body
    /// may use it. An empty body is reported.
    /// </summary>
    private void ValidateRepeat(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000071"));
      else
      {
        var ns = l.KeyValue.IndexOf(":", StringComparison.InvariantCulture);
        if (ns > 0) AddVariable(l.KeyValue.Substring(ns + 1).Trim(), l);
      }
      if (l.Nodes.Count == 0)
      {
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000060"));
      }
      else ValidateScriptSteps(l, reporter);
    }

    #endregion

    /// <summary>
    /// Only the body is checked, as ordinary steps; the condition text itself gets no check here.
    /// </summary>
    private void ValidateIf(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (l.Nodes.Count == 0)
      {
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000061"));
      }
      else ValidateScriptSteps(l, reporter);
    }
    #region ValidateInterceptor

    /// <summary>
    /// Requires at least one child; the fix inserts a To line two spaces deeper than the command.
    /// </summary>
    private void ValidateInstallInterceptor(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      ReportErrorIfNoSubkeys(reporter, l, GetErrorText("Error", "00000039"),
        new QuickFixInsertLine(l, "Добавить параметр To", new string(' ', l.IdentSize + 2) + "To"));
    }

    /// <summary>
    /// Same as install, but the inserted line is From.
    /// </summary>
    private void ValidateUninstallInterceptor(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      ReportErrorIfNoSubkeys(reporter, l, GetErrorText("Error", "00000040"),
        new QuickFixInsertLine(l, "Добавить параметр From", new string(' ', l.IdentSize + 2) + "From"));
    }

    #endregion


    /// <summary>
    /// Requires at least one child; what the children contain is not checked.
    /// </summary>
    private void ValidateCheckTimer(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      ReportErrorIfNoSubkeys(reporter, l, GetErrorText("Error", "00000045"));
    }

    private void ValidateStartTimer(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      ReportErrorIfNoSubkeys(reporter, l, GetErrorText("Error", "00000044"));
    }

    /// <summary>
    /// Properties, Values, Roles and Addresses sections must each have flat entries. Nested lines
    /// are reported with a delete fix, and any other child is reported with a delete fix.
    /// </summary>
    private void ValidateActivateUnit(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      foreach (MetaTextLine child in l.Nodes)
      {
        switch (child.Key)
        {
          case "Properties":
          case "Values":
          case "Roles":
          case "Addresses":
            {
              ReportErrorOnAllChildren(reporter, child, MetaTextSelectionMode.Key, GetErrorText("Error", "00000065"),
                QuickFixFactory<QuickFixDeleteLine>.Instance);
              break;
            }
          default:
            {
              reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, child, GetErrorText("Error", "00000064"),
                new QuickFixDeleteLine(child));
              break;
            }
        }
      }
    }

    /// <summary>
    /// LoadMetadata takes no children; each one present is reported with a delete fix.
    /// </summary>
    private void ValidateLoadMetadata(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      ReportErrorOnAllChildren(reporter, l, MetaTextSelectionMode.Key, GetErrorText("Error", "00000063"), QuickFixFactory<QuickFixDeleteLine>.Instance);
    }

    /// <summary>
    /// Each child is treated as a case whose own children are script steps; the case keys
    /// themselves are not checked.
    /// </summary>
    private void ValidateSwitch(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      foreach (MetaTextLine child in l.Nodes)
      {
        ValidateScriptSteps(child, reporter);
      }
    }

    /// <summary>
    /// Requires at least one option. Only PrintFilteredMessages, PrintByteArraysAsHex and
    /// DumpProcedureCalls are accepted; their values are not checked.
    /// </summary>
    private void ValidateSetOption(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      ReportErrorIfNoSubkeys(reporter, l, GetErrorText("Error", "00000062"));
      foreach (MetaTextLine child in l.Nodes)
      {
        String optionName = child.Key;
        switch (optionName)
        {
          case "PrintFilteredMessages":
            break;
          case "PrintByteArraysAsHex":
            break;
          case "DumpProcedureCalls":
            break;
          default:
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, child, GetErrorText("Error", "00000070")); //Unkown option
            break;
        }
      }
    }

    /// <summary>
    /// The mode must be &lt;ReceiveAll&gt; or &lt;ReceiveFirst&gt;, and both are offered as fixes.
    /// Each child is a condition that must hold exactly one message. That message is validated in
    /// receive mode.
    /// </summary>
    private void ValidateReceiveAsync(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      if (!l.ValidateFormat()) reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000022"));
      String receiveMode = l.GetAlias();
      if (receiveMode != "<ReceiveAll>" && receiveMode != "<ReceiveFirst>")
      {
        if (String.IsNullOrEmpty(receiveMode))
        {
          // With no mode written, a fixed span of twelve characters starting two past the divider
          // is highlighted.
          reporter.RegisterMessage(Severity.Warning, l.Index, l.DividerPosition + 2, (l.DividerPosition + 14),
            GetErrorText("Error", "00000023") + "(" + receiveMode + ")",
            new QuickFixReceiveAsyncMode(l, "ReceiveAll"),
            new QuickFixReceiveAsyncMode(l, "ReceiveFirst"));
        }
        else
        {
          // With a wrong mode, the highlight covers the first place the mode text appears in the
          // line value.
          int s = l.Value.IndexOf(receiveMode, StringComparison.Ordinal);
          reporter.RegisterMessage(Severity.Warning, l.Index, s, (s + receiveMode.Length),
            GetErrorText("Error", "00000023") + "(" + receiveMode + ")",
            new QuickFixReceiveAsyncMode(l, "ReceiveAll"),
            new QuickFixReceiveAsyncMode(l, "ReceiveFirst"));
        }
      }
      if (l.Nodes.Count == 0)
      {
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Line, l, GetErrorText("Error", "00000025")); //waiting nothing
      }
      else
      {
        foreach (MetaTextLine arg in l.Nodes)
        {
          // Each condition must wrap exactly one message: none and more than one are reported
          // differently.
          if (arg.Nodes.Count == 0)
          {
            reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Line, arg, GetErrorText("Error", "00000026")); //condition missed
          }
          else if (arg.Nodes.Count > 1)
          {
            ReportErrorOnChidrensFrom(reporter, arg, 1, GetErrorText("Error", "00000027")); //condition loss
          }
          else if (arg.Nodes.Count > 0) ValidateMessage(arg.Nodes[0], reporter);
        }
      }
    }

    /// <summary>
    /// Matches the exact command or the command followed by a space or "&lt;". For example, "Send
    /// &lt;x&gt;" and "Send" match Send, but "Sender" does not, and "ReceiveAsync" does not match
    /// Receive.
    /// </summary>
    private static bool IsThisCommand(string s, string cmd)
    {
      return (s == cmd) || (s.StartsWith(cmd + " ") || (s.StartsWith(cmd + "<")));
    }

    #region GetPossibleValue

    /// <summary>
    /// Suggests a value for a missing intercepted-message argument. A known variable or module
    /// named after the argument with a lowercase first letter gives "&lt;name&gt;", for example
    /// Session gives "&lt;session&gt;". Otherwise it uses the argument's value in the first message
    /// of the step after the grandparent, or falls back to the type default.
    /// </summary>
    private string GetPossibleValue(MetaTextLine l, string paramName, string defaultValue)
    {
      string variable = paramName.DecapitalizeFirstLetter();
      if (HasVariable(variable) || HasModule(variable)) return "<" + variable + ">";
      if (l.Parent == null) return defaultValue;
      var assignment = l.Parent.Parent.GetNext();
      if (assignment == null) return defaultValue;
      if (assignment.Nodes.Count == 0) return defaultValue;
      var setInto = assignment.Nodes[0].QueryNode(paramName);
      if (setInto != null) return setInto.KeyValue;
      return defaultValue;
    }

    #endregion

    /// <summary>
    /// Same lowercase-first lookup as GetPossibleValue but without brackets; when nothing is known,
    /// the argument name itself is returned.
    /// </summary>
    private string DetectPossibleValue(string x)
    {
      string variable = x.DecapitalizeFirstLetter();
      if (HasVariable(variable) || HasModule(variable)) return variable;
      return x;
    }

    /// <summary>
    /// Scans a called procedure's script for names it introduces and attributes them all to the
    /// calling line l. Intercept targets and SetTo under received message arguments are registered.
    /// Repeat and If bodies are scanned recursively. Nested Calls are validated in injected mode.
    /// </summary>
    private void DetectVariables(MetaTextLine script, MetaTextLine l, MetaTextLine toPlaceMessages, String callstack, IMetaTextLoggingStream reporter)
    {
      String s;
      foreach (MetaTextLine child in script.Nodes)
      {
        s = child.KeyValue.Trim();
        // Substring(10) cuts "Intercept " and keeps the bracketed name, whose delimiters
        // AddVariable then strips.
        if (s.StartsWith("Intercept <"))
          AddVariable(s.Substring(10), l);
        else if (s.StartsWith("Receive <"))
        {
          foreach (MetaTextLine message in child.Nodes)
          {
            foreach (MetaTextLine a in message.Nodes)
            {
              var b = a.QueryNode("SetTo");
              if (b != null) AddVariable(b.KeyValue, l);
            }
          }
        }
        else if (s.StartsWith("Repeat"))
        {
          DetectVariables(child, l, toPlaceMessages, callstack, reporter);
        }
        else if (s.StartsWith("If"))
        {
          DetectVariables(child, l, toPlaceMessages, callstack, reporter);
        }
        else if (s.StartsWith("Call")) ValidateCall(child, toPlaceMessages, callstack, reporter, true);
      }
    }

    /// <summary>
    /// Walks the whole subtree recursively. A non-empty value that does not parse as an integer and
    /// equals a global's key gets a hint and a fix replacing it with that global's variable in
    /// brackets.
    /// </summary>
    internal void ValidatePossibleVariableEntry(MetaTextLine line, IMetaTextLoggingStream reporter)
    {
      String s = line.KeyValue;
      int i;
      if (!String.IsNullOrEmpty(s) && !Int32.TryParse(s, out i))
      {
        String varName;
        if (FGlobals.TryGetValue(s, out varName))
        {
          reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Value, line, GetErrorText("Warning", "00000006") + " " + varName,
            new QuickFixUpdateValue(line, "Заменить переменной " + varName, "<" + varName + ">"));
        }
      }
      foreach (MetaTextLine child in line.Nodes)
      {
        ValidatePossibleVariableEntry(child, reporter);
      }
    }

    /// <summary>
    /// Generates candidate procedures for each top-level Send or Receive with a single message
    /// child. "Module.Method" is split at the last dot, so "A.B.C" gives module A.B and method C.
    /// An "Answer" suffix is removed, so Auth.LoginAnswer and Auth.Login share one set. The
    /// candidates are then loaded as PossibleProcedures, and the temporary folder is deleted.
    /// </summary>
    internal void GenerateProtocolProcedures(string root, MetaTextLine line)
    {
      string context = ProjectInfrastructure.ContextOf(root);
      var protoPath = PluginTemporary.RequestTemporaryFolder();
      if (!Directory.Exists(protoPath)) Directory.CreateDirectory(protoPath);
      var incList = new List<string>();
      String childKey;
      foreach (MetaTextLine child in line.Nodes)
      {
        childKey = child.KeyValue;
        if (IsThisCommand(childKey, "Send"))
        {
          if (child.Nodes.Count == 1)
          {
            var sendMessage = child.Nodes[0];
            String m = sendMessage.Key;
            int i = m.LastIndexOf('.');
            // A key without a dot, or one starting with the dot, is skipped because it yields no
            // module part.
            if (i > 0)
            {
              String uniModule = m.Substring(0, i);
              String method = m.Substring(i + 1);
              if (method.EndsWith("Answer")) method = method.Substring(0, method.Length - 6);
              // incList prevents generating the same module and method twice within one call.
              if (incList.Contains((uniModule + "." + method))) continue;
              if (uniModule + "." + method == "Kernel.StateChanged") continue; //поддержка старой сущности
              var n = ProjectInfrastructure.UnitNameOf(uniModule);
              // Send produces six procedure kinds, including the state-change variant that Receive
              // does not generate.
              ScriptGenerator.CreateProcedure(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateProcedureWithStateChange(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateTranslationProcedure(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateHandleProcedure(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateProcedureNegative(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateDirectProcedure(context, protoPath, uniModule, method, n);
              incList.Add(uniModule + "." + method);
            }
          }
        }
        else if (IsThisCommand(childKey, "Receive"))
        {
          if (child.Nodes.Count == 1)
          {
            var receiveMessage = child.Nodes[0];
            String m = receiveMessage.Key;
            // For an intercepted message, the inner type named in Message.Kind is used instead,
            // when it is an expression.
            if (m == "Kernel.InterceptedMessage")
            {
              var argument = receiveMessage.QueryNode("Message.Kind");
              if (argument != null && argument.KeyValue.IsExpression())
              {
                m = argument.KeyValue.GetVariableName();
              }
            }
            int i = m.LastIndexOf('.');
            if (i > 0)
            {
              String uniModule = m.Substring(0, i);
              String method = m.Substring(i + 1);
              if (method.EndsWith("Answer")) method = method.Substring(0, method.Length - 6);
              if (incList.Contains((uniModule + "." + method))) continue;
              if (uniModule + "." + method == "Kernel.StateChanged") continue; //поддержка старых сущностей
              var n = ProjectInfrastructure.UnitNameOf(uniModule);
              ScriptGenerator.CreateProcedure(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateTranslationProcedure(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateHandleProcedure(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateProcedureNegative(context, protoPath, uniModule, method, n);
              ScriptGenerator.CreateDirectProcedure(context, protoPath, uniModule, method, n);
              incList.Add(uniModule + "." + method);
            }
          }
        }
      }
      // Clears earlier candidates and keeps only the new ones whose names are not real procedures;
      // the files are no longer needed once loaded.
      LoadPossibleProcedures(protoPath, true);
      if (Directory.Exists(protoPath)) Directory.Delete(protoPath, true);
    }

    /// <summary>
    /// Tries the procedure's Script body at every step position in line, each time with a fresh
    /// argument map built from the keys of the Procedure header, all unbound. A match is reported
    /// with a fix that replaces those steps by a call. It is skipped when the test is the procedure
    /// itself, or when the block looks like the procedure's own source. Repeat, If and Switch
    /// bodies are then searched recursively.
    /// </summary>
    internal void FindPossibleProcedureEntry(string testName, ProcedureDescriptor descriptor, MetaTextLine line, string warning, IMetaTextLoggingStream reporter)
    {
      MetaTextLine proc = descriptor.Schema.QueryNode("Script");
      if (proc == null) return;
      MetaTextLine header = descriptor.Schema.QueryNode("Procedure");
      if (header == null) return;
      int stepsCount = line.Nodes.Count;
      for (int stepNumber = 0; stepNumber < stepsCount; stepNumber++)
      {
        Dictionary<string, string> arguments = new Dictionary<string, string>();
        foreach (var argument in header.Nodes)
        {
          if (!arguments.ContainsKey(argument.Key)) arguments.Add(argument.Key, "");
        }
        if (CheckEquivalence(ref arguments, proc, line, stepNumber))
        {
          if (testName != descriptor.Name)
          {
            // A Script block under a Procedure line with the same step count, matched from its
            // first step, is treated as that procedure's own definition.
            if (stepNumber == 0 && line.Key == "Script" && line.Nodes.Count == descriptor.StepsCount &&
                line.Parent.QueryNode("Procedure") != null)
            {
              //probably it's callee's src
            }
            else reporter.RegisterMessage(Severity.Info, MetaTextSelectionMode.Key, line.Nodes[stepNumber], warning + " " + descriptor.Name,
              new QuickFixReplaceByProcCall(line.Nodes[stepNumber], IncludeRoot, descriptor, arguments, warning != GetErrorText("Warning", "00000005")));
          }
        }
        if (line.Nodes[stepNumber].KeyValue.StartsWith("Repeat")) FindPossibleProcedureEntry(testName, descriptor, line.Nodes[stepNumber], warning, reporter);
        else if (line.Nodes[stepNumber].KeyValue.StartsWith("If")) FindPossibleProcedureEntry(testName, descriptor, line.Nodes[stepNumber], warning, reporter);
        else if (line.Nodes[stepNumber].KeyValue.StartsWith("Switch"))
        {
          foreach (var st in line.Nodes[stepNumber].Nodes) FindPossibleProcedureEntry(testName, descriptor, st, warning, reporter);
        }
      }
    }

    /// <summary>
    /// Real procedures are searched first and then candidates, each with its own warning text.
    /// Redundant descriptors are skipped in both sets. The test name is the file name without
    /// extension.
    /// </summary>
    internal void ValidatePossibleProcedureEntry(string testFile, MetaTextLine line, IMetaTextLoggingStream reporter)
    {
      string testName = Path.GetFileNameWithoutExtension(testFile);
      foreach (var procedure in Procedures)
      {
        if (!procedure.Value.IsRedundant) FindPossibleProcedureEntry(testName, procedure.Value, line, GetErrorText("Warning", "00000005"), reporter);
      }
      foreach (var procedure in PossibleProcedures)
      {
        if (!procedure.Value.IsRedundant) FindPossibleProcedureEntry(testName, procedure.Value, line, GetErrorText("Warning", "00000014"), reporter);
      }
    }

    /// <summary>
    /// Procedure steps must match consecutive script steps starting at index. For example, three
    /// procedure steps against five script steps at index 3 run past the end and fail. The argument
    /// bindings carry across steps, so a placeholder bound in one step must fit the later ones.
    /// </summary>
    internal static bool CheckEquivalence(ref Dictionary<String, String> arguments, MetaTextLine proc, MetaTextLine l, int index)
    {
      int procChildNum = proc.Nodes.Count;
      for (int i = 0; i < procChildNum; i++)
      {
        if (l.Nodes.Count <= index + i) return false;
        if (!MatchStep(ref arguments, proc.Nodes[i], l.Nodes[index + i])) return false;
      }
      return true;
    }

    #region MatchStep

    /// <summary>
    /// Child counts must be equal and the step values must match. Both nodes' children are then
    /// sorted in place, which changes the procedure schema and the document lines, so that the
    /// children can be compared by position.
    /// </summary>
    private static bool MatchStep(ref Dictionary<string, string> arguments, MetaTextLine pr, MetaTextLine scr)
    {
      int childNum = pr.Nodes.Count;
      if (childNum != scr.Nodes.Count) return false;
      if (!MatchString(ref arguments, pr.KeyValue, scr.KeyValue)) return false;
      pr.SortChildren();
      scr.SortChildren();
      for (int i = 0; i < childNum; i++)
      {
        if (!Match(ref arguments, pr.Nodes[i], scr.Nodes[i])) return false;
      }
      return true;
    }

    #region Match

    /// <summary>
    /// Counts, keys and values must match, and each procedure child is found in the script node by
    /// key. When no child has that key, a procedure key written as a known &lt;argument&gt; pairs
    /// with the script node's single child. If the argument is still unbound, it is bound to that
    /// child's key first. The pair is then compared recursively.
    /// </summary>
    private static bool Match(ref Dictionary<String, String> arguments, MetaTextLine pr, MetaTextLine scr)
    {
      int x = pr.Nodes.Count;
      if (x != scr.Nodes.Count) return false;
      if (!MatchString(ref arguments, pr.Key, scr.Key)) return false;
      if (!MatchString(ref arguments, pr.KeyValue, scr.KeyValue)) return false;

      foreach (var match in pr.Nodes)
      {
        MetaTextLine toMatch = scr.QueryNode(match.Key);
        if (toMatch == null)
        {
          string argName = match.Key;
          if (argName.Length > 0 && argName[0] == '<' && argName[argName.Length - 1] == '>')
          {
            argName = argName.Substring(1, argName.Length - 2);
            if (arguments.ContainsKey(argName) && scr.Nodes.Count == 1)
            {
              String v;
              if (arguments.TryGetValue(argName, out v))
              {
                if (!string.IsNullOrEmpty(v))
                {
                  toMatch = scr.Nodes[0]; //код процедуры: <Name> <Arg0>, код скрипта: Name Arg0 Arg1
                }
                else
                {
                  arguments[argName] = scr.Nodes[0].Key; //код процедуры: <Name> <Arg0>, код скрипта: Name Arg0 Arg0
                  toMatch = scr.Nodes[0];
                }
              }
              else
              {
                arguments[argName] = scr.Nodes[0].Key; //код процедуры: <Name> <Arg0>, код скрипта: Name Arg0 Arg0
                toMatch = scr.Nodes[0];
              }
            }
            else return false;
          }
          else return false;
        }
        if (!Match(ref arguments, match, toMatch)) return false;
      }
      return true;
    }

    /// <summary>
    /// Matches procedure text against script text, binding placeholders. For "Login &lt;user&gt;"
    /// against "Login admin", the common prefix "Login " is stripped, leaving "&lt;user&gt;" and
    /// "admin". In the recursive call "&lt;user&gt;" is an argument, so proc becomes "user". user
    /// is still unbound, so it is bound to "admin" and the result is true. A bound argument has its
    /// value substituted instead.
    /// </summary>
    private static bool MatchString(ref Dictionary<string, string> arguments, string proc, string scr)
    {
      {
        String argName;
        // A bracketed name that is not an argument may still be "key: instructions". Then the keys
        // must match and the comma-separated instructions are matched pair by pair, before a
        // fallback that matches the whole text after the colons.
        if (proc.Length > 0 && proc[0] == '<' && proc[proc.Length - 1] == '>')
        {
          argName = proc.Substring(1, proc.Length - 2);
          if (arguments.ContainsKey(argName)) proc = argName;
          else
          {
            //a:b:c<x,y>d:f ~> a:b<x>:c16d:f
            var prLen = proc.IndexOf(":", StringComparison.Ordinal);
            if (prLen > 0)
            {
              var scrLen = scr.IndexOf(":", StringComparison.Ordinal);
              if (scrLen > 0)
              {
                var prKey = proc.Substring(0, prLen).Trim();
                var scrKey = scr.Substring(0, scrLen).Trim();
                if (MatchString(ref arguments, prKey, scrKey))
                {
                  var prVal = proc.Substring(prLen + 1, proc.Length - prLen - 1).Trim();
                  var scrVal = scr.Substring(scrLen + 1, scr.Length - scrLen - 1).Trim();
                  var prInstructions = ParseInstructions(prVal);
                  var scrInstructions = ParseInstructions(scrVal);
                  if (prInstructions.Length == scrInstructions.Length)
                  {
                    // Snapshot of the bindings: if any instruction pair fails, partial bindings
                    // are undone by restoring this copy, which is why arguments is passed by ref.
                    var frame = new Dictionary<string, string>(arguments);
                    var isMatches = true;
                    var j = 0;
                    while (isMatches && j < prInstructions.Length)
                    {
                      isMatches = MatchString(ref arguments, prInstructions[j], scrInstructions[j]);
                      j++;
                    }
                    if (isMatches) return true;
                    arguments = frame;
                  }
                  if (MatchString(ref arguments, prVal, scrVal)) return true; //два "двоеточия" может быть, поэтому fallback
                }
              }
            }
          }
        }
        else
        {
          if (proc == scr) return true;
        }
      }
      String v;
      // An empty value means the argument is unbound, so it takes the script text and the match
      // succeeds; otherwise the bound value is compared instead of the name.
      if (arguments.TryGetValue(proc, out v))
      {
        if (!string.IsNullOrEmpty(v))
          proc = v;
        else
        {
          arguments[proc] = scr;
          return true;
        }
      }
      if (proc == scr) return true;
      bool irt = false;
      // Strips equal leading characters up to a "<" in proc, then equal trailing ones up to a ">".
      // If this would empty either side, the match fails, so "ab" against "abc" is false. At least
      // one character must be stripped before recursing, which prevents endless recursion on
      // unchanged text.
      while (scr.Length > 0 && proc.Length > 0 && proc[0] == scr[0] && !(proc[0] == '<'))
      {
        proc = proc.Substring(1);
        scr = scr.Substring(1);
        if (string.IsNullOrEmpty(proc) || string.IsNullOrEmpty(scr)) return false;
        irt = true;
      }
      while (scr.Length > 0 && proc.Length > 0 && proc[proc.Length - 1] == scr[scr.Length - 1] && !(proc[proc.Length - 1] == '>'))
      {
        proc = proc.Substring(0, proc.Length - 1);
        scr = scr.Substring(0, scr.Length - 1);
        if (string.IsNullOrEmpty(proc) || string.IsNullOrEmpty(scr)) return false;
        irt = true;
      }
      return (irt && MatchString(ref arguments, proc, scr));
    }
    #endregion

    /// <summary>
    /// Splits on commas at the top level only, skipping over quoted text and nested angle brackets,
    /// then trims each piece. For example, "a,b", &lt;f&lt;x,y&gt;&gt;, z gives three pieces. An
    /// unclosed quote or bracket runs to the end. A trailing comma adds no empty piece.
    /// </summary>
    private static string[] ParseInstructions(string val)
    {
      var instructions = new List<string>();
      var end = val.Length;
      var cIndex = 0;
      var lcIndex = 0;
      while (cIndex < end && val[cIndex] == ' ') cIndex++;
      while (cIndex < end)
      {
        int ngs;
        switch (val[cIndex])
        {
          case '"':
            cIndex++;
            ngs = 1;
            while (cIndex < end && ngs > 0)
            {
              if (val[cIndex] == '"') ngs--;
              cIndex++;
            }
            break;
          case ',':
            {
              instructions.Add(val.Substring(lcIndex, cIndex - lcIndex).Trim());
              cIndex++;
              while (cIndex < end && val[cIndex] == ' ') cIndex++;
              lcIndex = cIndex;
              break;
            }
          case '<':
            cIndex++;
            ngs = 1;
            while (cIndex < end && ngs > 0)
            {
              switch (val[cIndex])
              {
                case '<':
                  ngs++;
                  break;
                case '>':
                  ngs--;
                  break;
              }
              cIndex++;
            }
            break;
          default:
            cIndex++;
            break;
        }

      }
      if (lcIndex < cIndex)
      {
        instructions.Add(val.Substring(lcIndex, cIndex - lcIndex).Trim());
      }
      return instructions.ToArray();
    }

    #endregion

    /// <summary>
    /// The base validator knows no modules, so every module check here fails; derived validators
    /// can override this to accept module names.
    /// </summary>
    public virtual bool HasModule(String module)
    {
      return false;
    }

    #region ReportErrorOnAllChildren

    /// <summary>
    /// Reports each direct child separately; when a factory is given, each report gets its own fix
    /// created for that child.
    /// </summary>
    protected static void ReportErrorOnAllChildren(IMetaTextLoggingStream reporter, MetaTextLine l, MetaTextSelectionMode mode, String error,
                                                   IQuickFixActionFactory action = null)
    {
      MetaTextLine c;
      if (action == null)
      {
        foreach (var child in l.Nodes)
        {
          c = child;
          reporter.RegisterMessage(Severity.Warning, mode, c, error);
        }
      }
      else
      {
        foreach (var child in l.Nodes)
        {
          c = child;
          reporter.RegisterMessage(Severity.Warning, mode, c, error, action.Create(c));
        }
      }
    }

    #endregion

    #region ReportErrorOnChidrensFrom

    /// <summary>
    /// Reports every child from index start onward as a whole-line warning; earlier children are
    /// untouched.
    /// </summary>
    private static void ReportErrorOnChidrensFrom(IMetaTextLoggingStream reporter, MetaTextLine l, int start, String error)
    {
      if (l.Nodes.Count > start)
      {
        for (int i = start; i < l.Nodes.Count; i++)
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Line, l.Nodes[i], error);
      }
    }

    #endregion

    /// <summary>
    /// Reports only when the line has no children, optionally with the given fix.
    /// </summary>
    private static void ReportErrorIfNoSubkeys(IMetaTextLoggingStream reporter, MetaTextLine l, String error, IQuickFixAction action = null)
    {
      if (l.Nodes.Count == 0)
        reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, l, error, action);
    }

    /// <summary>
    /// Switches reporter.FileName to each unused procedure's file while reporting, so each hint and
    /// its delete-file fix attach to that file. The path is root\Include\&lt;name&gt;.utx, built
    /// from the procedure name. The original file name is restored afterwards.
    /// </summary>
    internal void ReportWarningAboutNotUsedProcedures(IMetaTextLoggingStream reporter, string root)
    {
      string oldFilename = reporter.FileName;
      string path;
      foreach (string s in NotUsedProcedures)
      {
        path = root + @"\Include\" + s + ".utx";
        reporter.FileName = path;
        reporter.RegisterMessage(Severity.Info,
          GetErrorText("Warning", "01000001") + " : " + s, new QuickFixDeleteFile(path));
      }
      reporter.FileName = oldFilename;
    }
  }
}
