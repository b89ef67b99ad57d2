/*
 * A text editor for scheme documents, built on MetaTextEditorBase, with keyword highlighting,
 * autocomplete and validation. Validation parses the text into MetaTextLine trees in FLines;
 * Expand, NewStep and NormalizeStepNames read those parsed lines to find where to insert or
 * rewrite text. Autocomplete offers the fixed snippets plus names collected from the validator's
 * descriptor, workspace unit names and True/False. Step-name normalization runs Validate again
 * after its edits, so the parsed lines match the rewritten text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zalnovel.Ai.Validator;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Refactoring;
using System.Windows.Forms;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class SchemeCodeEditor : MetaTextEditorBase
    {
        /// <summary>
        /// Kept for the editor's lifetime so that its Descriptor from the latest validation can
        /// feed UpdateMenu.
        /// </summary>
        private readonly SchemeValidator FValidator = new SchemeValidator();
        /// <summary>
        /// Matches the listed words only as whole words, plus #region and #endregion; it is
        /// compiled once and shared by all instances.
        /// </summary>
        private static readonly Regex FKeywordRegex = new Regex(@"\b(EmbeddedScheme|Extend|EmbeddedSchemeId|Using|Version|Create|Generations|Module|Observer|Protocols|Properties|Instances|Links|directed|To|From|Role|Generation|Dependencies|Description|Default|Goal|References|True|False|Global|Shared)\b|#region\b|#endregion\b", RegexOptions.Compiled);
        private static readonly string[] FSnippets = {
                                                                      "directed\n    From: ^\n    To: \n    Role:\n",
                                                                      "From: ^\n",
                                                                      "To: ^\n",
                                                                      "Role: ^\n",
                                                                      "Generation: <^>\n",
                                                                      "Properties ; Свойства\n          ^",
                                                                      "Links ; Связи\n          ^"
                                                                  };

        public SchemeCodeEditor()
        {
            // The snippets are passed to the base autocomplete before auto-indent is turned on.
            InitializeAutocomplete(FSnippets);

            EnableAutoIndent();
        }

        protected override void UpdateStyle(Range range)
        {
            // Each call re-applies only the keyword style to the given range.
            range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
        }

        protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
        {
            // FileName is copied before each validation, so the validator works with the editor's
            // current file name.
            FValidator.FileName = FileName;
            FValidator.ValidateRoot(root, log);

            // After validation the index is rebuilt from the same root.
            AfterValidate(root, log);
        }

        protected override void UpdateMenu(List<AutocompleteItem> items)
        {
            base.UpdateMenu(items);

            // Descriptor names are added only when the validator has a descriptor; otherwise only
            // the base items, unit names and True/False are offered.
            if (FValidator.Descriptor != null)
            {
                items.AddRange(FValidator.Descriptor.Items.Select(i => new AutocompleteItem(i.Name, 7)));
            }

            foreach (string uni in WorkspaceData.UnitNames)
            {
                items.Add(new AutocompleteItem(uni) {ImageIndex = 12});
            }

            items.Add(new AutocompleteItem("True", 13));
            items.Add(new AutocompleteItem("False", 14));
        }

        /// <summary>
        /// Every branch returns false, including keys that are not listed. D, F5 and F6 do nothing.
        /// </summary>
        protected override bool HandleUserCommand(Keys k)
        {
            switch (k)
            {
                case Keys.D:
                    return false;
            
                case Keys.E:

                    // Validate runs first, so Expand works on freshly parsed lines.
                    Validate(false);
                    Expand();
                    return false;

                case Keys.F5:
                    return false;

                case Keys.V:
                    Validate(false);
                    return false;

                case Keys.F6:
                    return false;

                case Keys.Q:
                    NewStep(SelectedLine);
                    return false;
            }

            return false;
        }

        private void Expand()
        {
            // The caret line is looked up in FLines. If it is missing or null, a full
            // Validate(true) is tried once before giving up.
            int lineIndex = Selection.Start.Line;

            if (FLines.Length <= lineIndex)
                Validate(true);

            if (FLines.Length <= lineIndex)
                return;

            MetaTextLine line = FLines[lineIndex];

            if (line == null)
                Validate(true);

            line = FLines[lineIndex];

            if (line == null)
                return;

            // The action depends on the key of the enclosing block. Only "Instances" changes the
            // text; "Enumerations" and "Flags" are recognized but leave it unchanged.
            string outerKey = line.Parent.Key;

            if (outerKey != null)
            {
                switch (outerKey)
                {
                    case "Instances":

                        // An entry with an empty key value gets " : Eldavel." at its divider. An
                        // entry with a value but no "Type" child gets a
                        // Generation/Properties/Links block appended after its text.
                        if (String.IsNullOrEmpty(line.KeyValue))
                        {
                            InsertTextAt(line.DividerPosition, lineIndex, " : Eldavel.");
                        }
                        else if (line.QueryNode("Type") == null)
                            InsertTextAt(line.Length, lineIndex, "\r\n        Generation : 1 \r\n        Properties ; Свойства\r\n        Links ; Связи");

                        break;

                    case "Enumerations":
                        //currently unhandled;
                        break;

                    case "Flags":
                        //currently unhandled;
                        break;
                }
            }
        }

        private void NewStep(int line)
        {
            // Empty lines are skipped first, so the caret line becomes a line with content.
            FallBackToNonEmptyLine(ref line);

            var step = line;
            // The step line is the one found with indent 6, which matches the six spaces written
            // before the new label.
            FallBackToLineWithIdent(ref step, 6);

            string triggerLine = Lines[step];
            var trigger = new MetaTextLine(step, triggerLine);
            // The next label is derived from the key of the step line's raw text, parsed on its
            // own rather than taken from FLines.
            string lbl = Refactor.IncreaseStep(trigger.Key);

            // The new step goes after the end of the caret line's text, which may differ from the
            // trigger line.
            InsertTextAt(Lines[line].Length, line, "\n      " + lbl + ": ");
        }

        private void AfterValidate(MetaTextLine root, IMetaTextLoggingStream log)
        {
            UpdateIndex(root);
        }

        #region ContextMenu

        protected override void OnInitializeContextMenu()
        {
            // Both items are registered before the base context menu initialization runs.
            base.AddMenuItem("Исправить отступы документирующих комментариев", OnFixDocComments);
            base.AddMenuItem("Нормализовать имена шагов", OnUpdateStepNumbers);
            base.OnInitializeContextMenu();
        }

        private void OnFixDocComments(object sender, EventArgs args)
        {
            // The margin is aligned on the "|" marker.
            AlignConstructionsMargin("|");
        }

        private void OnUpdateStepNumbers(object sender, EventArgs args)
        {
            NormalizeStepNames();
            // Validate runs after the rewrite so that FLines reflects the renumbered lines.
            Validate(false);
        }

        private void NormalizeStepNames()
        {
            int selectionStart = Selection.Bounds.IStartLine;
            FallBackToNonEmptyLine(ref selectionStart);
            // The step that owns the selection is located from the first selected non-empty line.
            // If none is found, nothing changes.
            MetaTextLine cline = Refactor.FindStep(FLines[selectionStart]);

            if (cline != null)
            {
                int counter = 1;

                MetaTextLine parent = cline.Parent;
                // The number width comes from the digit count of all sibling nodes, including
                // Default ones. For example, 12 nodes give width 2, so the labels are 01, 02 and
                // so on.
                int len = parent.Nodes.Count.ToString().Length;

                foreach (MetaTextLine item in parent.Nodes)
                {
                    // Default entries keep their text and do not use up a number.
                    if (item.Key == "Default")
                        continue;

                    // Each line is rebuilt from the step's indentation, the zero-padded counter
                    // and the original text from the divider onward, so values after the divider
                    // are kept.
                    string line = Refactor.MakeSpace(cline.IdentSize) + counter.ToString().PadLeft(len, '0') + item.Value.Substring(item.DividerPosition);

                    ReplaceLine(item, line);

                    counter++;
                }
            }
        }

        #endregion

        private void ShowSchemeItem(SchemeItemDescriptor h)
        {
            if (h != null)
            {
                // A null descriptor is ignored. Otherwise the editor jumps to the item's line.
                Editor.Locate(h.Line, 2);
            }
        }
    }
}
