/*
 * Validates automatic test files and the procedure files in a test folder's include directory,
 * reporting errors, warnings and quick fixes to a logging stream. CheckFolder walks the folders
 * depth first; in each one it loads and validates the include procedures, reusing cached per-file
 * results, before it parses and checks the test files. The constructor registers handlers for the
 * name, references, datasets, modules and script keys. These handlers fill per-file state: module
 * names, the script node, dataset globals and procedure parameters. AfterCheck and the
 * unused-variable checks then read that state. A procedure counts as used when some file's text
 * contains "Call <name>". The class also looks for repeated runs of script steps that could become
 * a procedure: it builds candidate procedures from windows of steps, turns their literal values
 * into parameters, and counts the matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Zalnovel.Ai;
using Zalnovel.Core;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Common;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.TestManagement.QuickFixes;
using Zalnovel.Ide.Plugins.WorkspaceManagement;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement
{
  public class AutomaticTestValidator : CommonTestValidator
  {
    /// <summary>
    /// Loads its pattern and message texts from resources embedded in this assembly, then binds
    /// each top-level test key to the handler that validates its value and collects state for the
    /// current file.
    /// </summary>
    public AutomaticTestValidator()
      : base(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TestManagement.MetaText.autotest.pattern", "Zalnovel.Ide.Plugins.TestManagement.MetaText.plugin.messages")
    {
      AddValueValidationHandler("test:name", ValidateNameHandler);
      AddValueValidationHandler("test:references", ValidateReferencesHandler);
      AddValueValidationHandler("test:datasets", ValidateDatasetsHandler);
      AddValueValidationHandler("test:modules", ValidateModulesHandler);
      AddValueValidationHandler("test:script", ValidateScriptHandler);
    }

    /// <summary>
    /// Loader names from the last ValidateDatasets call, Default included; null until that method
    /// first runs, and replaced only when it gets a null line or reaches its end.
    /// </summary>
    public IList<string> Datasets { get { return FDatasets; } }
    List<string> FDatasets;

    /// <summary>
    /// Names of the modules declared in the file being checked; emptied before each file check.
    /// </summary>
    public IList<string> Modules { get { return FModules; } }

    private readonly List<string> FModules = new List<string>();
    /// <summary>
    /// Parameter names of the procedure being checked; ValidateVariables reports those that its
    /// script never uses.
    /// </summary>
    private readonly List<string> FProcedureParameters = new List<string>();
    /// <summary>
    /// Script node of the file being checked, set by the script handler; AfterCheck and
    /// FindCodeDuplicates work on it.
    /// </summary>
    MetaTextLine FScript;
    /// <summary>
    /// Counter that makes generated parameter names unique; it is static, so all instances share
    /// it, and MakeProcedureDescriptor resets it on each call.
    /// </summary>
    static int FAutoCreatedCount;

    /// <summary>
    /// The modules and the script belong to the file being checked, so the previous file's are
    /// dropped first.
    /// </summary>
    protected override void BeforeCheck(IMetaTextLoggingStream reporter)
    {
      base.BeforeCheck(reporter);
      ClearModules();
      FScript = null;
    }

    protected override void AfterCheck(IMetaTextLoggingStream reporter)
    {
      base.AfterCheck(reporter);
      // A file without a Script has been reported by the pattern and has nothing more to check.
      if (FScript == null) return;
      GenerateProtocolProcedures(System.IO.Path.GetDirectoryName(FileName), FScript);
      ValidatePossibleProcedureEntry(FileName, FScript, reporter);
      // The script's parent is the file root, where ValidateVariables looks up the Datasets
      // section and the Procedure header.
      ValidateVariables(FScript.Parent, FScript, reporter);
    }

    /// <summary>
    /// Works on the script kept from the last check, so it only makes sense after a file has been
    /// checked; it stops at the first repeated block it reports.
    /// </summary>
    public void FindCodeDuplicates(IMetaTextLoggingStream reporter)
    {
      AdviceProcedures(FScript, reporter); 
    }

    private bool ValidateNameHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
    {
      // The quick fix sets the test name to the file name without its extension, e.g. Login.utx
      // gives Login.
      if (string.IsNullOrEmpty(l.KeyValue))
        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, l, GetErrorText("Error", "00000055"), new QuickFixUpdateValue(l, "Исправить имя теста", Path.GetFileNameWithoutExtension(FileName)));
      return true;
    }

    /// <summary>
    /// Each reference must be a key found anywhere in the checklist.utx beside the test file. A
    /// known reference whose line holds nothing but its key gets a warning and a quick fix that
    /// adds the checklist text as documentation. Without a checklist the dictionary stays empty, so
    /// every reference is warned about as unknown.
    /// </summary>
    private bool ValidateReferencesHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
    {
      string root = Path.GetDirectoryName(FileName);
      MetaTextLine checklist = IdeCache.LoadMetaText(root + "\\checklist.utx", null);
      Dictionary<string, string> dict = new Dictionary<string, string>();
      if (checklist != null)
        UpdateCheckListData(dict, checklist);
      foreach (MetaTextLine n in l.Nodes)
      {
        if (!dict.ContainsKey(n.Key))
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, n, GetErrorText("Warning", "00000017"));
        else if (n.Key == n.Value.Trim())
          reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, n, GetErrorText("Warning", "00000016"), new QuickFixAddDocComment(n, dict[n.Key]));
      }
      return true;
    }

    private bool ValidateDatasetsHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
    {
      ValidateDatasets(l, reporter);
      return true;
    }

    /// <summary>
    /// Flattens the checklist tree depth first into key-to-KeyValue pairs; empty keys are skipped
    /// and the first line with a given key wins.
    /// </summary>
    private static void UpdateCheckListData(IDictionary<string, string> checklist, MetaTextLine l)
    {
      if (!string.IsNullOrEmpty(l.Key) && !checklist.ContainsKey(l.Key))
        checklist.Add(l.Key, l.KeyValue);
      foreach (MetaTextLine n in l.Nodes)
        UpdateCheckListData(checklist, n);
    }

    /// <summary>
    /// A module's name is recorded even when its sections contain errors, so HasModule still sees
    /// it. A module with an empty key is reported, but its sections are still checked.
    /// </summary>
    private bool ValidateModulesHandler(MetaTextLine line, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
    {
      reporter.RegisterMarker(line.Index, line.Key);
      foreach (MetaTextLine l in line.Nodes)
      {
        string n = l.Key;
        if (string.IsNullOrEmpty(n))
          reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, l, GetErrorText("Error", "00000030"));
        else
        {
          FModules.Add(n);
        }
        foreach (MetaTextLine c in l.Nodes)
        {
          string s = c.Key;
          // Only Protocol, Protocols, Filter and Generation sections are allowed; each case
          // continues the outer loop, so only unknown keys reach the error below.
          switch (s)
          {
            case "Protocol":
              ValidateProtocol(c, reporter);
              continue;
            case "Protocols":
              ValidateProtocols(c, reporter);
              continue;
            case "Filter":
              ValidateFilter(c, reporter);
              continue;
            case "Generation":
              continue;
          }
          reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, c, GetErrorText("Error", "00000031"));
        }
      }
      return true;
    }

    private void ValidateProtocol(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      // A protocol needs a non-empty name that the workspace knows, and only Generation may appear
      // beneath it.
      reporter.RegisterErrorIfKeyValueEmpty(l, GetErrorText("Error", "00000048"), null);
      if (!WorkspaceData.IsProtocol(l.KeyValue))
      {
        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, l, GetErrorText("Error", "00000051"));
      }
      foreach (MetaTextLine c in l.Nodes)
      {
        if (c.Key != "Generation")
        {
          reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, c, GetErrorText("Error", "00000049"));
        }
      }
    }

    private void ValidateProtocols(MetaTextLine l, IMetaTextLoggingStream reporter)
    {
      // Each child names one protocol, which must be known to the workspace and must have nothing
      // nested under it.
      foreach (MetaTextLine protocolName in l.Nodes)
      {
        if (!WorkspaceData.IsProtocol(protocolName.Key))
        {
          reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, protocolName, GetErrorText("Error", "00000051"));
        }
        ReportErrorOnAllChildren(reporter, protocolName, MetaTextSelectionMode.Key, GetErrorText("Error", "00000050"), null);
      }
    }

    private bool ValidateScriptHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
    {
      // Keeping the script node here is what makes AfterCheck run the procedure and variable
      // checks for this file.
      FScript = l;
      reporter.RegisterMarker(l.Index, l.Name);
      ValidateScriptSteps(l, reporter);
      return true;
    }

    /// <summary>
    /// Removes from FNotUsedProcedures every procedure whose call appears in a .utx file of the
    /// folder, skipping checklist files. This is a plain substring search: for a procedure Login,
    /// the text Call &lt;Login&gt; anywhere in a file marks it used. Files are opened with shared
    /// read-write access and decoded with the encoding detected for each one.
    /// </summary>
    internal void CheckProcedures(string root)
    {
      foreach (string fname in Directory.GetFiles(root, "*.utx"))
      {
        if (fname.EndsWith("checklist.utx"))
          continue;
        Encoding enc = EncodingType.GetType(fname);
        string fContent;
        using (TextReader reader = new StreamReader(File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), enc))
          fContent = reader.ReadToEnd();
        // Removals are collected and applied after the loop, so the set being enumerated does not
        // change during the foreach.
        List<string> toRemove = new List<string>();
        foreach (string p in FNotUsedProcedures)
        {
          if (fContent.Contains("Call <" + p + ">"))
            toRemove.Add(p);
        }
        foreach (var p in toRemove)
          FNotUsedProcedures.Remove(p);
      }
    }

    /// <summary>
    /// Same substring search as CheckProcedures, applied to text the caller has already read;
    /// CheckFile passes each test file's content.
    /// </summary>
    internal void MarkUsedProcedures(string content)
    {
      List<string> toRemove = new List<string>();
      foreach (string p in FNotUsedProcedures)
      {
        if (content.Contains("Call <" + p + ">"))
        {
          toRemove.Add(p);
        }
      }
      foreach (var p in toRemove)
        FNotUsedProcedures.Remove(p);
    }

    /// <summary>
    /// Path of the file whose results are being produced; set per procedure and per test file.
    /// </summary>
    public string ProcessedFileName { get { return FProcessedFileName; } set { FProcessedFileName = value; } }
    string FProcessedFileName;
    /// <summary>
    /// Rebuilds the procedure table from the include folder and returns whether any of its files
    /// needed revalidation; returns false for a missing folder. A stale cached result for even one
    /// file forces every file in the folder to be revalidated.
    /// </summary>
    internal bool LoadAndValidateProcedures(string incdir, IMetaTextLoggingStream reporter)
    {
      FContext = ProjectInfrastructure.ContextOf(incdir);
      FIncludeRoot = incdir;
      FProcedures.Clear();
      FProcRegex = null;
      FNotUsedProcedures.Clear();
      if (!Directory.Exists(incdir))
        return false;
      bool validationRequired = false;
      foreach (string fileName in Directory.GetFiles(incdir, "*.utx"))
      {
        // The first pass only asks each cached result whether it is stale, and stops at the first
        // one that is.
        MemoryLoggingStream stream = ValidationResultCache.Instance.QueryStream(fileName, false);
        if (stream.ValidationRequired)
        {
          validationRequired = true;
          break;
        }
      }

      foreach (string fileName in Directory.GetFiles(incdir, "*.utx"))
      {
        MemoryLoggingStream stream = ValidationResultCache.Instance.QueryStream(fileName, validationRequired);
        FProcessedFileName = fileName;
        ProcedureDescriptor pd = LoadAndValidateProcedure(fileName, stream);

        // A procedure with no steps is left out of the table, so it is never marked as unused or
        // matched. The error naming it is added only while its file is being revalidated.
        if (pd.StepsCount == 0)
        {
          if (stream.ValidationRequired)
            stream.RegisterError(GetErrorText("Error", "00000066") + pd.Name);
        }
        else
          FProcedures.Add(pd.Name, pd);
      }

      if (FProcedures.Count > 0)
      {
        // Every procedure starts out as unused; CheckProcedures and MarkUsedProcedures later
        // remove the ones they find called. Stale procedures are checked like a script, with their
        // arguments as parameters and with Empty and self added as known variables.
        foreach (var procName in FProcedures)
        {
          MemoryLoggingStream stream = ValidationResultCache.Instance.QueryStream(procName.Value.FileName, validationRequired);
          FProcessedFileName = procName.Value.FileName;
          FNotUsedProcedures.Add(procName.Value.Name);
          if (stream.ValidationRequired)
          {
            // Globals are cleared so the dataset values of a previously checked test take no part
            // in this procedure's variable check.
            FGlobals.Clear();
            FProcedureParameters.Clear();
            foreach (var a in procName.Value.Arguments)
              FProcedureParameters.Add(a.Name);
            FVariables.Add("Empty");
            FVariables.Add("self");
            // Messages are attributed to the include path built from the procedure name.
            FProcessedFileName = incdir + "\\" + procName.Value.Name + ".utx";
            reporter.FileName = incdir + "\\" + procName.Value.Name + ".utx";
            MetaTextLine element = procName.Value.Schema.QueryNode("Script");
            ValidateScriptSteps(element, stream);
            ValidateVariables(procName.Value.Schema, element, stream);
            GenerateProtocolProcedures(incdir, element);
            // Each possible procedure with more than one step is searched for inside this script,
            // giving warning 00000014 where it could be called.
            foreach (var item in PossibleProcedures)
            {
              if (item.Value.StepsCount > 1)
                FindPossibleProcedureEntry(procName.Value.Name, item.Value, element, GetErrorText("Warning", "00000014"), stream);
            }

            if (element.Nodes.Count == 1 && element.Nodes[0].KeyValue.StartsWith("Call"))
            {
              stream.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, element, GetErrorText("Error", "00000075"));
            }
            stream.ValidationRequired = false;
          }
          stream.Upload(reporter);
        }
        FProcedureParameters.Clear();
      }
      FProcedureParameters.Clear();
      return validationRequired;
    }

    ProcedureDescriptor LoadAndValidateProcedure(string file, MemoryLoggingStream reporter)
    {
      // Descriptors come from the IDE cache; the header is checked only when the file's stream
      // needs revalidation.
      ProcedureDescriptor pd = IdeCache.QueryDescriptor<ProcedureDescriptor>(file);
      if (reporter.ValidationRequired)
      {
        MetaTextLine pl = pd.Schema.QueryNode("Procedure");
        ValidateProcedureHeader(pl, pd.Name + ".utx", reporter);
      }
      return pd;
    }

    /// <summary>
    /// Resets the parameter list and rebuilds it from the header's children, also registering each
    /// parameter as a known variable. The header value must equal the file name without its
    /// extension: fName Login.utx requires Login, and the quick fix rewrites it. Any line nested
    /// under a parameter is an error with a delete fix.
    /// </summary>
    internal void ValidateProcedureHeader(MetaTextLine line, string fName, IMetaTextLoggingStream reporter)
    {
      FProcedureParameters.Clear();
      string name = Path.GetFileNameWithoutExtension(fName);
      if (line == null)
      {
        reporter.RegisterMessage(Severity.Error, GetErrorText("Error", "00000043"), new QuickFixCreateProcedureHeader(name));
        return;
      }

      if (line.KeyValue != name)
      {
        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Value, line, GetErrorText("Error", "00000054"), new QuickFixUpdateValue(line, "Исправить имя процедуры", name));
      }

      foreach (MetaTextLine l in line.Nodes)
      {
        string key = l.Key;
        FVariables.Add(key);
        FProcedureParameters.Add(key);
        ReportErrorOnAllChildren(reporter, l, MetaTextSelectionMode.Key, GetErrorText("Error", "00000047"), QuickFixFactory<QuickFixDeleteLine>.Instance);
      }
    }

    /// <summary>
    /// Returns false at the first structural error: no loaders at all, no Default loader, or a
    /// loader without steps. Default supplies the candidate globals, and a key that another loader
    /// also sets is dropped from them.
    /// </summary>
    internal bool ValidateDatasets(MetaTextLine line, IMetaTextLoggingStream reporter)
    {
      FGlobals.Clear();
      if (line == null)
      {
        FDatasets = new List<string>();
        return false;
      }

      reporter.RegisterMarker(line.Index, "Наборы данных");
      Dictionary<string, string> declaredGlobals = new Dictionary<string, string>();

      if (line.Nodes.Count == 0)
      {
        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, line, GetErrorText("Error", "00000056"));
        return false;
      }

      MetaTextLine defLoader = line.QueryNode("Default");
      if (defLoader == null)
      {
        reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, line, GetErrorText("Error", "00000057"));
        return false;
      }

      foreach (MetaTextLine dl in defLoader.Nodes)
      {
        MetaTextLine n = dl;
        string nval = n.KeyValue;
        // Only Default entries with a real value become candidate globals; empty values and the
        // flags True and False are skipped, and the first entry for a key wins.
        if (!string.IsNullOrEmpty(nval) && nval != "True" && nval != "False")
        {
          if (!declaredGlobals.ContainsKey(n.Key))
            declaredGlobals.Add(n.Key, n.KeyValue);

          AddVariable(n.Key, n);
        }

        string doc = n.Documentation;
        // Documentation starting with |iterator: names an iterator after that ten-character
        // prefix, e.g. " |iterator: Row " adds Row.
        if (doc != null && doc.Trim().StartsWith("|iterator:"))
        {
          doc = doc.Trim();
          doc = doc.Substring(10).Trim();
          FIterators.Add(doc);
        }
      }

      List<string> loaders = new List<string>();

      // Default is visited again here, so its keys are also added as variables and its name
      // appears in the loader list.
      foreach (MetaTextLine dsLoader in line.Nodes)
      {
        MetaTextLine n = dsLoader;
        if (n.Nodes.Count == 0)
        {
          reporter.RegisterMessage(Severity.Error, MetaTextSelectionMode.Key, n, GetErrorText("Error", "00000058"));
          return false;
        }

        loaders.Add(n.Key);


        foreach (MetaTextLine loadSequence in n.Nodes)
        {
          // For a step with nested lines, balanced brackets in its value turn each nested line
          // into an error with a delete fix.
          if (loadSequence.Nodes.Count > 0)
          {
            if (CheckBraces(loadSequence.KeyValue.Trim()))
            {
              ReportErrorOnAllChildren(reporter, loadSequence, MetaTextSelectionMode.Key, GetErrorText("Error", "00000059"), QuickFixFactory<QuickFixDeleteLine>.Instance);
            }
          }
          string key = loadSequence.Key;
          AddVariable(key, loadSequence);

          if (n.Key != "Default")
            declaredGlobals.Remove(key);
        }
      }

      // FGlobals maps each global's value to its variable name. A link value is first resolved
      // through the data file. A value that is already a key keeps its first name.
      foreach (var g in declaredGlobals)
      {
        if (!FGlobals.ContainsKey(g.Value))
        {
          if (MetaText.IsLink(g.Value))
          {
            FGlobals.Add(LoadDataVariable(MetaText.UnwindLink(g.Value)), g.Key);
          }
          else
            FGlobals.Add(g.Value, g.Key);
        }
      }

      FDatasets = loaders;
      return true;
    }

    /// <summary>
    /// Turns a dotted link into a slash path and looks it up in Data/data.utx; for files in an
    /// include folder, the Data folder beside that include folder is used. E.g. Users.Admin.Login
    /// for C:\T\include\p.utx selects Users/Admin/Login in C:\T/Data/data.utx. If the data file or
    /// the node is missing, the link text comes back unchanged.
    /// </summary>
    private string LoadDataVariable(string p)
    {
      string val = p.Replace(".", "/");
      string dir = Path.GetDirectoryName(FileName);
      if (dir.EndsWith("include", StringComparison.OrdinalIgnoreCase))
      {
        dir = Path.GetDirectoryName(dir) + "/Data/data.utx";
      }
      else
        dir = dir + "/Data/data.utx";
      var datafile = IdeCache.LoadMetaText(dir, Terminator.Instance);
      if (datafile != null)
      {
        var node = datafile.Select(val);
        if (node != null)
        {
          return node.KeyValue;
        }
      }
      return p;
    }

    /// <summary>
    /// True only when the counts of &lt; and &gt; match and the counts of { and } match; order is
    /// not checked, so "}{" passes while "&lt;a" fails. The = and | cases change nothing.
    /// </summary>
    private static bool CheckBraces(string p)
    {
      int curlyBrackets = 0;
      int angleBrackets = 0;

      foreach (char c in p)
      {
        switch (c)
        {
          case '<':
            angleBrackets++;
            break;
          case '{':
            curlyBrackets++;
            break;
          case '}':
            curlyBrackets--;
            break;
          case '>':
            angleBrackets--;
            break;
          case '=':

            break;
          case '|':
            break;
          default:
            break;
        }
      }
      return curlyBrackets == 0 && angleBrackets == 0;
    }

    /// <summary>
    /// Reports declared names that are never used. Globals first go through
    /// ValidatePossibleVariableEntry. Names found in the script are then dropped, and after that
    /// names found in values of the Datasets section, where a key alone doesn't count as use. Any
    /// name left without an iterator is warned about, on its Default line with a delete fix when
    /// that line exists.
    /// </summary>
    void ValidateVariables(MetaTextLine root, MetaTextLine line, IMetaTextLoggingStream reporter)
    {
      if (FGlobals.Count > 0)
      {
        ValidatePossibleVariableEntry(line, reporter);

        List<string> l1 = new List<string>();
        l1.AddRange(FGlobals.Values);
        ValidateGlobalUsage(line, l1);

        MetaTextLine datasets = root.QueryNode("Datasets");
        ValidateGlobalUsage(datasets, l1, true);
        if (datasets != null)
        {
          datasets = datasets.QueryNode("Default");
        }


        foreach (string x in l1)
        {
          string globalName = x;
          if (!HasIterator(globalName))
          {
            MetaTextLine dataLoader = datasets != null ? datasets.QueryNode(globalName) : null;
            if (dataLoader != null)
              reporter.RegisterMessage(Severity.Warning, MetaTextSelectionMode.Key, dataLoader, GetErrorText("Warning", "00000009") + " : " + globalName, new QuickFixDeleteLine(dataLoader));
            else
              reporter.RegisterWarning(GetErrorText("Warning", "00000009") + " : " + globalName);
          }
        }
      }

      // Parameters follow the same scheme against the Procedure header, reported as information
      // with a fix that deletes the parameter.
      if (FProcedureParameters.Count > 0)
      {
        List<string> l2 = new List<string>();
        l2.AddRange(FProcedureParameters);
        ValidateGlobalUsage(line, l2);
        MetaTextLine plist = root.QueryNode("Procedure");
        foreach (string x in l2)
        {
          string argName = x;
          if (!HasIterator(argName))
          {
            MetaTextLine decl = plist != null ? plist.QueryNode(argName) : null;
            if (decl != null)
              reporter.RegisterMessage(Severity.Information, MetaTextSelectionMode.Key, decl, GetErrorText("Warning", "00000018") + " : " + argName, new QuickFixDeleteLine(decl, "Удалить параметр процедуры"));
            else
              reporter.RegisterWarning(GetErrorText("Warning", "00000018") + " : " + argName);
          }
        }
      }
    }

    /// <summary>
    /// Removes from usedVariables each name the subtree uses, recursing depth first and returning
    /// early once the list is empty. A line uses a name when its key is the name or the name in
    /// angle brackets (unless denyDefinition is set), or when its value contains the name anywhere.
    /// So a value Login &lt;userid&gt; counts as using id.
    /// </summary>
    private static void ValidateGlobalUsage(MetaTextLine line, List<string> usedVariables, bool denyDefinition = false)
    {
      if (line == null || usedVariables.Count == 0)
        return;

      List<string> toRemove = new List<string>();

      foreach (string s in usedVariables)
      {
        if (!denyDefinition && (line.Key == s || line.Key == "<" + s + ">"))
          toRemove.Add(s);
        else
        {
          string kval = line.KeyValue;
          if (!string.IsNullOrEmpty(kval) && kval.Contains(s))
            toRemove.Add(s);
        }
      }

      foreach (var s in toRemove)
        usedVariables.Remove(s);

      foreach (MetaTextLine c in line.Nodes)
      {
        ValidateGlobalUsage(c, usedVariables, denyDefinition);
      }
    }

    public override bool HasModule(string x)
    {
      // Answers from the modules collected during the current file check.
      return FModules.Contains(x);
    }

    internal void ClearModules()
    {
      FModules.Clear();
    }

    /// <summary>
    /// Reads the file with its detected encoding, marks the procedures it calls as used, then
    /// parses it. A References section is looked for at the root, then under Head; a missing or
    /// empty one is an error. A file whose first line is still the automatic-template marker skips
    /// full validation.
    /// </summary>
    void CheckFile(string fname, IMetaTextLoggingStream reporter)
    {
      FProcessedFileName = fname;
      // FileName must be set before parsing, since the handlers resolve checklist.utx and
      // Data/data.utx relative to it.
      FileName = fname;
      ConsoleLoggingStream clog = reporter as ConsoleLoggingStream;
      if (clog != null)
        clog.FileName = fname;
      Encoding enc = EncodingType.GetType(fname);
      string fContent;
      using (TextReader reader = new StreamReader(File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), enc))
        fContent = reader.ReadToEnd();

      MarkUsedProcedures(fContent);

      List<string> content = new List<string>();
      content.AddRange(fContent.Split('\n'));
      // Lines are split on newline only; Trim removes a trailing carriage return, so the marker
      // also matches in CRLF files.
      bool isItCreatedByTemplate = content.Count > 0 && content[0].Trim() == "; Заготовка создана автоматически. После изменения удалите эту линию.";
      MetaTextLine root = MetaTextParser.Parse(content, reporter);

      MetaTextLine references = root.QueryNode("References");
      if (references == null)
      {
        MetaTextLine header = root.QueryNode("Head");
        if (header != null)
          references = header.QueryNode("References");
      }
      if (references != null)
      {
        if (references.Nodes.Count == 0)
          reporter.RegisterError(GetErrorText("Error", "00100002"));
      }
      else
      {
        reporter.RegisterError(GetErrorText("Error", "00100001"));
      }

      if (!isItCreatedByTemplate)
      {
        base.ValidateRoot(root, reporter);
      }
    }

    /// <summary>
    /// Subfolders are checked first. The include folder is then processed before this folder's
    /// tests, so procedures are known before tests are checked. Data folders are skipped. Include
    /// subfolders are only searched for Call usages.
    /// </summary>
    public void CheckFolder(string root, IMetaTextLoggingStream reporter)
    {
      foreach (string dir in Directory.GetDirectories(root))
      {
        string xdir = dir.ToLower();
        if (!xdir.EndsWith("\\data") && !xdir.EndsWith("\\include"))
          CheckFolder(dir, reporter);
      }

      // Loading the include folder refills FNotUsedProcedures, so only usages found from this
      // point on clear its procedures.
      LoadAndValidateProcedures(root + "\\include", reporter);

      foreach (string dir in Directory.GetDirectories(root))
      {
        if (dir.ToLower().EndsWith("\\include"))
          CheckProcedures(dir);
      }

      foreach (string file in Directory.GetFiles(root, "*.utx"))
      {
        // This EndsWith is case-sensitive, unlike the folder tests above.
        if (!file.EndsWith("checklist.utx"))
          CheckFile(file, reporter);
      }

      foreach (string file in Directory.GetFiles(root, "*.manual"))
      {
        CheckFile(file, reporter);
      }
    }

    /// <summary>
    /// Reports each child of line where the procedure's steps match, with an information message
    /// and a quick fix built from the parameter values that CheckEquivalence filled in. Unlike
    /// CountPossibleProcedureEntry it tries every start position without skipping past a match. It
    /// also descends into Repeat and If blocks and into every branch of a Switch.
    /// </summary>
    internal void MarkPossibleProcedureEntry(ProcedureDescriptor descriptor, MetaTextLine line, IMetaTextLoggingStream reporter)
    {
      MetaTextLine script = descriptor.Schema.QueryNode("Script");
      if (script == null)
        return;
      MetaTextLine parameters = descriptor.Schema.QueryNode("Procedure");
      if (parameters == null)
        return;
      int nodes = line.Nodes.Count;
      for (int i = 0; i < nodes; i++)
      {
        // Each start position gets a fresh map with every parameter unbound, because
        // CheckEquivalence fills it by reference.
        Dictionary<string, string> pars = new Dictionary<string, string>();
        foreach (var p in parameters.Nodes)
        {
          if (!pars.ContainsKey(p.Key))
            pars.Add(p.Key, "");
        }

        if (CheckEquivalence(ref pars, script, line, i))
        {
          reporter.RegisterMessage(Severity.Information, MetaTextSelectionMode.Key, line.Nodes[i], GetErrorText("Warning", "00000007") + " (" + descriptor.StepsCount + " шагов)",
            new QuickFixW00007(line.Nodes[i], IncludeRoot, descriptor, pars)
            );
        }
        if (line.Nodes[i].KeyValue.StartsWith("Repeat"))
          MarkPossibleProcedureEntry(descriptor, line.Nodes[i], reporter);
        else if (line.Nodes[i].KeyValue.StartsWith("If"))
          MarkPossibleProcedureEntry(descriptor, line.Nodes[i], reporter);
        else if (line.Nodes[i].KeyValue.StartsWith("Switch"))
        {
          foreach (MetaTextLine c in line.Nodes[i].Nodes)
            MarkPossibleProcedureEntry(descriptor, c, reporter);
        }
      }
    }
    /// <summary>
    /// Counts matches without overlap: after a match at i the loop resumes at i + StepsCount, e.g.
    /// 5 steps matched at 2 resume at 7. Nested Repeat, If and Switch bodies are searched only for
    /// steps that don't start a match. Returns zero when the descriptor lacks a Script or Procedure
    /// node.
    /// </summary>
    internal static int CountPossibleProcedureEntry(ProcedureDescriptor descriptor, MetaTextLine line)
    {
      MetaTextLine script = descriptor.Schema.QueryNode("Script");
      if (script == null)
        return 0;
      MetaTextLine parameters = descriptor.Schema.QueryNode("Procedure");
      if (parameters == null)
        return 0;
      int rval = 0;
      int nodes = line.Nodes.Count;

      for (int i = 0; i < nodes; i++)
      {
        Dictionary<string, string> pars = new Dictionary<string, string>();
        foreach (var p in parameters.Nodes)
        {
          pars[p.Key] = "";
        }

        if (CheckEquivalence(ref pars, script, line, i))
        {
          rval++;
          i += descriptor.StepsCount - 1;
        }
        else
        {
          string cmd = line.Nodes[i].KeyValue;
          if (cmd.StartsWith("Repeat"))
            rval += CountPossibleProcedureEntry(descriptor, line.Nodes[i]);
          else if (cmd.StartsWith("If"))
            rval += CountPossibleProcedureEntry(descriptor, line.Nodes[i]);
          else if (cmd.StartsWith("Switch"))
          {
            foreach (MetaTextLine c in line.Nodes[i].Nodes)
              rval += CountPossibleProcedureEntry(descriptor, c);
          }
        }
      }

      return rval;
    }

    /// <summary>
    /// Builds a candidate procedure from length consecutive steps starting at i, or returns null
    /// when the window runs past the end (i = 3 and length = 5 need 8 children). The copied steps
    /// share one parameter map, so equal values share a parameter. Windows made only of Receive
    /// steps with a single Kernel.StateChanged child, or only of Call steps with one alias, also
    /// give null.
    /// </summary>
    public static ProcedureDescriptor MakeProcedureDescriptor(MetaTextLine line, int i, int length = 2)
    {
      // Reset so generated name suffixes start from 0 for each candidate.
      FAutoCreatedCount = 0;
      if (i + length > line.Nodes.Count)
        return null;
      ProcedureDescriptor pd = new ProcedureDescriptor();
      pd.Name = i.ToString();

      MetaTextLine pl = new MetaTextLine(1, "Procedure", "AutoCreated" + i);
      MetaTextLine sl = new MetaTextLine(2, "Script");
      Dictionary<string, string> pars = new Dictionary<string, string>();
      for (int j = i; j < i + length; j++)
      {
        string val = line.Nodes[j].Value;
        // Each step keeps its whole text; only the lines nested under it are turned into
        // parameters.
        MetaTextLine l = new MetaTextLine(3, val);
        foreach (MetaTextLine c in line.Nodes[j].Nodes)
        {
          l.AddChild(Clone(c, pars));
        }

        sl.AddChild(l);
      }

      bool isSend = true;
      foreach (MetaTextLine c in sl.Nodes)
      {
        MetaTextLine l = c;
        if (!c.KeyValue.StartsWith("Receive ") || l.Nodes.Count != 1 || l.Nodes[0].Key != "Kernel.StateChanged")
        {
          isSend = false;
          break;
        }
      }

      if (isSend)
        return null;

      // На случай, когда шаги с одинаковым параметром
      bool isCall = true;
      string callAlias = string.Empty;
      foreach (MetaTextLine c in sl.Nodes)
      {
        MetaTextLine l = c;
        if (l.KeyValue.StartsWith("Call"))
        {
          if (string.IsNullOrEmpty(callAlias))
            callAlias = l.GetAlias();
          else if (callAlias != l.GetAlias())
          {
            isCall = false;
            break;
          }
        }
        else
        {
          isCall = false;
          break;
        }
      }

      if (isCall)
        return null;

      foreach (var p in pars)
      {
        // Each header line has the parameter name as its key and the original literal as its
        // value.
        pl.AddChild(new MetaTextLine(0, p.Value, p.Key));
      }

      MetaTextLine root = new MetaTextLine(0, "");
      root.AddChild(pl);
      root.AddChild(sl);
      pd.Schema = root;
      return pd;
    }
    /// <summary>
    /// Copies a line tree, replacing each non-empty value with a parameter reference; message lines
    /// keep their text, but their children are still copied. A value seen before reuses its
    /// parameter. A new value is named from the key after its first dot, with the counter appended
    /// if that name is taken. E.g. User.Name = Bob gives &lt;Name&gt;, Admin.Name = Eve then gives
    /// &lt;Name0&gt; when the counter is 0, and a later Bob gives &lt;Name&gt; again.
    /// </summary>
    private static MetaTextLine Clone(MetaTextLine source, Dictionary<string, string> parameters)
    {
      MetaTextLine rval;
      if (Zalnovel.Ide.Plugins.ProjectMetaData.WorkspaceData.IsMessage(source.Key))
      {
        rval = new MetaTextLine(source.Index, source.Value);
      }
      else
      {
        string value = source.KeyValue;
        string key;
        if (!string.IsNullOrEmpty(value))
        {
          if (parameters.TryGetValue(value, out key))
          {
            value = "<" + key + ">";
          }
          else
          {
            key = source.Key;
            int dotIndex = key.IndexOf('.');
            // The dotIndex > 0 test keeps a key that starts with a dot whole.
            if (dotIndex > 0)
              key = key.Substring(dotIndex + 1);
            if (parameters.Values.Contains(key))
            {
              key += FAutoCreatedCount;
              FAutoCreatedCount++;
            }
            parameters.Add(value, key);
            value = "<" + key + ">";
          }
        }
        int div = source.DividerPosition;
        rval = new MetaTextLine(source.Index, source.Value.Substring(0, div), value);
      }
      foreach (MetaTextLine c in source.Nodes)
      {
        rval.AddChild(Clone(c, parameters));
      }
      return rval;
    }

    /// <summary>
    /// Start positions run from 0 to count - 5, and for each one window lengths run from count - 2,
    /// capped at 20, down to 5. So the longest block at the earliest start wins, e.g. 10 steps try
    /// starts 0 to 5 with lengths 8 down to 5. Windows that run past the end are skipped. The first
    /// candidate found more than once is reported at each match, and the search returns true.
    /// </summary>
    private bool AdviceProcedures(MetaTextLine line, IMetaTextLoggingStream reporter)
    {
      int nodesCount = line.Nodes.Count;

      for (int nodeNo = 0; nodeNo < nodesCount - 4; nodeNo++)
      {
        int i = nodesCount - 2;
        if (i > 20)
          i = 20;
        while (i > 4)
        {
          ProcedureDescriptor pl = MakeProcedureDescriptor(line, nodeNo, i);
          if (pl != null)
          {
            int reps = CountPossibleProcedureEntry(pl, line);
            if (reps > 1)
            {
              MarkPossibleProcedureEntry(pl, line, reporter);
              return true;
            }
          }
          i--;
        }
      }
      return false;
    }
  }
}
