/*
 * Provides a text editor for handler template documents on top of MetaTextEditorBase, with snippet
 * autocompletion, keyword-triggered auto-indent, syntax coloring and validation. Each restyle pass
 * colors the range and then calls UpdateIntelliSenseInfo. That method finds the handler around the
 * caret by scanning upward for a line indented by exactly two characters. The autocomplete menu is
 * rebuilt only when that handler name changes, and FActiveHandler holds the last name seen between
 * passes. Validation goes to a HandlerTemplateValidator instance that the editor owns.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Core;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using H = Zalnovel.Core.MetaTextHelpers;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class HandlerTemplateCodeEditor : MetaTextEditorBase
    {
        /// <summary>
        /// Snippet texts offered by autocompletion, shared by all instances; every entry contains
        /// one ^. Block keywords such as Verify, Send and Receive carry a line break plus a
        /// two-space indent, so the inserted block starts with a nested line.
        /// </summary>
        private static readonly string[] FSnippets = new[] {
            "Verify\n  01 : <^>\n", "Send\n  01 : <^>", "Receive\n  01 : <^>", "Raise\n : ^", "Answer\n  ^",
            "IsSet\n <^>", "IsNotSet\n <^>", "SetTo : <^>", "Call <^>", "Set : \n  ^", "Invoke : ^",
            "<concat:^>", "<append:^>", "<makedate:^>", "<makedatetime:^>", "<maketime:^>", "<eval:^>", "<regexp:^>",
            "<inc:^>", "<dec:^>", "<mul:^>", "<get:^>", "<sizeof:^>", "<copy:^>", "<substr:^>", "<MakeByteVector:^>", "<Concat:^>", "<Append:^>",
            "<GetBytes:^>", "<oneof:^>", "<range:^>", "<ToString:^>", "<HexToInt:^>",
            "<CheckBit:^>", "<Mask:^>", "<StartsWith:^>", "<mod:^>", "<ToHex:^>", "<MakeEvent:^>", "<Platform:^>",
            "<IfWin32:^>", "<lhs:^>", "<rhs:^>", "<ToInt:^>", "<MakeArray:^>", "<MakeByteVectorMap:^>", "<MakeSelector:^>",
            "<Select:^>", "<ToCygdrive:^>", "<MakeDictionary:^>", "<Not:^>",
            "<BcdToInt:^>", "<IntToBcd:^>", "<Format^>", "<GetNow^>", "<Transform^>", "<Recognize^>", "<TestAndSet^>", "<TestAndReset^>"
        };

        /// <summary>
        /// Matches handler-language keywords as whole words and is compiled once as a static. The
        /// #region and #endregion alternatives have no leading \b, so they still match at the start
        /// of a line, where a \b before # would fail.
        /// </summary>
        private static readonly Regex FKeywordRegex =
            new Regex(
                @"\b(Invoke|Await|Send|Answer|Receive|On|Verify|Skip|foreach|in|Fail|Ignore|Kill|Default|Continue|Set|Raise|Modules|Protocol|Protocols|Try|Except|Call|Goal|->|True|False|IsSet|StartTimer|CheckTimer|InstallInterceptor|UninstallInterceptor|IsNotSet|SetTo|Filter|Exclude|Include)\b|#region\b|#endregion\b",
                RegexOptions.Compiled);

        private readonly HandlerTemplateValidator FValidator = new HandlerTemplateValidator();

        /// <summary>
        /// Handler name found on the previous pass. It starts null, so the first pass differs from
        /// it and builds the menu, even when that pass finds no handler and yields "".
        /// </summary>
        private string FActiveHandler;
        /// <summary>
        /// Holds the first activator found in the section around the selected line; it keeps its
        /// old value when no section or activator is found.
        /// </summary>
        private string FEvent;

        public HandlerTemplateCodeEditor()
        {
            InitializeAutocomplete(FSnippets);
            EnableAutoIndent();
        }

        /// <summary>
        /// Shifts the following lines by one tab when the trimmed line begins with a block keyword
        /// or a step number from 01 to 10. The test is a prefix match: "SetTo : x" already matches
        /// "Set", and "Sending" would match "Send". For example, "  Receive" trims to "Receive" and
        /// sets ShiftNextLines to TabLength.
        /// </summary>
        protected override void OnAutoIndentNeeded(object sender, AutoIndentEventArgs e)
        {
            string text = e.LineText.Trim();
            if (text.StartsWith("Receive") || text.StartsWith("Send") || text.StartsWith("Verify") ||
                text.StartsWith("Default") || text.StartsWith("Raise") || text.StartsWith("Try") ||
                text.StartsWith("Except") || text.StartsWith("01") || text.StartsWith("02") || text.StartsWith("03")
                || text.StartsWith("04") || text.StartsWith("05") || text.StartsWith("06") || text.StartsWith("07")
                || text.StartsWith("08") || text.StartsWith("09") || text.StartsWith("10") || text.StartsWith("Set") ||
                text.StartsWith("Call") || text.StartsWith("IsSet") || text.StartsWith("IsNotSet") ||
                text.StartsWith("SetTo"))
            {
                e.ShiftNextLines = e.TabLength;
            }
        }

        /// <summary>
        /// Applies keyword, message, enum and local-variable styles to the range, then refreshes
        /// the handler-dependent autocomplete state, so every restyle also re-runs the handler
        /// lookup.
        /// </summary>
        protected override void UpdateStyle(Range range)
        {
            range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
            range.SetStyle(Styles.MessageStyle, RegularExpressions.MessagesRe, true);
            range.SetStyle(Styles.EnumStyle, RegularExpressions.EnumsRe, true);
            // A local variable is a ? followed by any run of characters other than space and tab,
            // e.g. ?count in "SetTo : ?count".
            range.SetStyle(Styles.LocalVariablesStyle, @"\?[^ \t]*");
            UpdateIntelliSenseInfo();
        }

        private void UpdateIntelliSenseInfo()
        {
            string handlerName = QueryHandlerName();

            int line = SelectedLine;
            // FLines can be null. In that case the section lookup is skipped, but the handler-name
            // check below still runs.
            if (FLines != null)
            {
                // A null section leaves FEvent unchanged.
                MetaTextLine section = H.FallbackToReceiveSection(FLines[line]);

                if (section != null)
                {
                    var list = H.FindActivatorsInSection(section);
                    if (list != null && list.Count > 0)
                    {
                        // Only the first activator is kept when the section has several.
                        FEvent = list.First();
                    }
                }
            }

            // Comparing against the cached name means the menu is not rebuilt on every restyle,
            // only when the caret moves into a different handler.
            if (handlerName != FActiveHandler)
            {
                FActiveHandler = handlerName;
                UpdateAutocompleteMenu();
            }
        }

        /// <summary>
        /// Walks upward from the selection's start line and returns the Key of the first line
        /// indented by exactly two whitespace characters; "  Connect : x" qualifies because its
        /// trimmed length is its length minus 2. The loop runs while the index is above zero, so it
        /// examines indices from the caret line down to 1 and returns "" if none qualifies.
        /// </summary>
        private string QueryHandlerName()
        {
            int lineIndex = Selection.Start.Line;
            while (lineIndex > 0)
            {
                string line = Lines[lineIndex];
                // An empty char array makes TrimStart strip whitespace, so tabs count toward the
                // two characters as well as spaces.
                if (line.TrimStart(new char[]{}).Length == line.Length - 2)
                {
                    // The line is parsed as a standalone MetaTextLine only to read its key.
                    var l = new MetaTextLine(0, line);
                    return l.Key;
                }

                lineIndex--;
            }

            return "";
        }

        /// <summary>
        /// One validator instance serves the editor for its lifetime, so the current file name is
        /// set on it before each run.
        /// </summary>
        protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
        {
            FValidator.FileName = FileName;
            FValidator.ValidateRoot(root, log);
        }
    }
}
