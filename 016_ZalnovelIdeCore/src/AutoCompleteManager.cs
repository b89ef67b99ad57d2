/*
 * Offers code completion for a FastColoredTextBox in two ways. One is a popup menu of snippets and
 * items added by callers. The other is TryToExpand, which replaces the word before the caret with
 * candidates from the function given to the constructor. The constructor loads icons, and their
 * load order sets the ImageIndex values that RebuildMenu and InsertBasicTypes use. InitMenu must
 * run before RebuildMenu has any effect and before ShowMenu. Clear disposes the menu and drops
 * OnUpdateMenu subscribers, so afterwards InitMenu must run again and handlers must subscribe
 * again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
	public class AutoCompleteManager
	{
		/// <summary>
		/// Raised by RebuildMenu with the snippet list before the list reaches the menu, so
		/// handlers can append items.
		/// </summary>
		public event Action<List<AutocompleteItem>> OnUpdateMenu;

		/// <summary>
		/// Cycle state for TryToExpand: the token last looked up, its candidates, and the position
		/// of the candidate last inserted.
		/// </summary>
		private int FLastAutocompleteIndex;
		private AutocompleteMenu FPopupMenu;

		private List<string> FLastAutocompleteSet = new List<string>();
		private string FLastToken = "";
		private readonly Func<string, List<string>> FUpdateAutoCompleteMenu;
		private readonly ImageList FImages = new ImageList();

		public AutoCompleteManager(Func<string, List<string>> update)
		{
			FUpdateAutoCompleteMenu = update;

			// Each successful add takes the next ImageIndex: snippet 0, number 1, string 2, bool
			// 3, set 4, vector 5, variant 6, and so on. A missing resource is skipped, which
			// shifts every later index.
			AddImageFromResources("snippet.png");
			AddImageFromResources("number.png");
			AddImageFromResources("string.png");
			AddImageFromResources("bool.png");
			AddImageFromResources("set.png");
			AddImageFromResources("vector.png");
			AddImageFromResources("variant.png");
			AddImageFromResources("add.png");
			AddImageFromResources("target.png");
			AddImageFromResources("message.png");
			AddImageFromResources("protocol.png");
			AddImageFromResources("enumitem.png");
			AddImageFromResources("solution.png");
			AddImageFromResources("true.png");
			AddImageFromResources("false.png");
			AddImageFromResources("constant.png");
			AddImageFromResources("section.png");
			AddImageFromResources("goal.png");
			AddImageFromResources("field.png");
			AddImageFromResources("variable.png");
			AddImageFromResources("procedure.png");
			AddImageFromResources("construction.png");
		}

		private void AddImageFromResources(string name)
		{
			// Resources are looked up under the Zalnovel.Ide.Core. prefix; a null stream means
			// there is no such resource.
			Stream image = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalnovel.Ide.Core."+name);
			if (image != null)
				FImages.Images.Add((Image)Bitmap.FromStream(image));
		}

		/// <summary>
		/// Returns false without editing when the selection spans lines or no candidate exists.
		/// Example: with line '  foo.ba' and the caret at 8, the token is 'foo', the text before
		/// the last dot, and columns 2 to 8 are replaced by a candidate for 'foo'. With line '  ab'
		/// and the caret at 4, the token is 'ab' and columns 2 to 4 are replaced.
		/// </summary>
		public bool TryToExpand(FastColoredTextBox fctb)
		{
			int LSelectedEnd = fctb.Selection.Bounds.IEndLine;
			if (fctb.Selection.Bounds.IStartLine != LSelectedEnd)
				return false;
			int LEndOffset = fctb.Selection.Bounds.IEndChar;

			int LStartIndex;
			string LToken = fctb.Lines[LSelectedEnd].Substring(0, LEndOffset);
			int LIndex = LToken.LastIndexOf('.');
			// A dot at column 0 counts as no dot.
			if (LIndex > 0)
			{
				LToken = LToken.Substring(0, LIndex);
				LStartIndex = LIndex-1;
			}
			else
				LStartIndex = LEndOffset-1;
			// Walks back to the last whitespace or control character. The scan runs to -1 when
			// the word begins the line, which keeps the first character inside the replaced range.
			while (LStartIndex >= 0 && LToken[LStartIndex] > ' ')
				LStartIndex--;
			LToken = LToken.Substring(LStartIndex+1).Trim();

			// A new token starts at the first candidate; an unchanged token moves to the next one
			// and wraps to the first.
			if (FLastToken != LToken)
			{
				FLastAutocompleteIndex = -1;
				FLastToken = LToken;
				FLastAutocompleteSet = FUpdateAutoCompleteMenu(LToken);
				if (FLastAutocompleteSet.Count == 0)
				{
					FLastToken = "";

					return false;
				}
			}

			FLastAutocompleteIndex++;
			if (FLastAutocompleteIndex >= FLastAutocompleteSet.Count)
				FLastAutocompleteIndex = 0;
			// True only when the set is empty for an unchanged token, for example after Clear;
			// resetting FLastToken makes the next call query again.
			if (FLastAutocompleteIndex >= FLastAutocompleteSet.Count)
			{
				FLastToken = "";
				FLastAutocompleteSet.Clear();
				return false;
			}

			// Replaces from just after the found start up to the caret. Position 0 of the line is
			// replaced when the word begins the line.
			fctb.Selection.Start = new Place(LStartIndex+1, LSelectedEnd);
			fctb.Selection.End = new Place(LEndOffset, LSelectedEnd);
			fctb.InsertText(FLastAutocompleteSet[FLastAutocompleteIndex]);
			return true;
		}

		internal void InitMenu(FastColoredTextBox fctb)
		{
			FPopupMenu = new AutocompleteMenu(fctb);
			FPopupMenu.MinFragmentLength = 1;
			FPopupMenu.Items.MaximumSize = new Size(600, 600);
			FPopupMenu.Items.Width = 600;
			FPopupMenu.Items.ImageList = FImages;
			// The characters that count as part of the typed fragment are word characters plus ? .
			// : = ! < >.
			FPopupMenu.SearchPattern = @"[?\w\.:=!<>]";
			FPopupMenu.AllowTabKey = true;
			FPopupMenu.AllowMerge = true;
		}

		internal void RebuildMenu(string[] snippets)
		{
			if (FPopupMenu == null)
				return;
			var LItems = new List<AutocompleteItem>();
			foreach (var LSnippet in snippets)
				LItems.Add(new SnippetAutocompleteItem(LSnippet){ImageIndex = 0});

			if (OnUpdateMenu != null)
				OnUpdateMenu(LItems);

			FPopupMenu.Items.SetAutocompleteItems(LItems);
		}

		public static void InsertBasicTypes(List<AutocompleteItem> items)
		{
			items.Add(new AutocompleteItem("int", 1));
			items.Add(new AutocompleteItem("byte", 1));
			items.Add(new AutocompleteItem("string", 2));
			items.Add(new AutocompleteItem("bool", 3));
			items.Add(new AutocompleteItem("vector", 5));
			items.Add(new AutocompleteItem("set", 4));
			items.Add(new AutocompleteItem("vector<byte>", 5));
			items.Add(new AutocompleteItem("vector<string>", 5));
			items.Add(new AutocompleteItem("set<string>", 4));
			items.Add(new AutocompleteItem("vector<variant>", 5));
			items.Add(new AutocompleteItem("uint", 1));
			items.Add(new AutocompleteItem("variant", 6));
		}

		internal void ShowMenu()
		{
			// Throws if InitMenu has not run, or if Clear has run since, because FPopupMenu is
			// then null.
			FPopupMenu.Show(true);
		}

		internal void Clear()
		{
			FLastAutocompleteSet.Clear();
			if (FPopupMenu != null)
			{
				FPopupMenu.Clear();
				FPopupMenu.Dispose();
				FPopupMenu = null;
			}

			OnUpdateMenu = null;
		}

		public void LockEvents()
		{
			if (FPopupMenu != null)
				FPopupMenu.BlockSelectionChanged = true;
		}

		public void UnlockEvents()
		{
			if (FPopupMenu != null)
				FPopupMenu.BlockSelectionChanged = false;
		}
	}
}
