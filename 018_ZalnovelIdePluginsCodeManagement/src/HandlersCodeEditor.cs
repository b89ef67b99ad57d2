using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    /// <summary>
    /// Code page of the handlers editor: procedures, variables and DSL constructs found by the
    /// last validation are highlighted, and the handlers are listed in the outline.
    /// </summary>
    public class HandlersCodeEditor : MetaTextEditorBase
    {
        private static readonly string[] FSnippets = new[] {
            "Verify\n  01 : <^>\n", "Send\n  01 : <^>", "Receive\n  01 : <^>", "Raise\n : ^", "Answer\n  ^",
            "IsSet\n <^>", "IsNotSet\n <^>", "SetTo : <^>", "Call <^>", "Set : \n  ^", "Invoke : ^"
        };

        private static readonly Regex FKeywordRegex =
            new Regex(
                @"\b(Invoke|Await|Send|Answer|Receive|On|Verify|Skip|foreach|in|Fail|Ignore|Kill|Default|Continue|Set|Raise|Try|Except|Call|->|True|False|IsSet|IsNotSet|SetTo)\b|#region\b|#endregion\b",
                RegexOptions.Compiled);

        private readonly HandlersValidator FValidator = new HandlersValidator();

        public HandlersCodeEditor()
        {
            InitializeAutocomplete(FSnippets);
            EnableAutoIndent();
        }

        protected override void UpdateStyle(Range range)
        {
            range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
            range.SetStyle(Styles.MessageStyle, RegularExpressions.MessagesRe, true);
            range.SetStyle(Styles.EnumStyle, RegularExpressions.EnumsRe, true);
            range.SetStyle(Styles.LocalVariablesStyle, @"\?[^ \t]*");
            // The validator's expressions are null until it has seen procedures, variables or DSL.
            var re = FValidator.GetProcRegEx();
            if (re != null) range.SetStyle(Styles.ProcedureStyle, re, true);
            re = FValidator.GetVariablesRegExp();
            if (re != null) range.SetStyle(Styles.VariableStyle, re, true);
            re = FValidator.GetDslRegEx();
            if (re != null) range.SetStyle(Styles.DslStyle, re, true);
        }

        /// <summary>
        /// Offers the variables, the DSL constructs, and the activator and successors of the
        /// handler under the caret, as the state machine gives them.
        /// </summary>
        protected override void UpdateMenu(List<AutocompleteItem> items)
        {
            foreach (var v in FValidator.Variables) items.Add(new AutocompleteItem("<" + v + ">", 11));
            foreach (var t in FValidator.Dsl) items.Add(new AutocompleteItem(t.DslString.TrimEnd(':'), 16));
            var handler = QueryHandler();
            if (handler == null) return;
            string activator;
            if (FValidator.TryGetActivator(handler.Key, out activator)) items.Add(new AutocompleteItem(activator, 9));
            HashSet<string> successors;
            if (FValidator.TryGetSuccessor(handler.Key, out successors))
                foreach (var s in successors) items.Add(new AutocompleteItem(s, 9));
        }

        private MetaTextLine QueryHandler()
        {
            var line = SelectedLine;
            if (FLines == null || line >= FLines.Length) return null;
            var l = FLines[line];
            // A handler is a child of the machine node, which is a child of the root.
            while (l != null && l.Parent != null && l.Parent.Parent != null && l.Parent.Parent.Parent != null)
                l = l.Parent;
            return l != null && l.Parent != null && l.Parent.Parent != null ? l : null;
        }

        protected override bool HandleUserCommand(Keys k)
        {
            if (k == Keys.E) Expand();
            return base.HandleUserCommand(k);
        }

        /// <summary>
        /// On a DSL construct, adds the header arguments it lacks, with the value used most often
        /// for that argument, or else the header's default.
        /// </summary>
        protected void Expand()
        {
            var lineIndex = Selection.Start.Line;
            if (FLines == null || FLines.Length <= lineIndex) Validate(true);
            if (FLines.Length <= lineIndex || FLines[lineIndex] == null) return;
            var line = FLines[lineIndex];
            var t = FValidator.ChooseDsl(line.Key);
            if (t == null) return;
            var text = "";
            foreach (var h in t.Header.Nodes)
            {
                if (line.QueryNode(h.Key) != null) continue;
                var value = FValidator.QueryPossibleArgumentValue(line.Key, h.Key);
                text += "\r\n" + new string(' ', line.IdentSize + 2) + h.Key + " : " + (string.IsNullOrEmpty(value) ? h.KeyValue : value);
            }
            InsertTextAt(line.Length, lineIndex, text);
        }

        protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
        {
            FValidator.FileName = FileName;
            FValidator.ValidateRoot(root, log);
            UpdateIndex(root);
            // The handlers are children of the machine node, which follows the "<root>" line.
            if (root.Nodes.Count > 1)
                PlugIn.Instance.DrawHandlers(root.Nodes[1]);
        }
    }
}
