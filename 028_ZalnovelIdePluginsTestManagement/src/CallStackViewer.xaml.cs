/*
 * Shows a call stack as an IDE editor view. Callers fill the observable Nodes collection through
 * Add and Clear, and the control binds to itself so the list reflects those entries. A
 * mouse-button handler raises GoToStep with the entry that is currently selected. The editor-view
 * members describe a view that never reports changes, can always close and needs no validation,
 * while the logging members accept messages without keeping them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;

using Zalnovel.Ide.Core;
using Zalnovel.Model;
using Zalnovel.Meta;
using Zalnovel.Docking.Layout;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	public class CallStackInformation
	{
		private string proc;
		private string line;

		/// <summary>
		/// Stores both values exactly as given, with no checks, so null passes through.
		/// </summary>
		public CallStackInformation(string file, string line)
		{
			File = file;
			Line = line;
		}

		/// <summary>
		/// Reads and writes the proc field.
		/// </summary>
		public string File
		{
			get { return proc; }
			set { proc = value; }
		}

		public string Line
		{
			get { return line; }
			set { line = value; }
		}
	}

	public partial class CallStackViewer : UserControl, IIdeEditorView, IMetaTextLoggingStream
	{
		#region IIdeEditorView
		/// <summary>
		/// Fixed at false, so ValidationNeeded always reports false.
		/// </summary>
		private readonly bool FValidationNeeded = false;

		public bool IsChanged { get { return false; } set { } }

		public IIdeEditor Editor { get { return null; } set { } }
		public string FileName { get; set; }

		public string Source { get; set; }

		public bool CanClose()
		{
			return true;
		}

		public bool ValidationNeeded { get { return FValidationNeeded; } }

		public event Action<bool> ModificationStateChanged;
		public event Action BeforeSave;
		public event Action AfterSave;
		public LayoutDocument Page { get; set; }
		public event Action CloseRequest;
		#endregion

		internal void UpdateView()
		{
			lstCallStack.UpdateLayout();

		}

		public CallStackViewer()
		{
			InitializeComponent();
			// Nodes is created before DataContext is set, so the first binding pass already finds
			// a non-null collection.
			Nodes = new ObservableCollection<CallStackInformation>();
			// Pointing DataContext at the control itself lets bindings resolve Nodes against this
			// instance.
			DataContext = this;
		}
		
		#region Properties
		public ObservableCollection<CallStackInformation> Nodes { get; set; }
		#endregion

		#region IMetaTextLoggingStream

		public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
		{
			if (s == Severity.Error)
			{
			}
		}

		public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
		{

		}

		public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
		{

		}

		public void RegisterMarker(int line, string message)
		{

		}

		public void RegisterRegion(int line, string message)
		{

		}
		#endregion

		public string ViewName { get; private set; }

		public void ConnectObserver(IIdeObserver observer)
		{

		}

		public void Validate(IMetaTextLoggingStream log, bool force = false)
		{

		}

		public void Save()
		{
		}

		internal void Clear()
		{
			Nodes.Clear();
		}

		/// <summary>
		/// True when there are no entries, for example right after Clear.
		/// </summary>
		public bool Empty { get { return Nodes.Count == 0; } }

		/// <summary>
		/// The proc value becomes the entry's File. Entries are appended, so the list keeps the
		/// order in which callers add them.
		/// </summary>
		internal void Add(string proc, string line)
		{
			Nodes.Add(new CallStackInformation(proc, line));
		}

		public event Action<CallStackInformation> GoToStep;

		/// <summary>
		/// Returns early when nothing is subscribed or the selected item is not a
		/// CallStackInformation, so GoToStep never receives null.
		/// </summary>
		private void OnStepSelected(object sender, MouseButtonEventArgs e)
		{
			if (GoToStep == null) return;

			var si = lstCallStack.SelectedItem as CallStackInformation;

			if (si == null) return;

			GoToStep(si);
		}
	}
}
