/*
 * Text editor for DSL scripts. It offers snippets for step blocks such as Send, Receive and Verify
 * and for inline <...> functions, enables auto-indent, and passes the parsed document to its own
 * DslValidator.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement {
	using Zalnovel.Ide.Core;
	using Zalnovel.Model;

	public class DslCodeEditor : TextEditorBase {
		readonly DslValidator FValidator = new DslValidator();
		
		static readonly string[] FSnippets = {
			"Verify\n  01 : <^>\n",
			"Send\n  01 : <^>",
			"Receive\n  01 : <^>",
			"Raise\n : ^", "Answer\n  ^", "IsSet\n <^>", "IsNotSet\n <^>", "SetTo : <^>", @"Call <^>", "Set : \n  ^", "<concat:^>", "<makedate:^>", "<makedatetime:^>", "<maketime:^>", "<eval:^>", "<regexp:^>"
		};
		
		
		public DslCodeEditor() {
			InitializeAutocomplete(FSnippets);
			EnableAutoIndent();
		}

		protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log) {
			// The validator's FileName is refreshed before each run so its messages name the file
			// the editor currently holds.
			FValidator.FileName = FileName;
			FValidator.ValidateRoot(root, log);
		}
	}
}
