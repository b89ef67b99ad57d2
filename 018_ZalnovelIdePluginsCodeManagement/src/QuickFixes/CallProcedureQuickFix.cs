/*
 * Replaces a block of protocol text with a call to a named procedure, and can first save that
 * procedure's descriptor as a template file under the project's Templates folder. The constructor
 * stores the descriptor, the argument map and the generate flag. Run counts the blocks covered by
 * the procedure's Template node and replaces them with a "Call <name>" header. It then writes one
 * indented argument line for each argument whose value differs from the procedure's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class CallProcedureQuickFix : QuickFix
  {
    /// <summary>
    /// Project root directory that WriteProcedureToFile resolves to a Templates folder.
    /// </summary>
    private readonly string FRoot;
    private ProcedureDescriptor FProcedure;
    private IDictionary<string, string> FArguments;
    private bool FNeedGenerateProcedure = false;

    public CallProcedureQuickFix(MetaTextLine line, string root, ProcedureDescriptor descriptor, IDictionary<string, string> args, bool ngp = false) : base("Заменить на вызов процедуры", line)
    {
      Procedure = descriptor;
      Arguments = args;
      NeedGenerateProcedure = ngp;
      this.FRoot = root;
    }
    public bool NeedGenerateProcedure
    {
      get { return FNeedGenerateProcedure; }
      set { FNeedGenerateProcedure = value; }
    }
    public ProcedureDescriptor Procedure
    {
      get { return FProcedure; }
      set { FProcedure = value; }
    }
    public string ProcedureName
    {
      get { return Procedure.Name; }
    }
    public IDictionary<string, string> Arguments
    {
      get { return FArguments; }
      set { FArguments = value; }
    }
    public override void Run(ITextDocumentController controller)
    {
      if (NeedGenerateProcedure)
      {
        WriteProcedureToFile(Procedure);
      }
      // The number of child nodes under the schema's Template node is the number of consecutive
      // blocks, starting at Line, that the call replaces.
      int CallArgCount = Procedure.Schema.QueryNode("Template").Nodes.Count;
      int number;
      // A key that parses as an integer, such as "01", marks a numbered line. The replacement then
      // starts at the divider, keeps the number and gives "01: Call <Name>". Otherwise it starts
      // at the indentation.
      var isNumbered = int.TryParse(Line.Key, out number);
      var pos = Refactor.SelectBlocks(controller.Lines, Line, CallArgCount);
      var right = isNumbered ? Line.DividerPosition : Line.IdentSize;
      var d = isNumbered ? ": Call <" + ProcedureName + ">\n" : "Call <" + ProcedureName + ">\n";
      controller.ReplaceText(right, Line.Index, pos.Column, pos.Line, d);
      // Argument lines sit two spaces deeper than the call line, so an indentation of 4 gives 6
      // spaces.
      var ident = new string('\u0020', Line.IdentSize + 2);
      foreach (var item in Arguments)
      {
        var def = Procedure.GetDefaultValue(item.Key);
        // Arguments equal to the descriptor's default value are left out, so only overridden
        // values appear under the call.
        if (item.Value != def) controller.InsertText(ident + item.Key + " : " + item.Value + '\n');
      }
    }

    private void WriteProcedureToFile(ProcedureDescriptor descriptor)
    {
      var dir = FRoot;
      // A root already ending in "Templates" is used as it is; otherwise "root" becomes
      // "root\Templates".
      if (!dir.EndsWith("Templates")) dir += "\\Templates";
      descriptor.SaveToFile(dir);
    }
  }
}
