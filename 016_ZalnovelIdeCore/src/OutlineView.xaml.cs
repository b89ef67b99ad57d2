/*
 * Shows a tree outline of the document with a Markers section. Markers and regions are registered
 * under it at line and column positions. Double-clicking a node passes its position to the
 * connected handler. Calls made from other threads are run on the UI thread through the
 * Dispatcher. The view also serves as the searchable container for its search panel, which matches
 * nodes by their header text and selects them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Zalnovel.Ide;

namespace Zalnovel.Ide.Core
{
	/// <summary>
	/// Логика взаимодействия для OutlineView.xaml
	/// </summary>
	public partial class OutlineView : UserControl, IIdeObserver, ISearchableContainer
	{
		private IIdeObserverHandler FHandler;
		/// <summary>
		/// Set only by Reset, so markers and regions can be registered only after Connect has run.
		/// </summary>
		private TreeViewItem FMarkers;

		public OutlineView()
		{
			InitializeComponent();
			pnSearch.LinkedContainer = this;
		}

		public void Connect(IIdeObserverHandler handler)
		{
			FHandler = handler;
			Reset();
		}

		public void Reset()
		{
			if (Dispatcher.CheckAccess())
			{
				trOutline.Items.Clear();
				FMarkers = AddSection(0, 0, "pack://application:,,,/Zalnovel.Ide.Core;component/markers.png", "Маркеры");
				FMarkers.IsExpanded = true;
			}
			else
			{
				// Invoke blocks until Reset has finished on the UI thread.
				Dispatcher.Invoke(new Action(Reset));
			}
		}

		public TreeViewItem AddSection(int line, int column, string icon, string text)
		{
			return AddSection(trOutline.Items, line, column, icon, text);
		}

		public ItemCollection Nodes
		{
			get { return trOutline.Items; }
		}

		public TreeViewItem AddSection(IList parent, int line, int column, string icon, string text)
		{
			if (Dispatcher.CheckAccess())
			{
				var node = new TreeViewItem();
				var sp = new StackPanel();
				sp.Orientation = Orientation.Horizontal;
				var img = new Image();
				img.Source = new BitmapImage(new Uri(icon));
				img.Height = 16;
				sp.Children.Add(img);
				var txt = new TextBlock();
				txt.Text = text;
				sp.Children.Add(txt);
				node.Header = sp;
				// The (line, column) pair read back by the double-click handler to locate the
				// position.
				node.Tag = new Tuple<int, int>(line, column);
				parent.Add(node);
				return node;
			}
			else
			{
				// Runs synchronously on the UI thread and hands the created node back to the
				// calling thread.
				return Dispatcher.Invoke((Func<TreeViewItem>)(() => AddSection(parent, line, column, icon, text)));
			}
		}

		public void RegisterMarker(int line, int column, string message)
		{
			if (Dispatcher.CheckAccess())
			{
				AddSection(FMarkers.Items, line, column, "pack://application:,,,/Zalnovel.Ide.Core;component/marker.png", message);
			}
			else
			{
				Dispatcher.Invoke(() => AddSection(FMarkers.Items, line, column, "pack://application:,,,/Zalnovel.Ide.Core;component/marker.png", message));
			}
		}

		public void RegisterRegion(int line, int column, string message)
		{
			if (Dispatcher.CheckAccess())
			{
				// Same as a marker but with the user-marker icon, still under the Markers section.
				AddSection(FMarkers.Items, line, column, "pack://application:,,,/Zalnovel.Ide.Core;component/usermarker.png", message);
			}
			else
			{
				Dispatcher.Invoke(() => AddSection(FMarkers.Items, line, column, "pack://application:,,,/Zalnovel.Ide.Core;component/usermarker.png", message));
			}
		}

		private void TrOutline_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var node = trOutline.SelectedItem as TreeViewItem;
			if (node != null)
			{
				var tag = node.Tag as Tuple<int, int>;
				if (tag != null)
				{
					FHandler.Locate(tag.Item1, tag.Item2);
				}
			}
		}

		public static bool Match(
			string item,
			bool isExact,
			string pattern)
		{
			// Exact mode is a case-sensitive prefix test, so "Chapter" matches "Chapter 2".
			if (isExact) return item == pattern || item.StartsWith(pattern);
			else
			{
				if (string.IsNullOrEmpty(item)) return false;
				// Non-exact mode looks only for the last dot-separated segment: "a.Intro" matches
				// "The Intro part".
				var lst = pattern.Split('.');
				if (lst.Length > 0)
				{
					return item.Contains(lst[lst.Length - 1]);
				}
				return item.Contains(pattern);
			}
		}

		public bool Match(TreeViewItem item,
			bool isExact,
			string pattern)
		{
			// Assumes the header is the StackPanel built by AddSection; any other header type
			// throws at the cast.
			var tb = ((StackPanel)item.Header).Children.OfType<TextBlock>().FirstOrDefault();
			if (tb == null) return false;
			var v = tb.Text;
			if (v != null)
				return Match(v, isExact, pattern);
			return this.Match(item.Header, isExact, pattern);
		}

		public bool Match(
			object item,
			bool isExact,
			string pattern)
		{
			var i = item as TreeViewItem;
			if (i != null)
				return Match(i, isExact, pattern);
			return false;
		}

		public void Select(object item)
		{
			var i = item as TreeViewItem;
			if (i != null)
			{
				// Selecting the node and scrolling it into view is how the search panel shows each
				// hit.
				i.IsSelected = true;
				i.BringIntoView();
			}
		}

		public ItemCollection Items
		{
			get { return trOutline.Items; }
		}
	}
}
