/*
 * Code-behind for a WPF page with a toolbar, a docking manager and a collapsible reload bar.
 * Callers fill the toolbar, then add documents to the first document pane and tool panels to the
 * bottom region, whose height comes from DockHeight. ShowReloadRequest opens the bar from any
 * thread. The bar's Reload and Cancel buttons close it again, and Reload also raises
 * ReloadRequest. DropDownButton adds an arrow image once it has a context menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Zalnovel.Docking.Layout;

namespace Zalnovel.Ide.Core
{
    public partial class DocumentPage
    {
        /// <summary>
        /// Raised after Reload is clicked, and the click's RoutedEventArgs is passed on as the
        /// event data.
        /// </summary>
        public event EventHandler<EventArgs> ReloadRequest;

        public DocumentPage()
        {
            InitializeComponent();
            ReloadRequestPanel.Height = new GridLength(0); // hidden at first
        }

        /// <summary>
        /// Collapses the template's overflow area and zeroes the main border margin. Each part is
        /// found by name, and the step is skipped when FindName returns null.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as ToolBar;

            var overflow = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflow != null)
            {
                overflow.Visibility = Visibility.Collapsed;
            }

            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// The image needs an absolute URI. Buttons are appended to MainTools in call order.
        /// </summary>
        public Button AddButton(string imageuri, string tooltip, RoutedEventHandler handler)
        {
            var button = new Button();
            button.Content = new Image() { Source = new BitmapImage(new Uri(imageuri)), Style = (Style)this.Resources["toolButtonImage"], Height = 16 };
            button.ToolTip = tooltip;
            button.Click += handler;
            MainTools.Items.Add(button);
            return button;
        }

        /// <summary>
        /// A new button normally has no ContextMenu yet, so UpdateStyle gives it a single icon. A
        /// caller that attaches a menu later must call UpdateStyle again to get the arrow layout.
        /// </summary>
        public DropDownButton AddDropDownButton(string imageuri, string tooltip, RoutedEventHandler handler)
        {
            var button = new DropDownButton();
            button.ImageUri = imageuri;
            button.ToolTip = tooltip;
            button.Click += handler;
            button.UpdateStyle();
            MainTools.Items.Add(button);
            return button;
        }

        public void AddSeparator()
        {
            MainTools.Items.Add(new Separator());
        }

        public void AddDocument(LayoutDocument page)
        {
            // Only the first LayoutDocumentPane in the tree is used. With none, the document is
            // not added.
            var firstDocGroup = dockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (firstDocGroup != null)
            {
                firstDocGroup.Children.Add(page);
                var index = firstDocGroup.IndexOf(page);
                if (index != -1)
                    firstDocGroup.SelectedContentIndex = index;
                // Tab headers show only when two or more documents share the pane.
                firstDocGroup.ShowHeader = firstDocGroup.Children.Count > 1;
            }
        }

        /// <summary>
        /// Read by AddPanel and AddCallstackPanel, so it should be assigned before they run.
        /// </summary>
        GridLength dockHeight;
        public GridLength DockHeight { get => dockHeight; set => dockHeight = value; }

        public void RemoveDocument(LayoutDocument page)
        {
            var firstDocGroup = dockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (firstDocGroup != null)
            {
                firstDocGroup.Children.Remove(page);
                firstDocGroup.ShowHeader = firstDocGroup.Children.Count > 1;
            }
        }

        public static void ShowDocument(LayoutDocument page)
        {
            page.IsSelected = true;
        }

        public void AddPanel(LayoutAnchorable page)
        {
            // Both panel methods resize the shared BottomRegion, so the DockHeight at the last
            // call wins.
            BottomPanels.Children.Add(page);
            page.FixHeight = this.DockHeight;
            BottomRegion.DockHeight = DockHeight; // this can only be done on existing layout group
        }

        public void AddCallstackPanel(LayoutAnchorable page)
        {
            BottomPanelsRight.Children.Add(page);
            page.FixHeight = this.DockHeight;
            BottomRegion.DockHeight = DockHeight; // this can only be done on existing layout group
        }


        public void ShowReloadRequest()
        {
            // Dispatcher.Invoke waits for the UI thread, so the 26-pixel row is open when a
            // background caller returns.
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(new Action(ShowReloadRequest));
            else
                ReloadRequestPanel.Height = new GridLength(26);
        }

        private void ReloadClick(object sender, RoutedEventArgs e)
        {
            // The bar is collapsed before handlers run, so a handler that calls ShowReloadRequest
            // leaves it visible.
            ReloadRequestPanel.Height = new GridLength(0);
            if (ReloadRequest != null)
                ReloadRequest(this, e);
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            ReloadRequestPanel.Height = new GridLength(0);
        }

        private void DockManager_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }

    public class DropDownButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// Set once the icon-plus-arrow layout exists. Later calls made while a menu is present
        /// keep that content instead of rebuilding it.
        /// </summary>
        bool FDropDownLayout;
        string imageuri;

        public string ImageUri { get => imageuri; set => imageuri = value; }

        public void UpdateStyle()
        {
            Style = (System.Windows.Style)this.FindResource(System.Windows.Controls.ToolBar.ButtonStyleKey);
            if (ContextMenu != null)
            {
                if (!FDropDownLayout)
                {
                    FDropDownLayout = true;
                    var stackPanel = new StackPanel();
                    stackPanel.Orientation = Orientation.Horizontal;
                    Content = stackPanel;

                    // new Uri(string) throws on null or relative input, so ImageUri must be
                    // absolute by now.
                    var image = new Image() { Source = new BitmapImage(new Uri(ImageUri)), Style = (Style)this.Resources["toolButtonImage"], Height = 16 };
                    stackPanel.Children.Add(image);

                    var image2 = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Core;component/dropdown.png")), Style = (Style)this.Resources["toolButtonImage"], Height = 16, HorizontalAlignment = HorizontalAlignment.Center };
                    stackPanel.Children.Add(image2);

                    // 32 pixels fits the two 16-pixel images side by side.
                    Width = 32;
                    Content = stackPanel;
                }
            }
            else
            {
                // Without a menu, the content is the single icon, like buttons from AddButton.
                Content = new Image() { Source = new BitmapImage(new Uri(ImageUri)), Style = (Style)this.Resources["toolButtonImage"], Height = 16 };
            }
        }
    }
}
