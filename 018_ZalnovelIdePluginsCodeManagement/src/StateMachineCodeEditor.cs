/*
 * Provides the text view of a state machine description: it offers a fixed set of autocomplete
 * snippets, colors keywords, message names and enum values, and hands the parsed document to a
 * validator bound to the current file.
 */
using System.Text.RegularExpressions;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Ide.Plugins.WorkspaceManagement;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class StateMachineCodeEditor : TextEditorBase
    {
        private static readonly string[] FSnippets = 
            {
                "States  ; Состояния\n    ^",
                "Options ; Настройки машины\n    ^",
                "IsEndState : True ; Состояние является конечным", 
                "IsEndState : False ; Состояние не является конечным"
            };
        /// <summary>
        /// Each keyword is bounded by \b on both sides, so one inside a longer identifier such as
        /// StatesList stays uncolored. The two region directives have only a trailing boundary,
        /// because a leading \b cannot match before the non-word character #.
        /// </summary>
        private static readonly Regex FKeywordRegex = new Regex(@"\b(States|IsEndState|Transitions|CanRaise|TimeOut|Handler|StartState|Options|Skip|Observe|Pass|Fail|Kill|Intercept|Datasets|Default|ObserveOutput|EmulateMQ|Set|ReceiveAsync|Procedure|Script|Modules|Protocol|Protocols|Call|Goal|References|True|False|IsSet|StartTimer|CheckTimer|InstallInterceptor|UninstallInterceptor|IsNotSet|SetTo|Filter|Exclude|Include)\b|#region\b|#endregion\b", RegexOptions.Compiled);

        private readonly StateMachineValidator FValidator = new StateMachineValidator();

        public StateMachineCodeEditor()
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

        protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
        {
            // The file name is set before every validation because one validator instance is
            // reused for the editor's whole lifetime.
            FValidator.FileName = FileName;
            FValidator.ValidateRoot(root, log);
        }
    }
}
