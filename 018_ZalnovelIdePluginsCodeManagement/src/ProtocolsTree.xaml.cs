/*
 * Shows workspace protocol descriptors as a searchable WPF tree and finds and selects nodes in it.
 * Load groups descriptors by name into root nodes, and the Draw methods build goal, generation,
 * folder, flag, enum, message and argument nodes beneath them. The constructor links a
 * ProtocolsSearchStrategy and the search panel back to this control, so the strategy's recursive
 * Find calls this control's Match overloads for each node. Select expands the chain of Parent
 * links above a hit and briefly lifts the FLockAutoScroll lock that otherwise blocks tree items
 * from scrolling themselves into view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace Zalnovel.Ide.Plugins.CodeManagement
{
	/// <summary>
	/// Interaction logic for ProtocolsTree.xaml
	/// </summary>
	public partial class ProtocolsTree : UserControl , ISearchableContainer
	{
		/// <summary>
		/// Root collection bound to the tree. It holds one ProtocolTreeNode per distinct descriptor
		/// name.
		/// </summary>
		public ObservableCollection<IdeTreeNode> Protocols { get; set; }
		
		/// <summary>
		/// While true, TreeViewItem_RequestBringIntoView marks bring-into-view requests handled, so
		/// the tree does not scroll on its own. Select sets it false only for the duration of its
		/// own scroll.
		/// </summary>
		private bool FLockAutoScroll = true;

	    public ProtocolsTree()
	    {
	        this.InitializeComponent();
	        Protocols = new ObservableCollection<IdeTreeNode>();
	        trProtocols.ItemsSource = Protocols;
	        // The strategy and the panel both point back to this control, because matching is done
	        // by this control's Match methods.
	        pnSearch.SearchStrategy = new ProtocolsSearchStrategy();  
	        pnSearch.SearchStrategy.LinkedContainer = this;
	        pnSearch.LinkedContainer = this;
	    }
		
		internal void Load()
		{
		    // Keyed by descriptor name, so descriptors that share a name share one root. Each of
		    // them adds its own goal node under that root.
		    var roots = new Dictionary<string, ProtocolTreeNode>();
		    if (WorkspaceData.ProtocolDescriptors != null)
		        foreach (ProtocolDescriptor descriptor in WorkspaceData.ProtocolDescriptors)
		        {
		            ProtocolTreeNode root;
		            if (!roots.TryGetValue(descriptor.Name, out root))
		            {
		                root = new ProtocolTreeNode(null);
		                // The root keeps the first descriptor seen for its name, and
		                // ProtocolTreeNode.ProtocolId reads its id from that descriptor.
		                root.Descriptor = descriptor;
		                root.Title = descriptor.Name;
		                // The name is stored in Tag because the sort below orders roots by the
		                // "Tag" property.
		                root.Tag = descriptor.Name;
		                Protocols.Add(root);
		                roots.Add(descriptor.Name, root);
		            }
		            DrawProtocol(root, descriptor);
		        }
		    // Existing sort descriptions are cleared first, so repeated loads do not stack
		    // duplicate sort keys.
		    trProtocols.Items.SortDescriptions.Clear();
            trProtocols.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));
		}
		

	    private void DrawProtocol(IdeTreeNode root, ProtocolDescriptor descriptor)
		{


			var node = new IdeTreeNode(root);
			node.Descriptor = descriptor.Goal;
			node.Title = descriptor.Goal;
			node.Icon = "target.png";
			node.Tag = descriptor;
			root.Nodes.Add(node);
			// With exactly one generation, its content hangs directly under the goal node. With
			// two or more, each generation gets its own node titled with its number, and the
			// content goes under that node.
			if (descriptor.Generations.Count == 1)
				foreach (int g in descriptor.Generations)
					DrawGeneration(descriptor, g, node);
			else
				foreach (int g in descriptor.Generations)
				{
					var genNode = new IdeTreeNode(node);
					genNode.Title = @"Поколение: "+g.ToString();
					genNode.Icon = @"enumitem.png";
					node.Nodes.Add(genNode);
					DrawGeneration(descriptor, g, genNode);
				}
		}

		/// <summary>
		/// TryQueryDescriptor(g) picks each item's version for generation g, and items without one
		/// are left out. The flag and enum folders are added only when their collections are
		/// non-empty. The message folder is always added, even if no message resolves for g.
		/// </summary>
		private static void DrawGeneration(ProtocolDescriptor descriptor, int g, IdeTreeNode node)
		{
			if (descriptor.FFlags.NotEmpty())
			{
				var containerNode = new IdeTreeNode(node);
				containerNode.Title = @"Флаги";
				containerNode.Icon = @"folder.png";
				node.Nodes.Add(containerNode);
				foreach (var f in descriptor.FFlags)
				{
					FlagDescriptor enumDescriptor;
					if (f.Value.TryQueryDescriptor(g, out enumDescriptor))
						DrawFlag(containerNode, enumDescriptor);
				}
			}

			if (descriptor.FEnumerations.NotEmpty())
			{
				var containerNode = new IdeTreeNode(node);
				containerNode.Title = @"Перечислимые типы";
				containerNode.Icon = @"folder.png";
				node.Nodes.Add(containerNode);
				foreach (var e in descriptor.FEnumerations)
				{
					EnumDescriptor fD;
					if (e.Value.TryQueryDescriptor(g, out fD))
						DrawEnum(containerNode, fD);
				}
			}
			
			var messagesNode = new IdeTreeNode(node);
			messagesNode.Title = @"Сообщения";
			messagesNode.Icon = @"folder.png";
			node.Nodes.Add(messagesNode);
			foreach (var m in descriptor.Messages)
			{
				MessageDescriptor messageDescriptor;
				if (m.Value.TryQueryDescriptor(g, out messageDescriptor))
					DrawMessage(messagesNode, messageDescriptor);
				
			}
		}
		
		private static void DrawMessage(IdeTreeNode container, MessageDescriptor descriptor)
		{
			// For example, name "Login", ProtocolCode 5 and Code 12 give the title "Login : 5
			// (12)".
			var codeString = descriptor.Name+@" : "+descriptor.ProtocolCode+@" (" + descriptor.Code+ @")";
			var messageNode = new IdeTreeNode(container);
			messageNode.Title = codeString;
			messageNode.Icon = "message.png";
			messageNode.Tag = descriptor;
			container.Nodes.Add(messageNode);
			foreach (ArgumentDescriptor arg in descriptor.Arguments)
			{

				var argNode = new MessageArgumnentNode(messageNode);
				argNode.Type = arg.Type;
				// Arguments with a default show it after the argument text, and the others show
				// only the argument text.
				if (arg.HaveDefault)
					argNode.Title = arg+ @" - default: " + arg.GetDefaultTypeValue(false);
				else
					argNode.Title = arg.ToString();
				messageNode.Nodes.Add(argNode);
			}
		}

		private static void DrawEnum(IdeTreeNode container, EnumDescriptor descriptor)
		{
			var enumNode = new IdeTreeNode(container);
			enumNode.Icon = @"enum.png";
			enumNode.Title = descriptor.Name;
			enumNode.Tag = descriptor;
			container.Nodes.Add(enumNode);
			foreach (EnumItem item in descriptor.Items)
			{
				var node = new IdeTreeNode(enumNode);
				node.Icon = @"enumitem.png";
				node.Title = item.ToString();
				enumNode.Nodes.Add(node);
			}	
		}

		/// <summary>
		/// Flag items are titled by Name. Enum items in DrawEnum use the item's ToString instead.
		/// </summary>
		private static void DrawFlag(IIdeTreeNode container, FlagDescriptor descriptor)
		{
			var enumNode = new IdeTreeNode(container);
			enumNode.Title = descriptor.Name;
			enumNode.Tag = descriptor;
			enumNode.Icon = @"flag.png";
			container.Nodes.Add(enumNode);
			foreach (EnumItem item in descriptor.Items)
			{
				var node = new IdeTreeNode(enumNode);
				node.Icon = @"flagitem.png";
				node.Title = item.Name;
				enumNode.Nodes.Add(node);
			}
		}
		
		private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			// Marking the request handled stops the enclosing ScrollViewer from scrolling to the
			// item.
			e.Handled = FLockAutoScroll;
		}

		private void TrProtocols_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		    
		}

		private void CopyLinkClick(object sender, RoutedEventArgs e)
		{
		    
		}
		

		/// <summary>
		/// In exact mode the item must start with the whole pattern. Otherwise only the text after
		/// the last '.' in the pattern is searched for as a substring, so "Auth.Login" matches any
		/// item containing "Login". An empty or null item never matches in non-exact mode.
		/// </summary>
		public bool Match(string item, bool isExact, string pattern)
		{
			if (isExact)
				return item == pattern || item.StartsWith(pattern);
			
			if (String.IsNullOrEmpty(item))
				return false;
		    var target = pattern.Split('.');
            if (target.Length > 0)
			    return item.Contains(target[target.Length - 1]);
		    return item.Contains(pattern);
		}

		public bool Match(IdeTreeNode item, bool isExact, string pattern)
		{
			// A node with a title is matched on the title alone. The argument fields are checked
			// only when the title is null.
			var title = item.Title;
			if (title != null)
				return Match(title, isExact, pattern);
            if (item is MessageArgumnentNode)
            {
                var d = (item as MessageArgumnentNode).Descriptor as ArgumentDescriptor;
                if (d != null)
                {
                    return Match(d.Name, isExact, pattern) || Match(d.Type, isExact, pattern) ||
                           Match(d.DefaultValue, isExact, pattern);
                }
            }
		    return false;
		}

		public bool Match(object item, bool isExact, string pattern)
		{
			var ideTreeNode = item as IdeTreeNode;
			if (ideTreeNode != null)
				return Match(ideTreeNode, isExact, pattern);
			return false;
		}

		public void Select(object item)
		{
		    // The lock is lifted so BringIntoView below can scroll, and it is restored at the end.
		    FLockAutoScroll = false;
			var ideTreeNode = item as IdeTreeNode;
			if (ideTreeNode != null)
			{
				ideTreeNode.IsSelected = true;
				ExpandParents(trProtocols, ideTreeNode);
				// The tree's own generator gives containers only for top-level items. For a nested
				// node the result is null, and the scroll step is skipped.
				var node = trProtocols.ItemContainerGenerator.ContainerFromItem(ideTreeNode) as TreeViewItem;
				if (node != null)
                    node.BringIntoView();
			}
		    FLockAutoScroll = true;
		}
		[Obsolete]
		private static void ExpandParents(TreeView treeView, IIdeTreeNode item)
		{
			// Walks up the Parent chain and expands every ancestor, so the node becomes visible.
			// The node itself is left as it is.
			if (item.Parent != null)
			{
				item.Parent.IsExpanded = true;
				ExpandParents(treeView, item.Parent);
			}
		}

		public System.Windows.Controls.ItemCollection Items
		{
			get { return trProtocols.Items; }
		}
	}

	/// <summary>
	/// Bindable tree node. Only IsSelected and IsExpanded raise PropertyChanged, so changes to
	/// Title, Icon, Tag or Descriptor made after the node is displayed are not pushed to the view.
	/// </summary>
	public class IdeTreeNode : INotifyPropertyChanged, IIdeTreeNode
	{
		private bool FIsSelected;
		private bool FIsExpanded;
		private PropertyChangedEventHandler FPropertyChanged;
		private string FTitle;
		private string FIcon;
		private ObservableCollection<IIdeTreeNode> FNodes;
		private object FTag;
		private object FDescriptor;
		private IIdeTreeNode FParent;
		
		public IdeTreeNode(IIdeTreeNode parent)
		{
			// Children start as an empty collection. Parent is kept so ExpandParents can walk
			// upward.
			Nodes = new ObservableCollection<IIdeTreeNode>();
			Parent = parent;
		}

		public string Title
		{
			get => FTitle;
            set => FTitle = value;
        }
		public string Icon
		{
			get => FIcon;
            set => FIcon = value;
        }
		public ObservableCollection<IIdeTreeNode> Nodes
		{
			get => FNodes;
            protected set => FNodes = value;
        }
		public virtual string MetaInfo { get { return ""; } }
		public bool IsSelected
		{
			get { return FIsSelected; }
			set
			{
				FIsSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}
		public bool IsExpanded
		{
			get { return FIsExpanded; }
            set { FIsExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
		}
		protected virtual void OnPropertyChanged(string propertyName)
		{
            FPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		public event PropertyChangedEventHandler PropertyChanged
		{
			// Explicit accessors combine handlers into the private delegate that OnPropertyChanged
			// invokes.
			add => FPropertyChanged = (PropertyChangedEventHandler)System.Delegate.Combine(FPropertyChanged, value);
            remove => FPropertyChanged = (PropertyChangedEventHandler)System.Delegate.Remove(FPropertyChanged, value);
        }
		public object Tag
		{
			get => FTag;
            set => FTag = value;
        }

		public object Descriptor
		{
			get => FDescriptor;
            set => FDescriptor = value;
        }
		public IIdeTreeNode Parent
		{
			get => FParent;
            set => FParent = value;
        }
	}

	public class ProtocolTreeNode : IdeTreeNode
	{
		public ProtocolTreeNode(IIdeTreeNode parent) : base(parent)
		{
		}

		public int ProtocolId
		{
			get
			{
				// Valid only when Descriptor holds a ProtocolDescriptor, as Load sets for roots.
				// Otherwise the cast throws.
				return ((ProtocolDescriptor) this.Descriptor).ProtocolId;
			}
		}
	}

	public class MessageArgumnentNode : IdeTreeNode
	{
		private string FType;
		
		public MessageArgumnentNode(IIdeTreeNode parent) : base(parent)
		{
		}

		public string Type
		{
			get => FType;
            set => FType = value;
        }
	}

	public class ProtocolsSearchStrategy : ISearchStrategy
	{
		private ISearchableContainer FLinkedContainer;
		public ISearchableContainer LinkedContainer
		{
			get => FLinkedContainer;
            set => FLinkedContainer = value;
        }
		/// <summary>
		/// Depth-first: a matching node is added before the matches found among its descendants.
		/// Every child is cast to IdeTreeNode during the walk.
		/// </summary>
		public List<object> Find(IdeTreeNode motherNode, string findNodeText, bool exactMatch)
		{
			var result = new List<object>();
			foreach (IdeTreeNode node in motherNode.Nodes)
			{
				if (LinkedContainer.Match(node, exactMatch, findNodeText))
					result.Add(node);
				result.AddRange(Find(node, findNodeText, exactMatch));
			}
			return result;
		}

		/// <summary>
		/// Same walk, started from the tree's top-level items, such as those exposed by
		/// ProtocolsTree.Items.
		/// </summary>
		public List<object> Find(ItemCollection tree, string findNodeText, bool exactMatch)
		{
			var result = new List<object>();
			foreach (IdeTreeNode node in tree)
			{
				if (LinkedContainer.Match(node, exactMatch, findNodeText))
					result.Add(node);
				result.AddRange(Find(node, findNodeText, exactMatch));
			}
			return result;
		}
	} 
	
	
	public interface IIdeTreeNode
	{
		IIdeTreeNode Parent {get;set;}
		string MetaInfo { get; }
		bool IsSelected { get; set; }
		bool IsExpanded { get; set; }
		ObservableCollection<IIdeTreeNode> Nodes { get; }
	}
}
