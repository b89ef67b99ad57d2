/*
 * Fills the start page from outside. Each plug-in command becomes a button showing a 16-pixel icon
 * and the command's name, and clicking it runs the command. Advertisment URIs become images, and
 * the change log is bound as the list's source. A caller rebuilds the recent files by clearing the
 * list and adding each IRecentFile, and a double-click asks the application to reopen the selected
 * one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide
{
    /// <summary>
    /// The first page of the IDE: plug-in commands and advertisments, the recent documents and the
    /// changes log of every plug-in.
    /// </summary>
    public partial class StartPage : UserControl
    {
        public StartPage()
        {
            InitializeComponent();
        }

        public void AddCommand(IPluginCommand command)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            // command.Icon must be an absolute URI, because the Uri constructor throws
            // UriFormatException on a relative string.
            panel.Children.Add(new Image { Source = new BitmapImage(new Uri(command.Icon)), Height = 16, Margin = new System.Windows.Thickness(0, 0, 4, 0) });
            panel.Children.Add(new TextBlock { Text = command.Name });
            var button = new Button { Content = panel, Margin = new System.Windows.Thickness(0, 0, 6, 6) };
            // The lambda captures this call's command, so each button runs its own command.
            button.Click += (s, e) => command.Run();
            pnCommands.Children.Add(button);
        }

        public void SetChangesLog(List<ChangeLogItem> log)
        {
            // The list is bound, not copied, and a List raises no change notifications, so later
            // edits to it are not shown until it is set again.
            lvChanges.ItemsSource = log;
        }

        public void AddPluginAdvertisment(string uri)
        {
            pnAdvertisments.Children.Add(new Image { Source = new BitmapImage(new Uri(uri)), Margin = new System.Windows.Thickness(0, 0, 6, 6) });
        }

        public void ClearRecentFileList()
        {
            lbRecentFiles.Items.Clear();
        }

        public void AddRecentFileListItem(IRecentFile file)
        {
            lbRecentFiles.Items.Add(file);
        }

        private void RecentFiles_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The items are the IRecentFile objects themselves, so the selection casts straight
            // back; with nothing selected the double-click does nothing.
            var file = lbRecentFiles.SelectedItem as IRecentFile;
            if (file != null)
                CompositeApplication.Instance.OpenRecentFile(file);
        }
    }
}
