/*
 * A text editor for scheme template documents, built on MetaTextEditorBase. It sets up
 * autocomplete snippets and auto-indent, highlights template keywords together with message and
 * enum patterns, and passes each parsed document root to a SchemeTemplateValidator. Unlike a plain
 * scheme editor, it adds no custom commands, menu items or index update after validation.
 */
using System.Text.RegularExpressions;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
    public class SchemeTemplateCodeEditor : MetaTextEditorBase
    {
        private readonly SchemeTemplateValidator FValidator = new SchemeTemplateValidator();
        /// <summary>
        /// Matches the template keywords only as whole words, plus #region and #endregion.
        /// </summary>
        private static readonly Regex FKeywordRegex = new Regex(@"\b(Template|Instances|Properties|Links|Default|From|To|Kind|Generation|Role|directed)\b|#region\b|#endregion\b", RegexOptions.Compiled);

        /// <summary>
        /// The same scheme snippets as the scheme editor, without the Links block.
        /// </summary>
        private static readonly string[] FSnippets = {
                                                                      "directed\n    From: ^\n    To: \n    Role:\n",
                                                                      "From: ^\n",
                                                                      "To: ^\n",
                                                                      "Role: ^\n",
                                                                      "Generation: <^>\n",
                                                                      "Properties ; Свойства\n          ^"
                                                                  };

        public SchemeTemplateCodeEditor()
        {
            InitializeAutocomplete(FSnippets);

            EnableAutoIndent();
        }

        protected override void UpdateStyle(Range range)
        {
            // Three passes are applied in turn: keywords, then matches of the shared message
            // pattern, then matches of the enum pattern.
            range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
            range.SetStyle(Styles.MessageStyle, RegularExpressions.MessagesRe, true);
            range.SetStyle(Styles.EnumStyle, RegularExpressions.EnumsRe, true);
        }

        protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
        {
            // The file name is set before each validation run so the validator works with the
            // current file.
            FValidator.FileName = FileName;
            FValidator.ValidateRoot(root, log);
        }
    }
}
