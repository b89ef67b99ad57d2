/*
 * Collapses a set of matched instances into one instance of a procedure template. Line's value
 * becomes the descriptor name, and its children are replaced by one argument line per entry. The
 * other matched instances and the listed links are removed from the model, and link ends that
 * named a removed instance are redirected. Parent links are then rebuilt, and the Links and
 * Instances sections are serialized and written back over their original text spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.CodeManagement.QuickFixes
{
  internal class UseSchemeTemplateQuickFix : MetaTextValueQuickFix
  {
    public UseSchemeTemplateQuickFix(ProcedureDescriptor descr, Dictionary<string, string> args, Dictionary<string, MetaTextLine> match, List<MetaTextLine> links, MetaTextLine line)
      : base("Использовать шаблон " + descr.Name, line)
    {
      Descriptor = descr;
      Arguments = args;
      Links = links;
      Match = match;
    }

    public Dictionary<string, string> Arguments { get; set; }

    public ProcedureDescriptor Descriptor { get; set; }

    public List<MetaTextLine> Links { get; set; }

    public Dictionary<string, MetaTextLine> Match { get; set; }

    public override void Run(ITextDocumentController controller)
    {
      // Line is the matched instance that becomes the templated one.
      var instancesNode = Line.Parent;
      var linksNode = instancesNode.Parent.QueryNode("Links");
      // Both text spans are taken from the current document lines before the model is edited.
      var instSPos = new Place(0, instancesNode.Index);
      var instEPos = Refactor.SelectBlocks(controller.Lines, instancesNode, 1);
      var linkSPos = new Place(0, linksNode.Index);
      var linkEPos = Refactor.SelectBlocks(controller.Lines, linksNode, 1);
      if (linkEPos.Line == controller.Lines.Count) linkEPos = new Place(controller.Lines[controller.Lines.Count - 1].Length, controller.Lines.Count - 1);
      // The key is captured before Line is edited, because redirected links use it as their new
      // prefix.
      var rootName = Line.Key;
      Line.KeyValue = Descriptor.Name;
      Line.Clear();
      foreach (var item in Arguments)
      {
        // Each argument becomes a child line indented eight spaces, with its key converted by
        // Refactor.GetVariableName.
        new MetaTextLine(0, "        " + Refactor.GetVariableName(item.Key) + " : " + item.Value + Environment.NewLine, Line);
      }

      foreach (var item in Match)
      {
        // Line itself is kept as the single instance that carries the template.
        if (item.Value != Line) instancesNode.RemoveNode(item.Value);
      }

      foreach (var item in Links)
      {
        linksNode.RemoveNode(item);
      }
      foreach (var item in linksNode.Nodes)
      {
        var f = item.QueryNode("From");
        var t = item.QueryNode("To");
        f.KeyValue = UpdateLinkTarget(rootName, f.KeyValue, Match);
        t.KeyValue = UpdateLinkTarget(rootName, t.KeyValue, Match);
      }
      FixParents(instancesNode);
      FixParents(linksNode);
      var lnks = linksNode.Serialize("    ");
      controller.ReplaceText(linkSPos.Column, linkSPos.Line, linkEPos.Column, linkEPos.Line, lnks);
      var instns = instancesNode.Serialize("    ");
      controller.ReplaceText(instSPos.Column, instSPos.Line, instEPos.Column, instEPos.Line, instns);
    }

    /// <summary>
    /// Returns "newName.matchKey" for the first match whose instance key equals x, and otherwise x
    /// unchanged. With a match "a" mapped to an instance keyed "B1" and newName "T1", "B1" becomes
    /// "T1.a".
    /// </summary>
    private static string UpdateLinkTarget(string newName, string x, Dictionary<string, MetaTextLine> match)
    {
      foreach (var item in match)
      {
        if (item.Value.Key == x) return newName + '.' + item.Key;
      }
      return x;
    }

    /// <summary>
    /// Sets each descendant's Parent to the node that holds it, recursively, so parent links agree
    /// with Nodes after the removals and the new lines.
    /// </summary>
    private static void FixParents(MetaTextLine l)
    {
      foreach (var item in l.Nodes)
      {
        item.Parent = l;
        FixParents(item);
      }
    }
  }
}
