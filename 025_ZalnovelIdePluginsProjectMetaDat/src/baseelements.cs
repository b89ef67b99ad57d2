/*
 * Provides the shared tree-node base for workspace items. Each node holds a parent, a path, a
 * title, an icon and an observable list of children, and raises change notifications for
 * selection, expansion and icon. The folder and file subclasses turn a string path into a
 * DirectoryInfo or FileInfo and forward it to their own typed Load.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zalnovel.Core;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class WorkspaceItemBase : IWorkspaceItem, INotifyPropertyChanged
	{
		public WorkspaceItemBase(IWorkspaceItem parent)
		{
			Nodes = new ObservableCollection<IWorkspaceItem>();
			Parent = parent;
		}

		/// <summary>
		/// Existing children are cleared so a reload rebuilds them, which is why subclasses call
		/// this first and then add nodes; calling it after adding them would discard them. The node
		/// is also registered with WorkspaceData.
		/// </summary>
		public virtual void LoadInternal(string path, Zalnovel.Diagnostics.ILoggingStream log)
		{
			Nodes.Clear();
			Path = path;
			WorkspaceData.Register(this);
		}

		public virtual void Load(string path, Zalnovel.Diagnostics.ILoggingStream log)
		{
			LoadInternal(path, log);
		}

		public virtual string MetaInfo
		{
			get
			{
				return "";
			}
		}

		public bool IsSelected
		{
			get
			{
				return FIsSelected;
			}
			set
			{
				// Notifications fire only on an actual change, so setting the same value raises
				// nothing.
				if (FIsSelected != value)
				{
					FIsSelected = value;
					OnPropertyChanged(FIsSelectedChanged);
				}
			}
		}

		public bool IsExpanded
		{
			get
			{
				return FIsExpanded;
			}
			set
			{
				if (FIsExpanded != value)
				{
					FIsExpanded = value;
					OnPropertyChanged(FIsExpandedChanged);
				}
			}
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// The handler is copied to a local so a subscriber removed between the check and the
			// call cannot lead to a null invocation.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, e);
		}

		public virtual string QueryCommandLine()
		{
			return "";
		}

		public virtual void Update()
		{
		}

		public string Icon
		{
			get
			{
				return FIcon;
			}
			protected set
			{
				if (FIcon != value)
				{
					FIcon = value;
					OnPropertyChanged(FIconChanged);
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public IWorkspaceItem Parent{get;set;}

		public string Path{get;protected set;}

		public string Title{get;protected set;}

		public ObservableCollection<IWorkspaceItem> Nodes{get;protected set;}

		private bool FIsSelected;
		private bool FIsExpanded;
		private string FIcon;

		/// <summary>
		/// Event argument objects are created once per property and reused for every notification.
		/// </summary>
		private static readonly PropertyChangedEventArgs FIsSelectedChanged = new PropertyChangedEventArgs("IsSelected");
		private static readonly PropertyChangedEventArgs FIsExpandedChanged = new PropertyChangedEventArgs("IsExpanded");
		private static readonly PropertyChangedEventArgs FIconChanged = new PropertyChangedEventArgs("Icon");
	}

	public abstract class WorkspaceFolder : WorkspaceItemBase
	{
		public abstract void Load(DirectoryInfo info, Zalnovel.Diagnostics.ILoggingStream log);
		public override void Load(string path, Zalnovel.Diagnostics.ILoggingStream log)
		{
			var info = new DirectoryInfo(path);
			Load(info, log);
		}
			
		protected WorkspaceFolder(IWorkspaceItem parent) : base(parent)
		{
		}
	}

	public abstract class WorkspaceFile : WorkspaceItemBase
	{
		public abstract void Load(FileInfo info, Zalnovel.Diagnostics.ILoggingStream log);
		public override void Load(string path, Zalnovel.Diagnostics.ILoggingStream log)
		{
			var info = new FileInfo(path);
			Load(info, log);
		}
		protected WorkspaceFile(IWorkspaceItem parent) : base(parent)
		{
			
		}
	}
}
