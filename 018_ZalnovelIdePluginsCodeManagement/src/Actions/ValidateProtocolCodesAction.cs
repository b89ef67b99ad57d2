/*
 * Checks that protocol descriptors across the workspace do not reuse a ProtocolId under different
 * names. It logs one error per conflicting descriptor and then a summary message, either an error
 * or an all-clear.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions {
	using System.Collections.Generic;
	using Zalnovel.Ide.Core;
	using Zalnovel.Ide.Plugins.ProjectMetaData;
	using Zalnovel.Meta;
	
	internal class ValidateProtocolCodesAction : BackgroundActionBase {
		public ValidateProtocolCodesAction() {
		}
		
		protected override void Run() {
			var hasErrors = false;

			var dict = new Dictionary<int, string>();
			foreach (var pd in WorkspaceData.ProtocolDescriptors) {
				// The first name seen for an id is the reference. Later descriptors with the same
				// name pass silently, e.g. ids 5 "A", 5 "A", 5 "B" give one error, B against A.
				if (!dict.ContainsKey(pd.ProtocolId)) {
					dict.Add(pd.ProtocolId, pd.Name);
				} else {
					if (dict[pd.ProtocolId] != pd.Name) {
						LoggingStream.RegisterMessage(Severity.Error, "Протокол " + pd.Name + " конфликтует с протоколом " + dict[pd.ProtocolId]);
						hasErrors = true;
					}
				}
			}

			if (hasErrors) {
				LoggingStream.RegisterMessage(Severity.Error, "Обнаружены ошибки");
			} else {
				LoggingStream.RegisterMessage(Severity.Ok, "Ошибок в кодах протоколов не обнаружено!");
			}
			
		}
	}
}
