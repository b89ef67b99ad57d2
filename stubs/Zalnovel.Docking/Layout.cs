// Stand-in for the docking library's layout model (namespace Zalnovel.Docking.Layout): root, panels, panes, documents and tool panels as plain objects.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Zalnovel.Docking.Layout
{
    public abstract class LayoutElement
    {
        public LayoutElement Parent { get; internal set; }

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
    }

    [ContentProperty("Children")]
    public abstract class LayoutGroup<T> : LayoutElement where T : LayoutElement
    {
        private readonly ObservableCollection<T> FChildren = new ObservableCollection<T>();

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
    }

    public class LayoutPanel : LayoutGroup<LayoutElement>
    {
        public Orientation Orientation { get; set; }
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

        public GridLength DockHeight { get; set; }
        public GridLength DockWidth { get; set; }
    }

    public class LayoutDocumentPane : LayoutContentPane<LayoutContent>
    {
        public bool ShowHeader { get; set; }
    }

    public class LayoutAnchorablePane : LayoutContentPane<LayoutAnchorable>
    {
    }

    public class LayoutAnchorablePaneGroup : LayoutGroup<LayoutAnchorablePane>
    {
        public Orientation Orientation { get; set; }
        public GridLength DockHeight { get; set; }
        public GridLength DockWidth { get; set; }
    }

    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement
    {
        private bool FIsSelected;

        public string Title { get; set; }
        public object Content { get; set; }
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
        public ImageSource IconSource { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsAutoHidden { get; private set; }
        public GridLength FixHeight { get; set; }

        public void ToggleAutoHide()
        {
            IsAutoHidden = !IsAutoHidden;
        }
    }
}
