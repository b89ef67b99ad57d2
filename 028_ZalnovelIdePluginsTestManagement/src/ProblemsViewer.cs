/*
 * A docked view with no text of its own. Its three RegisterMessage overloads pass each message to
 * an ErrorLogPanel, and its marker, region, save and observer members do nothing. Validate() with
 * no arguments makes the owning Editor run a full validation, which refills this list.
 * UpdateCounters then writes the error and total counts into the label below the list. FileName
 * belongs to the panel, so messages are shown under the name set here.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// The problems of the tests around a checklist: every message of the checklist's validation
	/// passes, with the counters below them.
	/// </summary>
	public class ProblemsViewer : UserControl, IIdeEditorView
	{
		private readonly ErrorLogPanel FList = new ErrorLogPanel();
		private readonly Label FCounters = new Label();

		public ProblemsViewer()
		{
			var panel = new DockPanel();
			// The label is added first and docked at the bottom, so the list, added last, fills
			// the rest of the panel.
			DockPanel.SetDock(FCounters, Dock.Bottom);
			panel.Children.Add(FCounters);
			panel.Children.Add(FList);
			Content = panel;
		}

		/// <summary>
		/// The validator of the checklist's tests.
		/// </summary>
		public AutomaticTestValidator Validator { get; set; }

		public int Count { get { return FList.ItemList.Count; } }

		public void Clear()
		{
			FList.Clear();
		}

		public void UpdateCounters()
		{
			// Both Error and Fatal count as errors. For example, two errors, one fatal message and
			// three warnings give "Ошибок: 3, всего: 6".
			FCounters.Content = "Ошибок: " + FList.ItemList.Count(x => x.Severity == Severity.Error || x.Severity == Severity.Fatal) + ", всего: " + Count;
		}

		/// <summary>
		/// Validates the whole checklist editor again, which refills this list.
		/// </summary>
		public void Validate()
		{
			// Editor must be set before this call, because it is used without a null check.
			Editor.Validate(true);
		}

		public string ViewName { get { return "Проблемы"; } }
		public bool IsChanged { get { return false; } set { } }
		public bool ValidationNeeded { get { return false; } }
		public IIdeEditor Editor { get; set; }
		public LayoutDocument Page { get; set; }
		public event Action<bool> ModificationStateChanged;
		public event Action BeforeSave;
		public event Action AfterSave;
		public event Action CloseRequest;

		public string FileName
		{
			get { return FList.FileName; }
			set { FList.FileName = value; }
		}

		public bool CanClose()
		{
			return true;
		}

		public void ConnectObserver(IIdeObserver observer)
		{
		}

		/// <summary>
		/// Does nothing, and ValidationNeeded is always false. The list is refilled through the
		/// owning editor instead.
		/// </summary>
		public void Validate(IMetaTextLoggingStream log, bool force = false)
		{
		}

		public void Save()
		{
		}

		public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
		{
			FList.RegisterMessage(s, mode, node, message, quickFix);
		}

		public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
		{
			FList.RegisterMessage(s, line, start, stop, error, quickFix);
		}

		public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
		{
			FList.RegisterMessage(s, error, quickFix);
		}

		public void RegisterMarker(int line, string message)
		{
		}

		public void RegisterRegion(int line, string message)
		{
		}
	}
}
