/*
 * Provides the editor for protocol documents, with syntax highlighting, autocompletion, and
 * shortcut commands that expand message items or insert documentation comments. One
 * ProtocolValidator is kept for the editor's lifetime. It parses the text, and the message,
 * enumeration and flag names it collects become regexes that UpdateStyle and AfterValidate use for
 * highlighting. Those regexes are null until the first validation has finished. For that reason,
 * the first pass restyles the whole text. The E and D commands validate before acting, so FLines
 * matches the current text when ExpandConstruction or InsertDocumentation reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	/// <summary>
	/// Description of ProtocolCodeEditor.
	/// </summary>
	public class ProtocolCodeEditor: MetaTextEditorBase
	{
		// A regex to find keywords on the whole document
		readonly static Regex FKeywordRegex = new Regex(@"\b(Namespace|Generations|Enumerations|Flags|Messages|Alias|Using|Dependencies|Default|string|int|bool|uint|byte|message|vector|variant|set|True|False|Now)\b", 
		                                                RegexOptions.Compiled);
		
		// Indicates if the document is being analyzed for the first time
		bool FIsFirstValidate = true;
		// Only a single Validator instance is used to improve the compilation speed
		readonly ProtocolValidator FValidator = new ProtocolValidator();
		/// <summary>
		/// Static field initializers run before the first instance is built, so FSnippets is
		/// already filled when it is handed to autocomplete here.
		/// </summary>
		public ProtocolCodeEditor(): base()
		{
			InitializeAutocomplete(FSnippets);
			EnableAutoIndent();
		}
		
		/// <summary>
		/// Fixed patterns are applied first, and the names learned from validation are applied
		/// after them. Before any validation has run, the three validator regexes are null, so only
		/// the keyword, message and enum patterns apply.
		/// </summary>
		protected override void UpdateStyle(Range range)
		{
			range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true); 
			range.SetStyle(Styles.MessageStyle, RegularExpressions.MessagesRe, true);  
			range.SetStyle(Styles.EnumStyle, RegularExpressions.EnumsRe, true); 

			// Highlight enumeration and message identities after validation
			if(FValidator.MessagesRegex != null)
				range.SetStyle(Styles.MessageStyle, FValidator.MessagesRegex, true);
			if(FValidator.EnumsRegex != null)
				range.SetStyle(Styles.EnumStyle, FValidator.EnumsRegex, true);
			if(FValidator.FlagsRegex != null)
				range.SetStyle(Styles.FlagsStyle, FValidator.FlagsRegex, true);
		}
		
		protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
		{
			FValidator.FileName = FileName;
			// Validator earlier filled with protocol declarations
			// so custom types from Generations, Enumerations, Flags and Messages
			// wil be highlighted correctly
			FValidator.ValidateRoot(root, log);
			// AfterValidate reads the validator's name regexes and the parsed tree, so it has to
			// follow ValidateRoot.
			AfterValidate(root, log);
		}

		protected override void OnInitializeContextMenu()
		{
			AddMenuItem("Исправить отступы документирующих комментариев", OnFixDocComments);
		}

		void OnFixDocComments(object sender, EventArgs args)
		{
			// Aligns constructions on the "|" documentation marker, which is the same marker
			// InsertDocumentation searches for and inserts.
			AlignConstructionsMargin("|");
		}

		// Set autocompletion menu items
		protected override void UpdateMenu(List<AutocompleteItem> items)
		{
			// The second AutocompleteItem argument is an image index. Each enumeration name is
			// offered twice in "<name>" form, once as a MethodAutocompleteItem2 and once as a
			// plain item.
			AutoCompleteManager.InsertBasicTypes(items);
			
			items.Add(new AutocompleteItem("True", 13));
			items.Add(new AutocompleteItem("False", 14));
			
			foreach(var ename in WorkspaceData.Enumerations)
			{
				items.Add(new MethodAutocompleteItem2("<"+ename+">") {ImageIndex = 11});
				items.Add(new AutocompleteItem("<"+ename+">", 11));
			}
			items.Add(new AutocompleteItem("message", 9));
			items.Add(new AutocompleteItem("Now", 15));
			items.Add(new AutocompleteItem("Default", 15));
			
			items.Add(new AutocompleteItem("Generations", 16));
			items.Add(new AutocompleteItem("Enumerations", 16));
			items.Add(new AutocompleteItem("Flags", 16));
			items.Add(new AutocompleteItem("Messages", 16));
			items.Add(new AutocompleteItem("Dependencies", 16));
			items.Add(new AutocompleteItem("Namespace", 16));
			items.Add(new AutocompleteItem("Using", 16));
		}
		
		void AfterValidate(MetaTextLine root, IMetaTextLoggingStream log)
		{
			UpdateIndex(root);
			
			// Runs only on the first validation. The whole text is selected, the learned name
			// styles are applied to it, and then the caret selection is restored. After that,
			// restyling of edited ranges is left to UpdateStyle.
			if(FIsFirstValidate)
			{
				var cr = Selection;
				SelectAll();

				// Highlight enumeration and message identities after validation
				if(FValidator.MessagesRegex != null)
					Selection.SetStyle(Styles.MessageStyle, FValidator.MessagesRegex, true);
				if(FValidator.EnumsRegex != null)
					Selection.SetStyle(Styles.EnumStyle, FValidator.EnumsRegex, true);
				if(FValidator.FlagsRegex != null)
					Selection.SetStyle(Styles.FlagsStyle, FValidator.FlagsRegex, true);

				Selection = cr;
				FIsFirstValidate = false;
			}
			
			// The second top-level node is passed to the plug-in for drawing only when the root
			// has at least two nodes.
			if(root.Nodes.Count > 1)
				PlugIn.Instance.DrawProtocol(root.Nodes[1]);
		}
		
		/// <summary>
		/// Every branch returns false. E and D validate first so that the parsed lines used by the
		/// commands are up to date, and F5 and F6 do nothing here.
		/// </summary>
		protected override bool HandleUserCommand(System.Windows.Forms.Keys k)
		{
			switch(k)
			{
				case System.Windows.Forms.Keys.F5: return false;
				case System.Windows.Forms.Keys.E:
					Validate(false);
					ExpandConstruction();
					return false;
				case System.Windows.Forms.Keys.D:
					Validate(false);
					InsertDocumentation();
					return false;
				case System.Windows.Forms.Keys.F6: return false;
			}
			return false;
		}
		
		/// <summary>
		/// Aligns a new documentation comment with the right-most "|" in the document. For example,
		/// if the furthest bar is at column 30 and the caret line is 20 characters long, 10 spaces
		/// are added followed by "| " and the suggested text. If no line has a bar past column 0,
		/// nothing is inserted.
		/// </summary>
		public void InsertDocumentation()
		{
			var max = 0;
			var l = Lines.Count;
			for(int i = 0; i < l; i++)
			{
				var j = Lines[i].IndexOf("|", StringComparison.Ordinal);
				if(j > max)
					max = j;
			}
			
			if(max > 0)
			{
				var lc = SelectedLine;
				var l2 = Lines[lc].Length;
				// When the caret line is already longer than the bar column, the bar is placed one
				// column past its end. For example, a line of length 35 gets a single space and
				// then the bar.
				if(l2 > max)
					max = l2 + 1;
				
				// Returns without inserting anything when there is no parsed line for the caret
				// line.
				if(FLines == null || lc >= FLines.Length || FLines[lc] == null)
					return;
				var cmt = FValidator.QueryPossibleDocumentation(FLines[lc].Key);
				
				if(max > l2)
				{
					var k = max - l2;
					var s = new string(' ', k);
					s += "| " + cmt;
					InsertTextAt(l2, lc, s);
				}
				else
				{
					if(max == l2)
						InsertTextAt(max, lc, "| " + cmt);
					else
						InsertTextAt(max, lc, " | " + cmt);
				}
			}
		}
		
		// Inserts minimal example to enumeration or message item
		void ExpandConstruction()
		{
			// If the caret line is past the parsed lines, or its entry is null, a full validation
			// is forced and the lookup is tried again. If the line still is not found, the method
			// gives up.
			var lc = Selection.Start.Line;
			if(FLines.Length <= lc)
			{
				Validate(true);
				if(FLines.Length <= lc)
					return;
			}
			
			var l = FLines[lc];
			if(l == null)
			{
				Validate(true);
				l = FLines[lc];
			}
			
			if(l == null)
				return;
			
			// Only message items that have no code are expanded. Enumerations and Flags are
			// matched but left unchanged.
			switch(l.Parent.Key)
			{
				case "Messages" :
					// Example: 1 : 0
					if(string.IsNullOrEmpty(l.KeyValue))
					{
						var code = MakeMessageCode(l.Parent); // generate message code
						// Appends the new code after the item's divider and adds a child line "1 :
						// 0" below it.
						InsertTextAt(l.DividerPosition, lc, " : " + code + "\r\n      1 : 0");
					}
					break;
				case "Enumerations" : break;
				case "Flags" : break;
			}
		}
		
		// Generates new message code
		static int MakeMessageCode(MetaTextLine root)
		{
			// Returns one more than the largest numeric code among the siblings, and values that
			// do not parse as integers are skipped. For example, codes 3 and 7 give 8. With no
			// numeric codes the result is 2, because result starts at 1.
			var result = 1; // unique message code
			foreach(var i in root.Nodes)
			{
				int code;
				if(int.TryParse(i.KeyValue, out code))
				{
					if(code > result)
						result = code;
				}
			}
			return ++result;
		}

		#region Constants
		/// <summary>
		/// Snippets for the top-level sections, which the constructor registers with autocomplete.
		/// </summary>
		static readonly string[] FSnippets = 
		{
			"Namespace : ^\n",
			
			"Enumerations: ; Перечислимые типы\n  ^",
			
			"Flags: ; Флаги\n  ^",
			
			"Messages: ; Сообщения\n  ^"
		};
		#endregion
	}
}
