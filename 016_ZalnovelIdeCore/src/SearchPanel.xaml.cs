/*
 * A search box that runs the search strategy over the linked container's items whenever the text
 * or the exact-match toggle changes. It selects the first hit, and the Prev and Next buttons step
 * through the rest. The list of hits and the current index are kept between calls. The criteria
 * text turns red when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Zalnovel.Ide.Core
{
	/// <summary>
	/// Логика взаимодействия для SearchPanel.xaml
	/// </summary>
	public partial class SearchPanel : UserControl
	{

		public SearchPanel()
		{
			InitializeComponent();
			// Created here so that the LinkedContainer setter can pass the container on to it. A
			// strategy assigned later does not receive the current container.
			SearchStrategy = new BaseSearchStrategy();
		}

		private ISearchableContainer FLinkedContainer;

		public ISearchableContainer LinkedContainer {
			get { return FLinkedContainer; }
			set
			{
				FLinkedContainer = value;
				SearchStrategy.LinkedContainer = value;
			}
		}


		private List<object> FNodeSelection;
		private int FSelectionIndex;

		public ISearchStrategy SearchStrategy { get; set; }

		public string SearchText
		{
			get { return edCriteria.Text; }
			set { edCriteria.Text = value; }
		}

		/// <summary>
		/// Shows or hides the exact-match toggle.
		/// </summary>
		public Visibility IsViewExactMatch
		{
			get { return btExactMatch.Visibility; }
			set { btExactMatch.Visibility = value; }
		}

		private void EdCriteria_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			OnTextChanged();
		}

		private void BtPrev_OnClick(object sender, RoutedEventArgs e)
		{
			SearchPrev();
		}

		private void BtNext_OnClick(object sender, RoutedEventArgs e)
		{
			SearchNext();
		}

		private void SearchNext()
		{
			// The index moves before the bounds check. With 3 hits at index 1, Next selects hit 2
			// and Next stays enabled, because 2 < 3. A second press moves to 3, selects nothing,
			// and disables Next.
			FSelectionIndex++;
			btPrev.IsEnabled = true;
			if (FNodeSelection != null && FSelectionIndex < FNodeSelection.Count)
			{
			  LinkedContainer.Select(FNodeSelection[FSelectionIndex]);
			}
			btPrev.IsEnabled = FNodeSelection != null && FSelectionIndex > 0;
			btNext.IsEnabled = FNodeSelection != null && FSelectionIndex < FNodeSelection.Count;
		}

		private void SearchPrev()
		{
			FSelectionIndex--;
			// Only the upper bound is checked, so this relies on Prev being disabled at index 0.
			if (FNodeSelection != null && FSelectionIndex < FNodeSelection.Count)
			{
				LinkedContainer.Select(FNodeSelection[FSelectionIndex]);
			}
			btPrev.IsEnabled = FNodeSelection != null && FSelectionIndex > 0;
			btNext.IsEnabled = FNodeSelection != null && FSelectionIndex < FNodeSelection.Count;
		}

		private void BtExactMatch_OnChecked(object sender, RoutedEventArgs e)
		{
			OnTextChanged();
		}

		private void BtExactMatch_OnUnchecked(object sender, RoutedEventArgs e)
		{
			OnTextChanged();
		}

		private void OnTextChanged()
		{
			var searchText = edCriteria.Text;
			// An indeterminate toggle (null) counts as a non-exact search.
			FNodeSelection = SearchStrategy.Find(LinkedContainer.Items, searchText, btExactMatch.IsChecked ?? false);
			if (FNodeSelection != null && FNodeSelection.Count > 0)
			{
				FSelectionIndex = 0;
				LinkedContainer.Select(FNodeSelection[FSelectionIndex]);
				edCriteria.Foreground = System.Windows.SystemColors.ControlTextBrush;
			}
			else edCriteria.Foreground = System.Windows.Media.Brushes.Red;
			// With no hits the index keeps its previous value, and the buttons are computed from
			// that value.
			btPrev.IsEnabled = FNodeSelection != null && FSelectionIndex > 0;
			btNext.IsEnabled = FNodeSelection != null && FSelectionIndex < FNodeSelection.Count;
		}
	}
}
