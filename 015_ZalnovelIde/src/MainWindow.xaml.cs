/*
 * The main IDE window hosts the docking layout, starting with a start page document and an IDE log
 * document, and exposes it to the rest of the IDE through internal methods. Top-level menus are
 * indexed by fixed names so other code can add items to them. Tool panels are tagged with
 * perspectives, and checkable menu items decide which panels stay visible. Status and progress
 * setters can be called from any thread because they forward themselves to the UI dispatcher. File
 * commands act on the editor stored in the Tag of the selected document in the first document
 * pane.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Zalnovel.Diagnostics;
using Zalnovel.Dialogs;
using Zalnovel.Docking.Layout;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using Zalnovel.Ide.Core;
using Zalnovel.Metro.Controls;
using Image = System.Windows.Controls.Image;

namespace Zalnovel.Ide
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Serves both as LoggingStream and as the content of the IDE log document.
        /// </summary>
        readonly OutputLogPanel FLogger = new OutputLogPanel();
        /// <summary>
        /// Keys are only the names registered in the constructor; QueryNamedMenuItem returns null
        /// for any other name.
        /// </summary>
        readonly Dictionary<string, MenuItem> FMenuIndex = new Dictionary<string, MenuItem>();
        /// <summary>
        /// Each panel added with perspectives; UpdatePerspectiveLayout recomputes visibility for
        /// all of them.
        /// </summary>
        readonly List<PanelInfo> FPanels = new List<PanelInfo>();
        /// <summary>
        /// Every perspective name seen so far; each gets exactly one menu item.
        /// </summary>
        readonly HashSet<string> FPerspectives = new HashSet<string>();
        /// <summary>
        /// Subset of FPerspectives whose menu items are checked; a new perspective starts here
        /// because its item is created checked.
        /// </summary>
        readonly HashSet<string> FActivatedPerspectives = new HashSet<string>();
        readonly StartPage FStartPage = new StartPage();
        readonly LayoutDocument FStartPageDoc = new LayoutDocument();
        readonly LayoutDocument FIdeLogDoc = new LayoutDocument();

        public MainWindow()
        {
            // The menu fields used below exist only after InitializeComponent has run.
            InitializeComponent();
            FMenuIndex.Add("File", miFile);
            FMenuIndex.Add("Create", miCreate);
            FMenuIndex.Add("Open", miOpen);
            FMenuIndex.Add("Download", miDownload);
            FMenuIndex.Add("Tools", miTools);
            FMenuIndex.Add("Service", miService);
            FMenuIndex.Add("Help", miHelp);

            FStartPageDoc.Title = "Стартовая страница";
            FStartPageDoc.Content = FStartPage;
            // AddDocument selects each page it adds, so after the log document is added below it
            // is the selected tab, not the start page.
            AddDocument(FStartPageDoc);

            FIdeLogDoc.Content = FLogger;
            FIdeLogDoc.Title = "Протокол работы среды";
            AddDocument(FIdeLogDoc);
        }

        internal void SetController(IIdeController controller)
        {
            BgActions.SetController(controller);
        }

        internal void ShowStartPage()
        {
            ShowToUser(FStartPageDoc);
        }

        /// <summary>
        /// Adds the page to the first document pane found and selects it; if the layout has no
        /// document pane the page is not added at all.
        /// </summary>
        internal void AddDocument(LayoutDocument page)
        {
            var pane = dockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (pane != null)
            {
                pane.Children.Add(page);
                var index = pane.IndexOf(page);
                if (index != -1) pane.SelectedContentIndex = index;
            }
        }

        public ILoggingStream LoggingStream => FLogger;

        internal MenuItem QueryNamedMenuItem(string name)
        {
            MenuItem result;
            if (FMenuIndex.TryGetValue(name, out result))
                return result;
            return null;
        }

        /// <summary>
        /// Selection is done through the document itself, so no pane lookup is needed.
        /// </summary>
        internal static void ShowToUser(LayoutDocument doc)
        {
            doc.IsSelected = true;
        }

        /// <summary>
        /// When called off the UI thread, Dispatcher.Invoke reruns this same method on the UI
        /// thread and the caller blocks until it finishes; the other status and progress methods
        /// below use the same pattern.
        /// </summary>
        internal void SetStatusText(string s)
        {
            if (Dispatcher.CheckAccess())
            {
                IdeStatus.Text = s;
            }
            else
            {
                Dispatcher.Invoke(new Action<string>(SetStatusText), s);
            }
        }

        internal void HideMainProgress()
        {
            if (Dispatcher.CheckAccess())
            {
                IdeMainProgress.Visibility = Visibility.Collapsed;
            }
            else
            {
                Dispatcher.Invoke(new Action(HideMainProgress));
            }
        }

        /// <summary>
        /// Resets the bar for a new run: with max 10, a later SetMainProgress(5) shows it half
        /// full.
        /// </summary>
        internal void ShowMainProgress(int max)
        {
            if (Dispatcher.CheckAccess())
            {
                IdeMainProgress.Visibility = Visibility.Visible;
                IdeMainProgress.Value = 0;
                IdeMainProgress.Maximum = max;
            }
            else
            {
                Dispatcher.Invoke(new Action<int>(ShowMainProgress), max);
            }
        }

        internal void SetMainProgress(int value)
        {
            if (Dispatcher.CheckAccess())
            {
                IdeMainProgress.Value = value;
            }
            else
            {
                Dispatcher.Invoke(new Action<int>(SetMainProgress), value);
            }
        }

        private void Exit_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void About_OnClick(object sender, RoutedEventArgs e)
        {
            // The core entry comes first, followed by one entry per plugin in the order Plugins
            // yields them.
            var ab = new AboutBox();
            ab.AddProductInfo("IDE CORE", "® Петров П.П., 1998-2016", BuildInfo.BuildId);
            foreach (var plugin in CompositeApplication.Instance.Plugins)
            {
                ab.AddProductInfo(plugin.Name, plugin.Copyright, plugin.Version);
            }
            ab.ShowDialog();
        }

        internal void AddBackgroundAction(IBackgroundAction action)
        {
            if (Dispatcher.CheckAccess())
                BgActions.Add(action);
            else
                Dispatcher.Invoke(new Action<IBackgroundAction>(AddBackgroundAction), action);
        }

        /// <summary>
        /// Records the panel with its perspectives, registers any new perspective names, then docks
        /// the panel.
        /// </summary>
        internal void AddPanel(string[] perspectives, LayoutAnchorable doc, bool bUp)
        {
            FPanels.Add(new PanelInfo(doc, perspectives));
            UpdatePerspectiveList(perspectives);
            AddPanel(doc, bUp);
        }

        private void UpdatePerspectiveList(string[] perspectives)
        {
            foreach (var perspective in perspectives)
            {
                UpdatePerspectiveList(perspective);
            }
        }

        /// <summary>
        /// Duplicate names are ignored, so repeated registration adds no second menu item.
        /// </summary>
        private void UpdatePerspectiveList(string s)
        {
            if (!FPerspectives.Contains(s))
            {
                FPerspectives.Add(s);
                FActivatedPerspectives.Add(s);
                // The item is created checked, but item_Checked does not run for that, so the name
                // is added to FActivatedPerspectives above by hand.
                CreateMenuItem(miPerspective.Items, s, "checked");
            }
        }

        /// <summary>
        /// IsChecked is set before the handlers are attached, so creation fires neither handler.
        /// The icon name selects a png resource in the Zalnovel.Ide.Core assembly.
        /// </summary>
        void CreateMenuItem(ItemCollection parent, string name, string icon)
        {
            var mnu = new MenuItem();
            mnu.Header = name;
            mnu.IsCheckable = true;
            mnu.IsChecked = true;
            mnu.Checked += item_Checked;
            mnu.Unchecked += item_Unchecked;
            mnu.Icon = new Image
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Core;component/" + icon + ".png")),
                Height = 16
            };

            parent.Add(mnu);
        }

        private void item_Unchecked(object sender, RoutedEventArgs e)
        {   
            var mnu = sender as MenuItem;

            if (mnu != null)
            {
                mnu.Icon = new Image
                {
                    Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Core;component/unchecked.png")),
                    Height = 16
                };
  
                // The Header holds the perspective name given to CreateMenuItem, so it serves as
                // the set key.
                FActivatedPerspectives.Remove(mnu.Header.ToString());
      
                UpdatePerspectiveLayout();
            }
        }

        /// <summary>
        /// Each panel's visibility is replaced by the result of its Filter on the currently active
        /// perspective set.
        /// </summary>
        private void UpdatePerspectiveLayout()
        {
            foreach (PanelInfo pi in FPanels)
            {
                pi.Document.IsVisible = pi.Filter(FActivatedPerspectives);
            }
        }

        private void item_Checked(object sender, RoutedEventArgs e)
        {
            var mnu = sender as MenuItem;

            if (mnu != null)
            {
                mnu.Icon = new Image
                {
                    Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Core;component/checked.png")),
                    Height = 16
                };

                FActivatedPerspectives.Add(mnu.Header.ToString());
                UpdatePerspectiveLayout();
            }
        }

        /// <summary>
        /// bUp true docks into the upper-left tool group, false into the lower one.
        /// </summary>
        internal void AddPanel(LayoutAnchorable doc, bool bUp)
        {
            if (bUp)
                ToolsLeftUp.Children.Add(doc);
            else
                ToolsLeftBottom.Children.Add(doc);
        }

        /// <summary>
        /// Selects doc by its index in the first document pane; unlike AddDocument it does not add
        /// the document.
        /// </summary>
        internal void ShowDocument(LayoutDocument doc)
        {
            var pane = dockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (pane != null)
            {
                pane.SelectedContentIndex = pane.IndexOf(doc);
            }
        }

        internal void AddCommand(IPluginCommand command)
        {
            FStartPage.AddCommand(command);
        }

        internal void SetChangesLog(List<ChangeLogItem> log)
        {
            FStartPage.SetChangesLog(log);
        }

        internal void AddStartPageSplash(string uri)
        {
            FStartPage.AddPluginAdvertisment(uri);
        }

        /// <summary>
        /// Clears first, so repeated loads do not pile up duplicates; items keep the order of
        /// item.Files.
        /// </summary>
        internal void LoadRecentFileList(MostRecentFileListController item)
        {
            FStartPage.ClearRecentFileList();
            foreach (var file in item.Files)
                FStartPage.AddRecentFileListItem(file);
        }

        /// <summary>
        /// Every time a document page holding an editor becomes active, that editor is connected to
        /// the shared observer and validated again.
        /// </summary>
        private void dockManager_ActiveContentChanged(object sender, EventArgs e)
        {
            var dp = dockManager.ActiveContent as DocumentPage;
            if (dp != null)
            {
                var ed = dp.Tag as IIdeEditor;
                if (ed != null)
                {
                    ed.ConnectObserver(CompositeApplication.Instance.Observer);
                    ed.Validate(true);
                }
            }
        }

        /// <summary>
        /// When the application reports it cannot close cleanly, the user is asked, with No as the
        /// default; answering No cancels closing, while Yes lets the window close.
        /// </summary>
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!CompositeApplication.Instance.CanClose())
            {
                if (System.Windows.MessageBox.Show
                    (
                        this,
                        "У вас есть несохраненные результаты. Закрыть среду несмотря на это?",
                        "Подтверждение закрытия среды",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.No
                        ) == MessageBoxResult.No
                    )
                {
                    e.Cancel = true;
                }
            }
        }

        internal void ShowBackgroundActionsPanel()
        {
            BgActions.ShowLogDocument();
        }

        internal void AddAction(IBackgroundAction action, ILoggingStream stream)
        {
            BgActions.Register(action, stream);
        }

        /// <summary>
        /// Null when there is no document pane or when the selected content is not a
        /// LayoutDocument.
        /// </summary>
        private LayoutDocument SelectedDocument
        {
            get
            {
                var pane = dockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
                if (pane != null)
                    return pane.SelectedContent as LayoutDocument;
                return null;
            }
        }

        private IIdeEditor SelectedEditor
        {
            get
            {
                var layout = SelectedDocument;
                return layout?.Tag as IIdeEditor;
            }
        }

        /// <summary>
        /// Lazy iterator: the first pane is looked up again on each enumeration, and only documents
        /// whose Tag is an editor are yielded.
        /// </summary>
        public IEnumerable<IIdeEditor> Editors
        {
            get
            {
                var pane = dockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
                if (pane != null)
                {
                    foreach (var child in pane.Children)
                    {
                        var doc = child as LayoutDocument;
                        if (doc != null)
                        {
                            var editor = doc.Tag as IIdeEditor;
                            if (editor != null)
                                yield return editor;
                        }
                    }
                }
            }
        }

        private void SaveDocument(object sender, RoutedEventArgs e)
        {
            var se = SelectedEditor;
            if (se != null)
            {
                se.Save();
            }
        }

        private void CloseDocument(object sender, RoutedEventArgs e)
        {
            var se = SelectedEditor;
            if (se != null)
            {
                se.Close();
            }
        }

        /// <summary>
        /// Editors are collected into a list before any is closed, so closing, which may remove
        /// documents from pane.Children, does not change the collection while it is enumerated.
        /// </summary>
        private void CloseAllDocuments(object sender, RoutedEventArgs e)
        {
            var pane = dockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (pane != null)
            {
                var toclose = new List<IIdeEditor>();
                foreach (var child in pane.Children)
                {
                    var doc = child as LayoutDocument;
                    if (doc != null)
                    {
                        var editor = doc.Tag as IIdeEditor;
                        if (editor != null)
                        {
                            toclose.Add(editor);
                        }
                    }
                }
                Close(toclose);
            }
        }

        private static void Close(IEnumerable<IIdeEditor> toclose)
        {
            foreach (var close in toclose)
                close.Close();
        }

        /// <summary>
        /// With nothing selected this closes everything; otherwise every editor except the one in
        /// the selected document is collected, then closed.
        /// </summary>
        private void CloseAllOtherDocuments(object sender, RoutedEventArgs e)
        {
            var doc = SelectedDocument;
            if (doc == null)
            {
                CloseAllDocuments(sender, e);
            }
            else
            {
                var pane = dockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
                if (pane != null)
                {
                    var toclose = new List<IIdeEditor>();
                    foreach (var child in pane.Children)
                    {
                        var curDoc = child as LayoutDocument;
                        if (curDoc != null && !Equals(curDoc, doc))
                        {
                            var editor = curDoc.Tag as IIdeEditor;
                            if (editor != null)
                                toclose.Add(editor);
                        }
                    }
                    Close(toclose);
                }
            }
        }

        /// <summary>
        /// Opens the folder that contains the file through the shell; editors with no file name are
        /// skipped.
        /// </summary>
        private void BrowseDocumentClick(object sender, RoutedEventArgs e)
        {
            var se = SelectedEditor;
            if (se != null && !string.IsNullOrEmpty(se.FileName))
            {
                Process.Start(Path.GetDirectoryName(se.FileName));
            }
        }

        /// <summary>
        /// Copies the full file name of the selected editor, not its folder.
        /// </summary>
        private void CopyDocumentPathClick(object sender, RoutedEventArgs e)
        {
            var se = SelectedEditor;
            if (se != null)
            {
                Clipboard.SetText(se.FileName);
            }
        }
    }
}
