/*
 * Text editor for data format specification documents. The constructor registers snippet
 * autocompletion and auto-indent. UpdateStyle colours keywords, type names, mode words and boolean
 * literals by regex. Validation of the parsed document tree goes to a
 * DataFormatSpecificationValidator owned by each editor.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement {
	using System.Text.RegularExpressions;

	using Zalnovel.Controls.FastColoredTextBox;
	using Zalnovel.Ide.Core;
	using Zalnovel.Model;

	public class DataFormatSpecificationCodeEditor : TextEditorBase {
		private readonly DataFormatSpecificationValidator FValidator = new DataFormatSpecificationValidator();
		
		/// <summary>
		/// The \b boundaries match keywords only as whole words, so Type1 matches but a word like
		/// MyKey does not.
		/// </summary>
		static readonly Regex FKeywordRegex = new Regex(@"\b(Options|KeyGroup|Using|Mappings|OnErrorWith|Formatting|Parsing|Mode|TargetType|Pattern|Generation|Type1|Type2|Map|Default|Start|Length|Key)\b", RegexOptions.Compiled);
		static readonly Regex FTypeRegex = new Regex(@"\b(string|bool|binary|event_t)\b", RegexOptions.Compiled);
		static readonly Regex FModeRegex = new Regex(@"\b(directed|full)\b", RegexOptions.Compiled);
		/// <summary>
		/// Matching is case-sensitive, so True and False here never overlap with the lowercase bool
		/// type name.
		/// </summary>
		static readonly Regex FBooleanRegex = new Regex(@"\b(True|False)\b", RegexOptions.Compiled);

		static readonly string[] FSnippets = { "Options ; Настройки спецификации\n    KeyGroup ; Ключевая группа\n      Start : ^\n      Stop : ^\n    OnErrorWith ; Настройки обработки ошибок\n      Formatting ; При форматировании\n      Parsing ; При рахюлое\n",
			"Mappings ; Отображения\n    ^"
			,"Map ; Соответсвия\n        ^", @"Goal: t0^", "Packages ; Пакеты\n  ^", @"Type1 : ^", @"Type2 : ^"};
		
		public DataFormatSpecificationCodeEditor() {
			InitializeAutocomplete(FSnippets);
			EnableAutoIndent();
		}
		
		/// <summary>
		/// The four regexes cover disjoint word sets, so no word receives more than one of these
		/// styles.
		/// </summary>
		protected override void UpdateStyle(Range range) {
				range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
				range.SetStyle(Styles.SectionStyle, FTypeRegex, true);
				range.SetStyle((Style)Styles.Direction, FModeRegex, true);
				range.SetStyle(Styles.LogicalValuesStyle, FBooleanRegex, true);
		}

		protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log) {
			// The editor's current FileName is copied to the validator before every run, so
			// messages refer to the file as currently named.
			FValidator.FileName = FileName;
			FValidator.ValidateRoot(root, log);
		}
	}
}
