/*
 * Edits automatic test scripts by wrapping one code editor and wiring the base document editor's
 * toolbar, log panels and output windows to it. The constructor adds the editor page, links the
 * call stack viewer to the code editor, builds the toolbar and adds two debug-output menu items.
 * Nearly every handler forwards to the code editor. Lines picked in the output or debug log are
 * turned into script positions by the code editor, using the matching log window.
 */
using System;
using System.Windows.Controls;
using Zalnovel.Ide.Common;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.WorkspaceManagement;
using Zalnovel.Model;
using Zalnovel.Refactoring;
using Zalnovel.Diagnostics;
using Zalnovel.Dialogs;
using System.Windows;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	public class AutomaticTestEditor : DocumentEditor
	{
		/// <summary>
		/// Field initializers run before the base constructor, so the code editor and viewer
		/// already exist if the base class calls overridden members such as CreateLogPanels while
		/// it is being constructed.
		/// </summary>
		private readonly AutomaticTestCodeEditor FCodeEditor = new AutomaticTestCodeEditor();
		private readonly CallStackViewer FViewer = new CallStackViewer();
		private readonly Button FSaveButton;
		private readonly DropDownButton FRunButton;

		/// <summary>
		/// Both log-selection overrides share one lookup and differ only in which log window the
		/// selected line is read from.
		/// </summary>
		protected override void OnLogLineSelected(int line)
		{
			ILogWindow LogWindow = FOutputLog.Viewer;
			FCodeEditor.LocateScriptPlaceByLogLine(line, LogWindow);
		}

		protected override void OnDebugOutputLineSelected(int line)
		{
			ILogWindow LogWindow = FDebugOutput.Viewer;
			FCodeEditor.LocateScriptPlaceByLogLine(line, LogWindow);
		}

		protected override void CreateLogPanels()
		{
			// The panel shows the same viewer that the constructor connects to the code editor, so
			// call stacks from the editor appear in this panel.
			AddCallstackPanel("Стек вызовов", FViewer);
			FCodeEditor.ConnectLogViewer(FDebugOutput.Viewer);
		}

		public override void AutoFix()
		{
			FCodeEditor.AutomaticRefactor(Terminator.Instance, false);
		}

		public override void Execute(IQuickFixAction action)
		{
			action.Run(FCodeEditor);
		}

		public AutomaticTestEditor(IIdeController controller) : base(controller, true)
		{
			AddEditorPage(FCodeEditor);
			FCodeEditor.ConnectCallStackViewer(FViewer);
			FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
			// Save stays disabled until OnModificationStateChanged reports that the document has
			// changed.
			FSaveButton.IsEnabled = false;
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", SaveAllDocumentsClick);

			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);
			AddSeparator();

			// The run button is kept in a field because LoadFile hands it to the code editor.
			FRunButton = AddDropdownButton("pack://application:,,,/Zalnovel.Ide.Core;component/run.png", "Запустить тест", RunTestClick);

			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", FindAndReplaceClick);

			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/validate.png", "Проверка документа", ValidateClick);
			AddButton("pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/findcodeclone.png", "Найти", FindCodeClonesClick);

			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);

			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/locate.png", "Найти в дереве", LocateInTreeClick);

			// Both menu items act on the debug output window, which passes its viewer to the code
			// editor's selection methods.
			FDebugOutput.AddMenuItem("Выделить инструкцию Receive", OnSelectReceiveConstruction);
			FDebugOutput.AddMenuItem("Выделить шаг теста", OnSelectScriptStepConstruction);
		}

		private void OnSelectScriptStepConstruction(object sender, EventArgs e)
		{
			FCodeEditor.SelectScriptStepConstruction(FDebugOutput.Viewer);
		}

		private void OnSelectReceiveConstruction(object sender, EventArgs e)
		{
			FCodeEditor.SelectReceiveConstruction(FDebugOutput.Viewer);
		}

		protected override void LoadFile(string name, System.Text.Encoding encoding)
		{
			// The run button is passed to the code editor on every load, before the file is read.
			FCodeEditor.SetRunButton(FRunButton);
			FCodeEditor.LoadFile(name, encoding);
		}

		protected void SaveDocumentClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.SaveToFile();
		}

		protected void FindClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.Find();
		}

		protected void ValidateClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.Validate(false);
		}

		protected void FindCodeClonesClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.FindCodeClones();
		}

		protected void FindAndReplaceClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.FindAndReplace();
		}

		protected void ReloadDocumentClick(object sender, RoutedEventArgs e)
		{
			Reload();
		}

		protected void PrintClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.PrintDocument();
		}

		protected void RunTestClick(object sender, RoutedEventArgs e)
		{
			FCodeEditor.RunAll();
		}

		protected void LocateInTreeClick(object sender, RoutedEventArgs e)
		{
			// Uses the workspace plugin's shared instance to reveal this document's file in the
			// workspace tree.
			Zalnovel.Ide.Plugins.WorkspaceManagement.PlugIn.Instance.BringIntoView(FileName);
		}

		protected void SaveAllDocumentsClick(object sender, RoutedEventArgs e)
		{
			FController.SaveAll();
		}

		protected override void OnModificationStateChanged()
		{
			// WPF controls may only be changed on their owning thread. When the caller is on
			// another thread, the update is marshalled there with a blocking Invoke. The lambda is
			// an assignment that yields a bool, which is why Invoke<bool> is used.
			if (FCodeEditor.Dispatcher.CheckAccess())
				FSaveButton.IsEnabled = IsChanged;
			else
				FCodeEditor.Dispatcher.Invoke<bool>(() => FSaveButton.IsEnabled = IsChanged);
		}

		protected override void OnErrorLogItemSelected(ErrorLogItem item)
		{
			FCodeEditor.Locate(item.Line - 1, item.Column);
		}

		protected override void OnLocate(int line, int column)
		{
			FCodeEditor.Locate(line, column);
		}
	}
}
