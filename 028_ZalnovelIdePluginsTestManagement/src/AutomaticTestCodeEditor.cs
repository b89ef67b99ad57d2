using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Common;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.TestManagement.Actions;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// Text page of test scripts: validates them with the procedures of the Include folder, runs
	/// them, and takes the places "file.utx (line)" of a run's log line to the call stack and to
	/// the script.
	/// </summary>
	public class AutomaticTestCodeEditor : TextEditorBase
	{
		private static readonly Regex FKeywordRegex = new Regex(
			@"\b(Head|Name|Goal|References|Modules|Generation|Protocols?|Filter|Datasets|Default|Script|Procedure|Send|ReceiveAsync|Receive|Skip|Call|ObserveOutput|Observe|Intercept|EmulateMQ|Set|SetTo|IsSet|IsNotSet|StartTimer|CheckTimer|InstallInterceptor|UninstallInterceptor|Repeat|If|Switch|LoadMetadata|ActivateUnit|SetOption|IsEqual|Dispatch|True|False)\b",
			RegexOptions.Compiled);

		/// <summary>
		/// A place as ConsoleLoggingStream writes it: the file and the zero-based line in brackets.
		/// </summary>
		private static readonly Regex FPlaceRegex = new Regex(@"(?<file>(?:[A-Za-z]:)?[^:*?""<>|\r\n]+?\.utx) \((?<line>\d+)\)", RegexOptions.Compiled);

		private readonly AutomaticTestValidator FValidator = new AutomaticTestValidator();
		private CallStackViewer FCallStack;
		private ILogWindow FLogViewer;
		private DropDownButton FRunButton;

		protected override void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
		{
			FValidator.FileName = FileName;
			FValidator.LoadProcedures(FValidator.IncludeRoot);
			FValidator.ValidateRoot(root, log);
			if (FFindCodeClones && root.QueryNode("Script") != null) FValidator.FindCodeDuplicates(log);
			UpdateRunMenu();
			// Procedures and variables are known only now, so the text is coloured again.
			RefreshTextStyles();
		}

		protected override void UpdateStyle(Range range)
		{
			range.SetStyle(Styles.KeywordStyle, FKeywordRegex, true);
			var procedures = FValidator.GetProcRegEx();
			if (procedures != null) range.SetStyle(Styles.ProcedureStyle, procedures, true);
			var variables = FValidator.GetVariablesRegExp();
			if (variables != null) range.SetStyle(Styles.VariableStyle, variables, true);
		}

		internal void ConnectCallStackViewer(CallStackViewer viewer)
		{
			FCallStack = viewer;
			FCallStack.GoToStep += GoToStep;
		}

		/// <summary>
		/// The viewer the runs of this editor write to; the commands on its lines hand it back.
		/// </summary>
		internal void ConnectLogViewer(ILogWindow viewer)
		{
			FLogViewer = viewer;
		}

		/// <summary>
		/// The button runs all data sets; its menu runs one data set of the last validated script.
		/// </summary>
		internal void SetRunButton(DropDownButton button)
		{
			FRunButton = button;
		}

		private void UpdateRunMenu()
		{
			if (FRunButton == null || FValidator.Datasets == null) return;
			var menu = new ContextMenu();
			foreach (var set in FValidator.Datasets)
			{
				var item = new MenuItem { Header = set };
				item.Click += (s, e) => PlugIn.Instance.ExecuteAutomaticTest(FileName, (string)((MenuItem)s).Header);
				menu.Items.Add(item);
			}
			FRunButton.ContextMenu = menu;
			FRunButton.UpdateStyle();
		}

		/// <summary>
		/// Saves the script and runs all its data sets as the workspace tree's runner does.
		/// </summary>
		public void RunAll()
		{
			SaveToFile();
			Editor.Controller.AddBackgroundAction(new ExecuteAllDatasetsAction(FileName, Editor.Controller));
		}

		/// <summary>
		/// Lists the places of the log line as the call stack and moves to the first place in this
		/// script.
		/// </summary>
		public void LocateScriptPlaceByLogLine(int line, ILogWindow log)
		{
			if (line < 0 || line >= log.RecordsCount) return;
			FCallStack.Clear();
			for (var m = FPlaceRegex.Match(log.GetLine(line)); m.Success; m = m.NextMatch())
				FCallStack.Add(m.Groups["file"].Value.Trim(), m.Groups["line"].Value);
			FCallStack.UpdateView();
			foreach (var place in FCallStack.Nodes)
			{
				if (string.Equals(place.File, FileName, StringComparison.OrdinalIgnoreCase))
				{
					Locate(int.Parse(place.Line), 0);
					return;
				}
			}
		}

		private void GoToStep(CallStackInformation place)
		{
			if (string.Equals(place.File, FileName, StringComparison.OrdinalIgnoreCase))
			{
				Locate(int.Parse(place.Line), 0);
				return;
			}
			var info = WorkspaceData.ExecuteOpenForEditing(place.File);
			if (info != null) info.Editor.Locate(int.Parse(place.Line), 0);
		}

		/// <summary>
		/// Selects the top-level step of the script at the place of the selected log line.
		/// </summary>
		public void SelectScriptStepConstruction(ILogWindow log)
		{
			SelectConstruction(log, l => l.Parent != null && l.Parent.Key == "Script");
		}

		/// <summary>
		/// Selects the Receive instruction at the place of the selected log line.
		/// </summary>
		public void SelectReceiveConstruction(ILogWindow log)
		{
			SelectConstruction(log, l => l.KeyValue.StartsWith("Receive", StringComparison.Ordinal));
		}

		private void SelectConstruction(ILogWindow log, Func<MetaTextLine, bool> match)
		{
			LocateScriptPlaceByLogLine(log.SelectedIndex, log);
			var l = FindLine(MetaTextParser.Parse(Lines, Terminator.Instance), SelectedLine);
			while (l != null && !match(l)) l = l.Parent;
			if (l == null) return;
			Selection.Start = new Place(0, l.Index);
			Selection.End = Refactor.SelectLastLine(l);
		}

		private static MetaTextLine FindLine(MetaTextLine root, int index)
		{
			foreach (var node in root.Nodes)
			{
				if (node.Index == index) return node;
				var found = FindLine(node, index);
				if (found != null) return found;
			}
			return null;
		}
	}
}
