/*
 * Asks the user for a procedure name and writes a new procedure template file built from a matched
 * pattern line. GenerateTemplate resolves the Templates folder and writes a comment header and a
 * Procedure line. It then writes one parameter line per variable and a Template section. Serialize
 * fills that section by walking the pattern tree depth-first and substituting the variables into
 * each value through Refactor.Eval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalnovel.Dialogs;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  class CreateProcedureQuickFix : QuickFix
  {
    private readonly MetaTextLine FPattern;
    private readonly IDictionary<string, string> FVariables;
    private readonly string FRoot;

    public CreateProcedureQuickFix(MetaTextLine pattern, string root, IDictionary<string, string> variables)
        : base("Создать процедуру", pattern)
    {
      FPattern = pattern;
      FVariables = variables;
      FRoot = root;
    }

    public MetaTextLine Pattern
    {
      get { return FPattern; }
    }

    public IDictionary<string, string> Variables
    {
      get { return FVariables; }
    }

    public override void Run(ITextDocumentController controller)
    {
      var editor = new ValueEditor("Создать новую процедуру", "Создание новой процедуры", "Имя процедуры", "string", "", 600, 450);
      // Nothing is generated when the name dialog is cancelled.
      if (editor.ShowDialog()) {
        GenerateTemplate(FRoot, editor.Value, Pattern, Variables);
      }
    }

    private static void GenerateTemplate(string root, string name, MetaTextLine pattern, IDictionary<string, string> variables)
    {
      var dir = root;
      if (!dir.EndsWith("Templates")) dir += "\\Templates";
      // The file is "<dir>\<name>.utx", so the name "Foo" under "root" gives
      // "root\Templates\Foo.utx".
      var fileName = dir + '\\' + name + ".utx";
      if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
      // FileMode.CreateNew throws IOException when the file already exists, so an existing
      // template is never overwritten. The text is encoded in the Windows-1251 code page.
      using (var w = new StreamWriter(File.Open(fileName, FileMode.CreateNew), Encoding.GetEncoding(1251))) {
        w.WriteLine("; Процедура " + name);
        w.WriteLine("; Версия: 1.0.0");
        w.WriteLine("; Поколение: 1");
        w.WriteLine("; Цель: t0???");
        w.WriteLine("<root>: Kernel/StateMachines/Handlers");
        w.WriteLine("Procedure : " + name);
        foreach (var item in variables) {
          // Each map entry is written as "value : key", the reverse of the map's key-to-value
          // order.
          w.WriteLine("  " + item.Value + " : " + item.Key);
        }
        w.WriteLine("Template");
        Serialize(w, "  ", pattern, variables);
      }
    }

    private static void Serialize(TextWriter w, string shift, MetaTextLine pattern, IDictionary<string, string> variables)
    {
      var val = Refactor.Eval(pattern.KeyValue, variables);
      // An empty evaluated value leaves only the key. For example, key "Send" with value "x" at a
      // two-space shift gives "  Send : x".
      var line = !string.IsNullOrEmpty(val) ? shift + pattern.Key + " : " + val : shift + pattern.Key;
      w.WriteLine(line);
      // Each tree level adds two spaces, so the pattern's children are written at four spaces.
      shift = shift + "  ";
      foreach (var item in pattern.Nodes) {
        Serialize(w, shift, item, variables);
      }
    }
  }
}
