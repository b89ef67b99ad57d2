/*
 * Defines a tree node for a check list that works with data binding. The Parent link and the
 * observable Nodes children form the hierarchy. Image, StateImage and IsExpanded raise
 * PropertyChanged only when their value actually changes. Name, Tag, Parent and Nodes raise no
 * notifications.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;



namespace Zalnovel.Ide.Plugins.TestManagement
{
	public class CheckListNode : INotifyPropertyChanged
	{
		private string FImage;
		private string FStateImage;
		private bool FIsExpanded;

		/// <summary>
		/// Parent may be null for a root node. The constructor does not add this node to the
		/// parent's Nodes, so the caller must do that.
		/// </summary>
		public CheckListNode(CheckListNode parent)
		{
			Nodes = new ObservableCollection<CheckListNode>();
			Parent = parent;
		}

		public CheckListNode Parent { get; set; }

		public string Name { get; set; }
		public string Image
		{
			get
			{
				return FImage;
			}
			set
			{
				// The inequality check suppresses redundant notifications. Setting the same image
				// twice raises the event only once.
				if (FImage != value)
				{
					FImage = value;
					OnPropertyChanged(ImageChanged);
				}
			}
		}
		public string StateImage
		{
			get
			{
				return FStateImage;
			}
			set
			{
				if (FStateImage != value)
				{
					FStateImage = value;
					OnPropertyChanged(StateImageChanged);
				}
			}
		}

		public object Tag { get; set; }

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
					OnPropertyChanged(IsExpandedChanged);
				}
			}
		}
		public ObservableCollection<CheckListNode> Nodes { get; set; }

		protected void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			// Copying the handler to a local first means an unsubscribe between the null check and
			// the call cannot cause a null invocation.
			PropertyChangedEventHandler h = PropertyChanged;
			if (h != null)
				h(this, args);

		}
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// These argument instances are shared by every node, so a change allocates nothing. Each
		/// string must match its property's name, or bindings will not refresh.
		/// </summary>
		private static readonly PropertyChangedEventArgs ImageChanged = new PropertyChangedEventArgs("Image");
		private static readonly PropertyChangedEventArgs StateImageChanged = new PropertyChangedEventArgs("StateImage");
		private static readonly PropertyChangedEventArgs IsExpandedChanged = new PropertyChangedEventArgs("IsExpanded");
	}
}
