/*
 * Provides the text editor for module descriptor documents, with snippets, keyword coloring and an
 * autocomplete menu filled from workspace protocols and unit names. It also offers a command that
 * expands a Connections entry into a template. Every validation run first validates with
 * ModuleDescriptorValidator and then updates the index from the same root. Expand relies on FLines
 * lining up with editor rows and re-validates when the row it needs is missing or null.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class ModuleDescriptorCodeEditor : MetaTextEditorBase
    {
        /// <summary>
        /// Snippet texts for descriptor sections. The block entries end with a line break and a
        /// two-space indent, so typing continues inside the new block.
        /// </summary>
        private static readonly string[] FSnippets = new[] {
            "Description: Модуль ^", "Description: Протокол ^", "Goal: t0^", "Generations: 1^", "Dependencies ; Зависимости\n  ^\n", "Properties : True\n  ^",
            "Connections \n  ^", "Instances \n  ^"
        };

        /// <summary>
        /// Whole-word descriptor keywords, including the property type names string, int, bool,
        /// vector, byte and numeric.
        /// </summary>
        private static readonly Regex FKeywordRegex =
            new Regex(
                @"\b(Version|Generations|Module|Protocols|Dependencies|Description|Default|Goal|References|Type|True|False|Any|optional|mandatory|auto|Connections|Properties|string|int|bool|vector|byte|numeric|Allowed|Pattern|Range|Instances)\b",
                RegexOptions.Compiled);

        private readonly ModuleDescriptorValidator FValidator = new ModuleDescriptorValidator();

        public ModuleDescriptorCodeEditor()
        {
            InitializeAutocomplete(FSnippets);
            EnableAutoIndent();
        }

        protected override void UpdateStyle(Range range)
        {
            range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
            range.SetStyle(Styles.MessageStyle, RegularExpressions.MessagesRe, true);
            range.SetStyle(Styles.EnumStyle, RegularExpressions.EnumsRe, true);
        }

        /// <summary>
        /// Builds the autocomplete list from the basic types, each workspace protocol, a fixed set
        /// of descriptor keywords and each workspace unit name. WorkspaceData is read every time
        /// this runs, so protocols or units added since the last build appear in the new list.
        /// </summary>
        protected override void UpdateMenu(List<AutocompleteItem> items)
        {
            AutoCompleteManager.InsertBasicTypes(items);

            foreach (var record in WorkspaceData.Protocols)
            {
                string item = record;
                items.Add(new AutocompleteItem(item, 10));
                // Each protocol is listed twice, so a protocol named X yields both X and
                // Eldavel.InterchangeFormats.X.
                items.Add(new AutocompleteItem("Eldavel.InterchangeFormats." + item, 12));
            }

            items.Add(new AutocompleteItem("True", 13));
            items.Add(new AutocompleteItem("False", 14));

            items.Add(new AutocompleteItem("Generations", 16));
            items.Add(new AutocompleteItem("Version", 16));
            items.Add(new AutocompleteItem("Module", 16));
            items.Add(new AutocompleteItem("Dependencies", 16));
            items.Add(new AutocompleteItem("Description", 16));
            items.Add(new AutocompleteItem("Connections", 16));
            items.Add(new AutocompleteItem("Properties", 16));
            items.Add(new AutocompleteItem("Protocols", 16));
            items.Add(new AutocompleteItem("Type", 16));
            items.Add(new AutocompleteItem("References", 16));
            items.Add(new AutocompleteItem("optional", 16));
            items.Add(new AutocompleteItem("mandatory", 16));
            items.Add(new AutocompleteItem("Allowed", 15));
            items.Add(new AutocompleteItem("Default", 15));
            items.Add(new AutocompleteItem("Pattern", 15));
            items.Add(new AutocompleteItem("Range", 15));
            items.Add(new AutocompleteItem("Any", 15));

            items.Add(new AutocompleteItem("numeric", 1));
            items.Add(new AutocompleteItem("Goal", 17));

            foreach (var unit in WorkspaceData.UnitNames)
            {
                string item = unit;
                items.Add(new AutocompleteItem(item)
                {
                    ImageIndex = 12
                });
            }
        }

        /// <summary>
        /// Updates the index from the parsed root whatever the validator logged; the log argument
        /// is not read.
        /// </summary>
        private void AfterValidate(MetaTextLine root, IMetaTextLoggingStream log)
        {
            UpdateIndex(root);
        }

        /// <summary>
        /// The E key triggers Expand, and the key is then still passed to the base class, so any
        /// base handling of E also runs.
        /// </summary>
        protected override bool HandleUserCommand(Keys k)
        {
            switch (k)
            {
                case Keys.E:
                    Expand();
                    break;
            }

            return base.HandleUserCommand(k);
        }

        /// <summary>
        /// Expands the caret line when it is an entry under Connections. If FLines is too short for
        /// that row or holds null there, the document is validated once to refresh FLines and the
        /// row is read again. If the row is still missing, nothing is inserted.
        /// </summary>
        protected void Expand()
        {
            var lineIndex = Selection.Start.Line;
            if (FLines.Length <= lineIndex)
            {
                Validate(true);
            }

            if (FLines.Length <= lineIndex) return;

            MetaTextLine line = FLines[lineIndex];
            if (line == null)
            {
                Validate(true);
            }

            line = FLines[lineIndex];

            if (line == null) return;
            // Only children of a Connections node are handled; lines under any other parent are
            // left unchanged.
            switch (line.Parent.Key)
            {
                case "Connections":
                    // A role with no value gets " : mandatory" at its divider position, plus a
                    // Type child line naming the role and an empty, deeper-indented line below it.
                    // A role that has a value but no Type child gets only the Type block, appended
                    // at the end of the line.
                    if (string.IsNullOrEmpty(line.KeyValue))
                    {
                        InsertTextAt(line.DividerPosition, lineIndex, " : mandatory\r\n      Type ; Список допустимых типов для роли " + line.Key + "\r\n        ");
                    }
                    else if (line.QueryNode("Type") == null)
                        InsertTextAt(line.Length,  lineIndex, "\r\n      Type ; Список допустимых типов для роли " + line.Key + "\r\n        ");

                    break;
            }
        }

        /// <summary>
        /// The index is updated from the same root only after the validator has run over it.
        /// </summary>
        protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
        {
            FValidator.FileName = FileName;
            FValidator.ValidateRoot(root, log);
            AfterValidate(root, log);
        }
    }
}
