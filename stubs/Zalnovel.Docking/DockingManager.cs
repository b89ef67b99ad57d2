// Stand-in for the docking library (AvalonDock renamed Zalnovel.Docking): the WPF host element that holds the layout model 015/016 read and write and shows it, each pane as tabs.
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using Zalnovel.Docking.Layout;

namespace Zalnovel.Docking
{
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        private LayoutRoot FLayout;
        private object FActiveContent;

        public LayoutRoot Layout
        {
            get { return FLayout; }
            set
            {
                FLayout = value;
                if (value != null) value.Manager = this;
                Content = value == null ? null : value.CreateView();
            }
        }

        public ContextMenu DocumentContextMenu { get; set; }

        /// <summary>
        /// The content of the layout item selected last.
        /// </summary>
        public object ActiveContent
        {
            get { return FActiveContent; }
            set
            {
                if (FActiveContent == value) return;
                FActiveContent = value;
                var h = ActiveContentChanged;
                if (h != null) h(this, EventArgs.Empty);
            }
        }

        public event EventHandler ActiveContentChanged;
    }
}
