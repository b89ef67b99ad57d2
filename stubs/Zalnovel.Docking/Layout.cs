// Stand-in for the docking library's layout model (namespace Zalnovel.Docking.Layout): root, panels, panes, documents and tool panels; panels show as grids, panes as tab controls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Zalnovel.Docking.Layout
{
    public abstract class LayoutElement : INotifyPropertyChanged
    {
        public LayoutElement Parent { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The element that shows this part of the layout.
        /// </summary>
        internal virtual UIElement CreateView()
        {
            return null;
        }

        /// <summary>
        /// The share of its panel along the panel's orientation: the dock size that is set, else an even share.
        /// </summary>
        internal virtual GridLength DockSize(Orientation orientation)
        {
            return new GridLength(1, GridUnitType.Star);
        }

        public LayoutRoot Root
        {
            get
            {
                var e = this;
                while (e.Parent != null) e = e.Parent;
                return e as LayoutRoot;
            }
        }

        internal virtual IEnumerable<LayoutElement> ChildElements
        {
            get { return Enumerable.Empty<LayoutElement>(); }
        }

        /// <summary>
        /// Every element below this one, depth first.
        /// </summary>
        public IEnumerable<LayoutElement> Descendents()
        {
            foreach (var c in ChildElements)
            {
                yield return c;
                foreach (var d in c.Descendents()) yield return d;
            }
        }
    }

    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        private LayoutPanel FRootPanel;

        public Zalnovel.Docking.DockingManager Manager { get; internal set; }

        public LayoutPanel RootPanel
        {
            get { return FRootPanel; }
            set { FRootPanel = value; if (value != null) value.Parent = this; }
        }

        internal override IEnumerable<LayoutElement> ChildElements
        {
            get { return FRootPanel == null ? Enumerable.Empty<LayoutElement>() : new LayoutElement[] { FRootPanel }; }
        }

        internal override UIElement CreateView()
        {
            return FRootPanel == null ? null : FRootPanel.CreateView();
        }
    }

    [ContentProperty("Children")]
    public abstract class LayoutGroup<T> : LayoutElement where T : LayoutElement
    {
        private readonly ObservableCollection<T> FChildren = new ObservableCollection<T>();
        private GridLength FDockHeight;
        private GridLength FDockWidth;

        protected LayoutGroup()
        {
            FChildren.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (LayoutElement c in e.NewItems) c.Parent = this;
                if (e.OldItems != null) foreach (LayoutElement c in e.OldItems) if (c.Parent == this) c.Parent = null;
                OnChildrenChanged();
            };
        }

        public ObservableCollection<T> Children
        {
            get { return FChildren; }
        }

        public int IndexOf(T element)
        {
            return FChildren.IndexOf(element);
        }

        internal virtual void OnChildrenChanged()
        {
        }

        internal override IEnumerable<LayoutElement> ChildElements
        {
            get { return FChildren; }
        }

        public GridLength DockHeight
        {
            get { return FDockHeight; }
            set { FDockHeight = value; OnPropertyChanged("DockHeight"); }
        }

        public GridLength DockWidth
        {
            get { return FDockWidth; }
            set { FDockWidth = value; OnPropertyChanged("DockWidth"); }
        }

        internal override GridLength DockSize(Orientation orientation)
        {
            var size = orientation == Orientation.Vertical ? FDockHeight : FDockWidth;
            return size.IsAuto ? base.DockSize(orientation) : size;
        }

        /// <summary>
        /// Shows the children side by side or one above the other, each in its own row or column.
        /// </summary>
        internal UIElement CreateStack(Orientation orientation)
        {
            var grid = new Grid();
            foreach (LayoutElement child in FChildren)
            {
                var view = child.CreateView();
                if (orientation == Orientation.Vertical)
                {
                    var row = new RowDefinition { Height = child.DockSize(orientation) };
                    child.PropertyChanged += (s, e) => { if (e.PropertyName == "DockHeight") row.Height = child.DockSize(orientation); };
                    Grid.SetRow(view, grid.RowDefinitions.Count);
                    grid.RowDefinitions.Add(row);
                }
                else
                {
                    var column = new ColumnDefinition { Width = child.DockSize(orientation) };
                    child.PropertyChanged += (s, e) => { if (e.PropertyName == "DockWidth") column.Width = child.DockSize(orientation); };
                    Grid.SetColumn(view, grid.ColumnDefinitions.Count);
                    grid.ColumnDefinitions.Add(column);
                }
                grid.Children.Add(view);
            }
            return grid;
        }
    }

    public class LayoutPanel : LayoutGroup<LayoutElement>
    {
        public Orientation Orientation { get; set; }

        internal override UIElement CreateView()
        {
            return CreateStack(Orientation);
        }
    }

    /// <summary>
    /// A pane whose children are shown one at a time; SelectedContentIndex picks the one shown.
    /// </summary>
    public abstract class LayoutContentPane<T> : LayoutGroup<T> where T : LayoutContent
    {
        private int FSelectedContentIndex = -1;

        public int SelectedContentIndex
        {
            get { return FSelectedContentIndex; }
            set
            {
                FSelectedContentIndex = value;
                OnPropertyChanged("SelectedContentIndex");
                var selected = SelectedContent;
                foreach (var c in Children) c.SetSelected(c == selected);
                var root = Root;
                if (selected != null && root != null && root.Manager != null)
                    root.Manager.ActiveContent = selected.Content;
            }
        }

        public LayoutContent SelectedContent
        {
            get { return FSelectedContentIndex >= 0 && FSelectedContentIndex < Children.Count ? Children[FSelectedContentIndex] : null; }
        }

        internal override void OnChildrenChanged()
        {
            if (FSelectedContentIndex >= Children.Count) FSelectedContentIndex = Children.Count - 1;
        }

        /// <summary>
        /// One tab a child, headed by its Title; the selected tab is the pane's selected content.
        /// </summary>
        internal override UIElement CreateView()
        {
            var tab = new Style(typeof(TabItem));
            tab.Setters.Add(new Setter(HeaderedContentControl.HeaderProperty, new Binding("Title")));
            tab.Setters.Add(new Setter(ContentControl.ContentProperty, new Binding("Content")));
            AddTabSetters(tab);
            var tabs = new TabControl { ItemsSource = Children, ItemContainerStyle = tab };
            tabs.SetBinding(Selector.SelectedIndexProperty, new Binding("SelectedContentIndex") { Source = this, Mode = BindingMode.TwoWay });
            return tabs;
        }

        internal virtual void AddTabSetters(Style tab)
        {
        }
    }

    public class LayoutDocumentPane : LayoutContentPane<LayoutContent>
    {
        public bool ShowHeader { get; set; }

        internal override void AddTabSetters(Style tab)
        {
            // Document tabs open the manager's document menu.
            var manager = Root == null ? null : Root.Manager;
            if (manager != null)
                tab.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, new Binding("DocumentContextMenu") { Source = manager }));
        }
    }

    public class LayoutAnchorablePane : LayoutContentPane<LayoutAnchorable>
    {
    }

    public class LayoutAnchorablePaneGroup : LayoutGroup<LayoutAnchorablePane>
    {
        public Orientation Orientation { get; set; }

        internal override UIElement CreateView()
        {
            return CreateStack(Orientation);
        }
    }

    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement
    {
        private bool FIsSelected;
        private string FTitle;
        private object FContent;

        public string Title
        {
            get { return FTitle; }
            set { FTitle = value; OnPropertyChanged("Title"); }
        }

        public object Content
        {
            get { return FContent; }
            set { FContent = value; OnPropertyChanged("Content"); }
        }
        public object Tag { get; set; }
        public bool CanClose { get; set; } = true;

        /// <summary>
        /// Setting it to true makes this the selected item of its pane.
        /// </summary>
        public bool IsSelected
        {
            get { return FIsSelected; }
            set
            {
                FIsSelected = value;
                if (!value) return;
                var pane = Parent as LayoutDocumentPane;
                if (pane != null) { pane.SelectedContentIndex = pane.IndexOf(this); return; }
                var tools = Parent as LayoutAnchorablePane;
                if (tools != null) tools.SelectedContentIndex = tools.IndexOf((LayoutAnchorable)this);
            }
        }

        internal void SetSelected(bool value)
        {
            FIsSelected = value;
        }

        /// <summary>
        /// Removes the item from its pane.
        /// </summary>
        public void Close()
        {
            var docs = Parent as LayoutDocumentPane;
            if (docs != null) docs.Children.Remove(this);
            var tools = Parent as LayoutAnchorablePane;
            if (tools != null) tools.Children.Remove((LayoutAnchorable)this);
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public class LayoutAnchorable : LayoutContent
    {
        private LayoutAnchorablePane FHiddenFrom;
        private int FHiddenAt;

        public ImageSource IconSource { get; set; }

        /// <summary>
        /// Set to false, the panel leaves its pane's tabs; set to true again, it goes back to the same pane.
        /// </summary>
        public bool IsVisible
        {
            get { return FHiddenFrom == null; }
            set
            {
                if (value && FHiddenFrom != null)
                {
                    FHiddenFrom.Children.Insert(System.Math.Min(FHiddenAt, FHiddenFrom.Children.Count), this);
                    FHiddenFrom = null;
                }
                else if (!value && FHiddenFrom == null && Parent is LayoutAnchorablePane)
                {
                    FHiddenFrom = (LayoutAnchorablePane)Parent;
                    FHiddenAt = FHiddenFrom.IndexOf(this);
                    FHiddenFrom.Children.Remove(this);
                }
            }
        }
        public bool IsAutoHidden { get; private set; }
        public GridLength FixHeight { get; set; }

        public void ToggleAutoHide()
        {
            IsAutoHidden = !IsAutoHidden;
        }
    }
}
