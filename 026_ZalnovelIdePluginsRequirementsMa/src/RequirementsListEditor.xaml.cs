/*
 * WPF view that lists the requirements of one group file and runs the add, edit and upload
 * commands. LoadFile parses the file into FIndex. RefreshRequirementsList then rebuilds the
 * observable Requirements collection from the Prefix and Requirements nodes, and the list shows it
 * through a collection view. Add and edit go through the AddRequirement dialog, which rewrites the
 * file between the BeforeSave and AfterSave callbacks; the file is then parsed again and the list
 * rebuilt. Uploads queue one UploadRequirementAction per requirement on the controller. The
 * validation, logging, saving and change-tracking members are empty or return fixed values.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ide.Controls;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.RequirementsManagement.Actions;
using Zalnovel.Ide.Plugins.RequirementsManagement.Dialogs;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.RequirementsManagement
{
	/// <summary>
	/// Interaction logic for RequirementsListEditor.xaml
	/// </summary>
	public partial class RequirementsListEditor : UserControl, IIdeEditorView, IMetaTextLoggingStream
	{
		private Action<bool> FModificationStateChanged;
		/// <summary>
		/// Parsed group file. It is null until LoadFile runs and is replaced after each confirmed
		/// dialog.
		/// </summary>
		private MetaTextLine FIndex;
		/// <summary>
		/// Set by RefreshRequirementsList. UploadAll relies on it to build full Ids.
		/// </summary>
		private MetaTextLine FPrefix;
		private Action FBeforeSave;
		private Action FAfterSave;
		private Action FCloseRequest;

		private string FSource;

		private ObservableCollection<RequirementItem> FRequirements;

		private string FPageName;
		private readonly System.Windows.Data.CollectionViewSource FViewSource = new System.Windows.Data.CollectionViewSource();
		private string FFileName;

		public RequirementsListEditor()
		{
			InitializeComponent();

			Requirements = new ObservableCollection<RequirementItem>();
			FViewSource.Source = Requirements;
			// The list binds to the view, not directly to the collection.
			lRequirements.ItemsSource = FViewSource.View;
		}

		public string Source
		{
			get { return FSource; }
			set { FSource = value; }
		}

		public IIdeEditor Editor
		{
			get { return null; }
			set { }
		}

		public void AddRequirement(string id, string name, string details, string author)
		{
			Requirements.Add(new RequirementItem(id, name, details, author));
		}

		public ObservableCollection<RequirementItem> Requirements
		{
			get { return FRequirements; }
			private set { FRequirements = value; }
		}

		public bool ValidationNeeded { get { return false; } }

		public string SelectedRequirement 
		{
			// Returns an empty string when no row is selected, which the edit and upload commands
			// treat as nothing to do.
			get { RequirementItem item = (RequirementItem)lRequirements.SelectedItem; return item != null ? item.Id : ""; }
		}

		public RequirementItem Selected
		{
			get { return (RequirementItem)lRequirements.SelectedItem; }
		}

		public void Refresh()
		{
			lRequirements.Items.Refresh();
		}

		public void HandleDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Expects the sender to be a ListViewItem holding a RequirementItem.
			RequirementItem item = (sender as ListViewItem).Content as RequirementItem;
			EditRequirement(item.Id);
		}

		public void Clear()
		{
			Requirements.Clear();
		}

		internal void EditRequirement(string id)
		{
			if (!string.IsNullOrEmpty(id))
			{
				AddRequirement addReq = new AddRequirement();
				// The dialog parses the file again from FileName and does not reuse FIndex.
				addReq.SetGroup(FileName, id);
				if (addReq.ShowDialog())
				{
					if (FBeforeSave != null) FBeforeSave();
					addReq.StoreGroup(FileName);
					if (FAfterSave != null) FAfterSave();
					// Parses the file again so FIndex matches what the dialog just wrote.
					FIndex = MetaTextParser.ParseFile(FileName, Terminator.Instance);
					RefreshRequirementsList();
				}				
			}
		}

		public void LoadFile(string fName)
		{
			FileName = fName;
			FIndex = MetaTextParser.ParseFile(fName, Terminator.Instance);
			RefreshRequirementsList();
		}

		public void RefreshRequirementsList()
		{
			if (FIndex == null) return;
			// The list is cleared before the checks below, so a file without Prefix or
			// Requirements ends with an empty list.
			Clear();
			FPrefix = FIndex.QueryNode("Prefix");
			MetaTextLine group = FIndex.QueryNode("Group");
			// PageName changes only when a Group node exists.
			if (group != null) PageName = group.KeyValue;
			MetaTextLine requirements = FIndex.QueryNode("Requirements");
			if (FPrefix == null) return;
			if (requirements == null) return;
			foreach (MetaTextLine requirement in requirements.Nodes)
				AddRequirement(FPrefix.KeyValue + "-" + requirement.Key, requirement.KeyValue, GetDetails(requirement), GetAuthor(requirement));
		}

		private static string GetAuthor(MetaTextLine l)
		{
			MetaTextLine details = l.QueryNode("Author");
			if (details != null)
				return details.KeyValue;
			return "";
		}

		private static string GetDetails(MetaTextLine l)
		{
			MetaTextLine details = l.QueryNode("Details");
			if (details != null)
			{
				string r = "";
				foreach (MetaTextLine d in details.Nodes)
					r += d.Value + Environment.NewLine;
				return r.TrimEnd();
			}
			else return "";
		}

		public string PageName
		{
			get { return FPageName; }
			private set { FPageName = value; }
		}

		public string FileName
		{
			get { return FFileName; }
			set { FFileName = value; }
		}

		public bool CanClose()
		{
			return true;
		}

		public string ViewName { get { return "Требования"; } }

		public bool IsChanged
		{
			get { return false; }
			set { }
		}

		internal void UploadSelected(IIdeController controller)
		{
			string id = SelectedRequirement;
			if (!string.IsNullOrEmpty(id))
			{
				// The full prefixed Id is passed as the upload action's index.
				string name = id;
				controller.AddBackgroundAction(new UploadRequirementAction(FileName, name, controller));
			}
		}

		public event Action<bool> ModificationStateChanged { add { FModificationStateChanged += value; } remove { FModificationStateChanged -= value; } }

		public void Validate(IMetaTextLoggingStream log, bool force = false)	{ }

		internal void UploadAll(IIdeController controller)
		{
			// Needs LoadFile to have run first, because FIndex and FPrefix come from it.
			MetaTextLine requirements = FIndex.QueryNode("Requirements");
			if (FPrefix == null) return;
			if (requirements == null) return;
			// Queues one action per requirement, in file order.
			foreach (MetaTextLine requirement in requirements.Nodes)
			{
				string item = FPrefix.KeyValue + "-" + requirement.Key;
				controller.AddBackgroundAction(new UploadRequirementAction(FileName, item, controller));
			}
		}

		internal void AddRequirement()
		{
			string fname = FileName;
			AddRequirement addReq = new AddRequirement();
			// The dialog proposes the next free Id for this group.
			addReq.SetGroup(fname);
			if (addReq.ShowDialog())
			{
				if (FBeforeSave != null) FBeforeSave();
				addReq.StoreGroup(fname);
				if (FAfterSave != null) FAfterSave();
				FIndex = MetaTextParser.ParseFile(FileName, Terminator.Instance);
				RefreshRequirementsList();
			}
		}

		#region IMetaTextLoggingStream

		/// <summary>
		/// Log messages are discarded.
		/// </summary>
		public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)	{ }

		public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)	{ }

		public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix) { }

		public void RegisterMarker(int line, string message) { }

		public void RegisterRegion(int line, string message) { }

		#endregion

		public void ConnectObserver(IIdeObserver observer) { }

		public void ResetObserver() { }

		/// <summary>
		/// Does nothing, because confirmed dialogs have already written the file.
		/// </summary>
		public void Save() { }

		public event Action BeforeSave { add { FBeforeSave += value; } remove { FBeforeSave -= value; } }

		public event Action AfterSave { add { FAfterSave += value; } remove { FAfterSave -= value; } }

		public LayoutDocument Page
		{
			get;
			set;
		}

		public event Action CloseRequest { add { FCloseRequest += value; } remove { FCloseRequest -= value; } }
	}
}
