/*
 * Text editor for test-case documents: it highlights a fixed keyword set, offers section snippets
 * and extra autocomplete words, and after each validation passes the validated root to a connected
 * viewer. ConnectViewer has to be called before any validation, because AfterValidate uses the
 * viewer without checking it.
 */
namespace Zalnovel.Ide.Plugins.TestManagement {
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Windows.Controls;
	using Zalnovel.Ai.Validator;
	using Zalnovel.Controls.FastColoredTextBox;
	using Zalnovel.Ide.Core;
	using Zalnovel.Ide.Common;
	using Zalnovel.Ide.Plugins.ProjectMetaData;
	using Zalnovel.Model;
	using Zalnovel.Parsing;
	using Zalnovel.Platform;
	using Zalnovel.Ide.Plugins.WorkspaceManagement;

	public class TestCaseCodeEditor : TextEditorBase
		{
		/// <summary>
		/// Word boundaries keep a keyword from matching inside a longer word, so "Use" is
		/// highlighted on its own but not inside "User".
		/// </summary>
		private static readonly Regex FKeywordRegex =
			new Regex(
				@"\b(Head|Name|References|Goal|Tags|Variants|Variables|Configuration|Stage|Steps|Requirements|Action|PreConditions|PostConditions|Datasets|ManualTest|Action|Result|Display|Equipment|Optional|Use|Использовать)\b",
				RegexOptions.Compiled);
		private readonly TestCaseValidator FValidator = new TestCaseValidator();
		private TestCaseViewer FViewer;
		/// <summary>
		/// Snippet templates handed to InitializeAutocomplete in the constructor; each one inserts
		/// a section header followed by indented child lines.
		/// </summary>
		private static readonly string[] FSnippets = new string[]
			{
			"PreConditions:\n  1: ^",
			"PostConditions:\n  1: ^",
			"Variants:\n  a: ^",
			"Variables:\n  ^",
			"Steps:\n  01:\n    Action:\n      ^\n    Result:\n"
			};

		public TestCaseCodeEditor() {
			InitializeAutocomplete(FSnippets);
			}

		protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log) {
			// Set on every call because the one validator instance is reused and the editor's file
			// name can change between loads.
			FValidator.FileName = FileName;
			FValidator.ValidateRoot(root, log);
			AfterValidate(root, log);
			}

		private void AfterValidate(MetaTextLine root, IMetaTextLoggingStream log) {
			FViewer.UpdateView(root);
			}

		protected override void UpdateStyle(Range range) {
			range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
			}

		protected override void UpdateMenu(List<AutocompleteItem> items) {
			// These fixed words are appended to the list the base passes in, and the same words
			// are added on every call.
			items.Add(new AutocompleteItem("Карта", 7));
			items.Add(new AutocompleteItem("сервис", 7));
			items.Add(new AutocompleteItem("сервиса", 7));
			items.Add(new AutocompleteItem("Проверка", 7));
			items.Add(new AutocompleteItem("Visa", 7));
			items.Add(new AutocompleteItem("Mastercard", 7));
			items.Add(new AutocompleteItem("бесконтактная", 7));
			}

        internal void ConnectViewer(TestCaseViewer viewer)
            {
            FViewer = viewer;
            }
		}
	}
