/*
 * Validates state machine documents against a declarative pattern and adds three value checks.
 * Transition and can-raise keys must be known messages in WorkspaceData, and handler names must
 * appear in the handlers list. Before each check the list is rebuilt from a handlers.utx file in
 * the same folder as the validated file. The checks register errors on the reporter and always
 * return true.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Zalnovel.Ai;
using Zalnovel.Ai.Validator;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	public class StateMachineValidator : DeclarativeValidator
	{

		/// <summary>
		/// Refreshed in BeforeCheck on every run; an empty list turns off the handler-name check.
		/// </summary>
		IList<string> FHandlers;

		protected override void BeforeCheck( IMetaTextLoggingStream reporter )
        {
			base.BeforeCheck(reporter);
			FHandlers = BuildHandlersList();
		}

		IList<string> BuildHandlersList()
        {
			// Looks only beside the validated file; for dir\x it reads dir\handlers.utx.
			string handlersPath = Path.GetDirectoryName(FileName) + "\\handlers.utx";

			if (File.Exists(handlersPath))
			{
				MetaTextLine root = MetaTextParser.ParseFile(handlersPath, Terminator.Instance);
				// Takes the child key names of the second top-level node, so the parsed file must
				// have at least two nodes.
				return root.Nodes[1].GetChildKeyNames();
			}
            else
			{
				return new List<string>();
			}
		}

		private bool ValidateCanRaiseItemHandler(MetaTextLine cr, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			var s = cr.Key;

			if (!WorkspaceData.IsMessage(s))
			{
				reporter.RegisterMessage(Severity.Error,
										 MetaTextSelectionMode.Key,
							  cr,
							  GetErrorText("Error", "02000001"),
							  new IQuickFixAction[] { });
			}

			return true;
		}

		private bool ValidateHandlerNameHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{
			// A missing handlers.utx yields an empty list, so any name passes rather than every
			// name failing.
			if (FHandlers.Count > 0 && !FHandlers.Contains(l.KeyValue))
			{
				reporter.RegisterMessage(Severity.Error,
										 MetaTextSelectionMode.Value,
										 l,
										 GetErrorText("Error", "02000003"),
										 new IQuickFixAction[] { });
			}
			return true;
		}

		private bool ValidateTransitionHandler(MetaTextLine l, MetaTextSelectionMode mode, IMetaTextLoggingStream reporter)
		{

			if (!WorkspaceData.IsMessage(l.Key))
			{
				reporter.RegisterMessage(Severity.Error,
										 MetaTextSelectionMode.Key,
										 l,
										 GetErrorText("Error", "02000001"),
										 new IQuickFixAction[] { });
			}

			return true;
		}

		public StateMachineValidator()
			: base(Assembly.GetExecutingAssembly()
			, "Zalnovel.Ide.Plugins.CodeManagement.MetaText.StateMachine.pattern"
			, "Zalnovel.Ide.Plugins.CodeManagement.MetaText.plugin.messages")
		{
			AddValueValidationHandler("statemachine:transition", ValidateTransitionHandler);
			AddValueValidationHandler("statemachine:canraise", ValidateCanRaiseItemHandler);
			AddValueValidationHandler("statemachine:handler", ValidateHandlerNameHandler);
		}
	}
}
