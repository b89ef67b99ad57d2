/*
 * Builds one list entry per background action, with an icon, a presenter and a Stop or Delete
 * menu, and keeps that entry in step with the action. Add creates the action's page, keeps it as a
 * LayoutDocument, registers the action and starts it; Register alone lists an action with a given
 * log stream. Property changes and remove requests are posted to the dispatcher before they touch
 * the list. FController, set through SetController, is needed by Add when the page is not a
 * logging stream and whenever a log document is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide
{
    /// <summary>
    /// The background actions panel: one BackgroundActionPresenter per action, kept up to date from
    /// the action's property changes. Each action started here gets its page as a log document.
    /// </summary>
    public partial class BackgroundActionsList : UserControl
    {
        private IIdeController FController;
        /// <summary>
        /// Filled only by Add and emptied on removal, so actions passed only to Register have no
        /// document and double-clicking them does nothing.
        /// </summary>
        private readonly Dictionary<IBackgroundAction, LayoutDocument> FLogDocuments = new Dictionary<IBackgroundAction, LayoutDocument>();

        public BackgroundActionsList()
        {
            InitializeComponent();
        }

        public void SetController(IIdeController controller)
        {
            FController = controller;
        }

        /// <summary>
        /// The action's page is created before it starts, and the action logs to it.
        /// </summary>
        public void Add(IBackgroundAction action)
        {
            var page = action.CreateActionPage();
            FLogDocuments[action] = new LayoutDocument { Title = action.Name, Content = page };
            // A page that is itself a logging stream receives the action's log; otherwise the main
            // IDE log does.
            Register(action, page as ILoggingStream ?? FController.MainLoggingStream);
            if (action.AutoShowLog)
                ShowLogDocument(action);
            // Started last, so the stream is set and the entry is listed before the action runs.
            action.Start();
        }

        /// <summary>
        /// Lists an action that its owner starts itself, logging to the given stream.
        /// </summary>
        public void Register(IBackgroundAction action, ILoggingStream stream)
        {
            action.LoggingStream = stream;
            var presenter = new BackgroundActionPresenter();
            // action.Image must be an absolute URI; the Uri constructor throws on a relative one.
            var image = new Image { Source = new BitmapImage(new Uri(action.Image)), Height = 32, Margin = new Thickness(0, 0, 6, 0) };
            var item = new DockPanel { Tag = action };
            DockPanel.SetDock(image, Dock.Left);
            item.Children.Add(image);
            item.Children.Add(presenter);
            item.ContextMenu = new ContextMenu();
            item.ContextMenu.Items.Add(new MenuItem { Header = "Остановить", Command = action.StopCommand });
            var removable = action as BackgroundActionBase;
            if (removable != null)
                item.ContextMenu.Items.Add(new MenuItem { Header = "Удалить", Command = removable.DeleteCommand });
            // Filled once now; afterwards every PropertyChanged, whatever its property name,
            // refreshes all four fields.
            Update(action, presenter);
            var observable = action as INotifyPropertyChanged;
            if (observable != null)
                observable.PropertyChanged += (s, e) => Dispatcher.BeginInvoke(new Action(() => Update(action, presenter)));
            action.RequestRemove += a => Dispatcher.BeginInvoke(new Action(() =>
            {
                lbActions.Items.Remove(item);
                FLogDocuments.Remove(a);
            }));
            lbActions.Items.Add(item);
        }

        private static void Update(IBackgroundAction action, BackgroundActionPresenter presenter)
        {
            presenter.edTitle.Text = action.Name;
            presenter.prAction.Maximum = action.StagesCount;
            presenter.prAction.Value = action.Stage;
            presenter.edDetails.Text = action.Details;
        }

        /// <summary>
        /// Shows the log document of the selected action.
        /// </summary>
        public void ShowLogDocument()
        {
            var item = lbActions.SelectedItem as FrameworkElement;
            if (item != null)
                ShowLogDocument((IBackgroundAction)item.Tag);
        }

        private void ShowLogDocument(IBackgroundAction action)
        {
            LayoutDocument doc;
            if (!FLogDocuments.TryGetValue(action, out doc)) return;
            // A document without a Parent is not in the layout, which includes its first showing,
            // so it is added before being shown.
            if (doc.Parent == null)
                FController.AddDocument(doc);
            FController.ShowToUser(doc);
        }

        private void Actions_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowLogDocument();
        }
    }
}
