/*
 * Sets up the text editor for watermark files: autocompletion from fixed snippets, auto-indent,
 * keyword highlighting by regex, and validation through a WatermarkValidator that is given the
 * current file name on each pass.
 */
using System.Text.RegularExpressions;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Ide.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class WatermarkCodeEditor : TextEditorBase
	{
		private static readonly string[] FSnippets =
            {
                "Comments : \"^\"",
                "CompanyName : \"Eldavel\"",
                "FileDescription : \"^\"",
                "FileVersion : \"^\"",
                "Component: ^",
                "Goal: ^",
                "InternalName : \"^\"",
                "LegalCopyright : \"Copyright (C) Eldavel, 2013-2017. All rights reserved.\"",
                "LegalTrademarks : \"^\"",
                "OriginalFilename : \"^\"",
                "ProductName : \"^\"",
                "ProductVersion : \"^\"",
                "ProductGoal : \"^\""
            };

		/// <summary>
		/// Highlights a wider word set than the snippets offer, plus #region and #endregion; \b
		/// limits matches to whole words.
		/// </summary>
		private static readonly Regex FKeywordRegex = new Regex(
			@"\b(Comments|CompanyName|FileDescription|FileVersion|InternalName|LegalCopyright|LegalTrademarks|OriginalFilename|ProductName|ProductVersion|Version|Generations|Module|Protocols|Dependencies|Description|Default|Goal|References|True|False)\b|#region\b|#endregion\b", RegexOptions.Compiled);

		private readonly WatermarkValidator FValidator = new WatermarkValidator();

		public WatermarkCodeEditor()
		{
			// Snippets are registered once at construction; the list is static and shared by all
			// instances.
			InitializeAutocomplete(FSnippets);
			EnableAutoIndent();
		}

		protected override void UpdateStyle(Range range)
		{
			range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
		}

		protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
		{
			// One validator instance serves every pass, so its FileName is refreshed before each
			// ValidateRoot call.
			FValidator.FileName = FileName;
			FValidator.ValidateRoot(root, log);
		}

	}
}
