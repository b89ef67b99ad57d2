/*
 * Hosts a FastColoredTextBox in a WPF WindowsFormsHost and builds an editor around it for an
 * indented, semicolon-commented key/value text. Every text change restyles the changed range, and
 * after a 600 ms pause folding markers are rebuilt from indentation. A forced Validate parses all
 * lines with MetaTextParser and passes the tree to the overridable ValidateDocument. Overrides
 * report back through RegisterMessage, which colours ranges and stores quick fixes per line in
 * FFixes; clicking such a marker opens those fixes. Language-specific behaviour lives in virtual
 * hooks (HandleUserCommand, UpdateStyle, OnGoToDefinition, UpdateAutoCompleteSet) that do nothing
 * here. Most editing helpers work by moving the shared editor selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms.Integration;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Resources;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Docking.Layout;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

using Action = System.Action;
using Application = System.Windows.Application;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.Forms.MessageBox;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using Control = System.Windows.Forms.Control;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using MouseEventHandler = System.Windows.Forms.MouseEventHandler;
using ToolStripItem = System.Windows.Forms.ToolStripItem;
using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;
using DataFormats = System.Windows.Forms.DataFormats;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Thread = System.Threading.Thread;
using Exception = System.Exception;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Zalnovel.Ide.Core
{
  /// <summary>
  /// Base editor view. Subclasses supply language rules through the protected virtual hooks and use
  /// the protected helpers below to read and edit the text.
  /// </summary>
  public class TextEditorBase : WindowsFormsHost, IIdeEditorView, IMetaTextLoggingStream, IIdeObserverHandler, ITextDocumentController
  {
    /// <summary>
    /// FMenu is the right-click menu and is filled once in the constructor. FQuickFixMenu is
    /// cleared and rebuilt on every quick-fix marker click.
    /// </summary>
    readonly ContextMenuStrip
      FMenu = new ContextMenuStrip(),
      FQuickFixMenu = new ContextMenuStrip();

    readonly FastColoredTextBox
      FEditor = new FastColoredTextBox();

    /// <summary>
    /// Created with UpdateAutoCompleteSet as its callback. It is attached to the editor only when
    /// InitializeAutocomplete runs.
    /// </summary>
    private readonly AutoCompleteManager FManager;

    /// <summary>
    /// Kept so the autocomplete menu can be rebuilt after each forced validation. It stays null
    /// until InitializeAutocomplete is called.
    /// </summary>
    private string[] FSnippets;

    /// <summary>
    /// Whole-word pattern from the last double-click. It is null when that double-click produced no
    /// single-line word.
    /// </summary>
    Regex FSelection;

    /// <summary>
    /// TextVersion recorded at the end of the last successful forced validation. It starts at -1,
    /// and SaveToFile sets it back to -1, so ValidationNeeded compares against that marker.
    /// </summary>
    int FLastValidatedTextVersion = -1;

    /// <summary>
    /// Log from the last Validate(log, ...) call, reused by Validate(bool) and FindCodeClones. It
    /// stays null until a log is passed explicitly.
    /// </summary>
    IMetaTextLoggingStream FStream;

    /// <summary>
    /// Set only for the duration of Validate(bool) and FindCodeClones respectively, so
    /// ValidateDocument overrides can tell which entry point started the run.
    /// </summary>
    protected bool
      IsAiValidation = false,
      FFindCodeClones = false;

    /// <summary>
    /// Quick fixes keyed by zero-based line index. Cleared at the start of each forced validation
    /// and filled by RegisterQuickFix.
    /// </summary>
    protected readonly Dictionary<int, List<IQuickFixAction>>
      FFixes = new Dictionary<int, List<IQuickFixAction>>();

    /// <summary>
    /// The word range currently drawn with the hyperlink style while left Ctrl is held, or null
    /// when nothing is highlighted.
    /// </summary>
    private Range FHighlighted = null;

    private IIdeObserver
      FObserver;
    /// <summary>
    /// Set by Ctrl+K to start a two-step chord such as Ctrl+K, Ctrl+C. It is cleared in
    /// fctb_KeyDown by most later keys.
    /// </summary>
    private bool FSmartCommandMode;

    public TextEditorBase()
    {
      // Hosts the WinForms editor inside this WPF element.
      Child = FEditor;

      FEditor.AddStyle(Styles.SelectionStyle);
      // Same prefix that the comment and uncomment commands and the Ctrl+K chords insert and
      // remove.
      FEditor.CommentPrefix = ";";
      FEditor.TabLength = 2;
      // Indentation is not applied while typing until a subclass calls EnableAutoIndent.
      // OnAutoIndentNeeded computes the indent for DoAutoIndent.
      FEditor.AutoIndent = false;
      FEditor.AutoIndentNeeded += OnAutoIndentNeeded;
      FEditor.ShowFoldingLines = true;
      FEditor.AutoIndentExistingLines = false;
      // TextChangedDelayed fires 600 ms after the last change. That is when folding is recomputed
      // and modification listeners get true.
      FEditor.DelayedTextChangedInterval = 600;
      FEditor.TextChangedDelayed += FEditor_TextChangedDelayed;
      FEditor.MouseDoubleClick += FEditor_MouseDoubleClick;
      FEditor.MouseMove += FEditor_MouseMove;
      FEditor.MouseDown += FEditor_MouseDown;
      FEditor.ModificationStateChanged += FEditor_ModificationStateChanged;
      FEditor.TextChanged += FEditor_TextChanged;
      FEditor.VisualMarkerClick += FEditor_VisualMarkerClick;
      // PreviewKeyDown sees the chord keys Ctrl+C, Ctrl+U and Ctrl+W before KeyDown runs.
      FEditor.PreviewKeyDown += fctb_PreviewKeyDown;
      FEditor.KeyDown += fctb_KeyDown;
      FEditor.AutoScrollMinSize = new Size(25, 15);
      FEditor.CharHeight = 15;
      FEditor.CharWidth = 7;
      FEditor.Font = new Font("Consolas", 9.75F);
      FEditor.IsReplaceMode = false;

      // OnInitializeContextMenu is virtual and runs from this constructor. Overrides therefore run
      // before any derived constructor body and must not depend on state set there.
      InitializeContextMenu();

      // The manager only keeps the callback here. InitializeAutocomplete later binds it to the
      // editor.
      FManager = new AutoCompleteManager(UpdateAutoCompleteSet);

      FEditor.AddStyle(Styles.CommentStyle);
      FEditor.AddStyle(Styles.DocCommentStyle);
      FEditor.AddStyle(Styles.MessageStyle);
      FEditor.AddStyle(Styles.EnumStyle);
      FEditor.AddStyle(Styles.VariableStyle);
      FEditor.AddStyle(Styles.ProcedureStyle);
      FEditor.AddStyle(Styles.DividerStyle);
      FEditor.AddStyle(Styles.BrownStyle);
      FEditor.AddStyle(Styles.StringStyle);
      FEditor.AddStyle(Styles.KeywordStyle);
      FEditor.AddStyle(Styles.KeyNameStyle);
      FEditor.AddStyle(Styles.NumberStyle);

      FEditor.ContextMenuStrip = FMenu;
    }

    /// <summary>
    /// While left Ctrl is held, underlines the run of ASCII letters under the pointer. Example: in
    /// "abc def" with the pointer on column 5, x1 walks back to the space at 3 and x2 forward to 7.
    /// After x1++ the range is columns 4..7, "def".
    /// </summary>
    void FEditor_MouseMove(object sender, MouseEventArgs e)
    {
      if (Keyboard.IsKeyDown(Key.LeftCtrl))
      {
        var tch = FEditor.PointToPlace(e.Location);

        // Place.Empty means the pointer is not over text, so any old highlight is removed.
        if (tch == Place.Empty)
        {
          if (FHighlighted != null) FHighlighted.ClearStyle(Styles.HyperLinkStyle);
          return;
        }

        var s = FEditor.Lines[tch.Line];

        int x1 = tch.Column, x2 = tch.Column;

        // A pointer past the line end is clamped to the last character. An empty line yields -1
        // here, and the length check below handles it.
        if (x1 >= s.Length) x1 = s.Length - 1;
        if (x2 >= s.Length) x2 = s.Length - 1;

        if (s.Length > 0)
        {
          while (x1 > 0 && ((s[x1] >= 'A' && s[x1] <= 'Z') || (s[x1] >= 'a' && s[x1] <= 'z')))
            x1--;
          while (x2 < s.Length && ((s[x2] >= 'A' && s[x2] <= 'Z') || (s[x2] >= 'a' && s[x2] <= 'z')))
            x2++;
        }
        else
        {
          if (FHighlighted != null) FHighlighted.ClearStyle(Styles.HyperLinkStyle);
          return;
        }
        // The backward walk stops on the non-letter before the word, so step forward to the word's
        // first letter.
        x1++;

        if (FHighlighted != null)
        {
          // Same range as already highlighted: return without restyling, so moving inside one word
          // does nothing.
          if (FHighlighted.Start.Column == x1 && FHighlighted.End.Column == x2 && FHighlighted.Start.Line == tch.Line)
          {
            return;
          }
          FHighlighted.ClearStyle(Styles.HyperLinkStyle);
        }
        else
        {
          // The range object is created once and then reused for later words.
          FHighlighted = new Range(FEditor);
        }
        FHighlighted.Start = new Place(x1, tch.Line);
        FHighlighted.End = new Place(x2, tch.Line);
        FHighlighted.SetStyle(Styles.HyperLinkStyle);
      }
      else
      {
        // Ctrl is released, so the highlight is cleared and the range dropped.
        if (FHighlighted != null)
        {
          FHighlighted.ClearStyle(Styles.HyperLinkStyle);
          FHighlighted = null;
        }
      }
    }

    void FEditor_MouseDown(object sender, MouseEventArgs e)
    {
      // Ctrl plus left click passes the clicked line to OnGoToDefinition. The column is not
      // passed.
      if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Button == MouseButtons.Left)
      {
        var loc = FEditor.PointToPlace(e.Location);
        OnGoToDefinition(loc.Line);
      }
      else
      {
        try
        {
          // A right click with nothing selected moves the caret to the click point, so
          // context-menu commands act there. Any exception is ignored.
          if (string.IsNullOrEmpty(Selection.Text))
            if (e.Button == MouseButtons.Right)
            {
              var p = FEditor.PointToPlace(e.Location);
              Selection.Start = p;
              Selection.End = p;
            }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Looks up an embedded resource under the namespace prefix. It returns null when the resource
    /// is missing, which gives a menu item without an image.
    /// </summary>
    private static Image LoadIcon(string name)
    {
      var ico = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalnovel.Ide.Core." + name);
      return ico != null ? Image.FromStream(ico) : null;
    }

    /// <summary>
    /// Items added by subclasses come first. Then come clipboard commands, two commands routed to
    /// HandleUserCommand, the comment commands and formatting.
    /// </summary>
    void InitializeContextMenu()
    {
      OnInitializeContextMenu();
      AddSeparator();

      AddContextMenuItem("Вырезать", "cut.png", CutHandler, Keys.X | Keys.Control);
      AddContextMenuItem("Копировать", "copy.png", CopyHandler, Keys.C | Keys.Control);
      AddContextMenuItem("Вставить", "paste.png", PasteHandler, Keys.V | Keys.Control);

      AddSeparator();

      AddContextMenuItem("Дополнить", "expand.png", ExpandHandler, Keys.E | Keys.Control);
      AddContextMenuItem("Добавить шаг", "newstep.png", NewStepHandler, Keys.Q | Keys.Control);

      AddSeparator();

      // Chord shortcuts are display text only. The real Ctrl+K chord handling is in
      // fctb_PreviewKeyDown and fctb_KeyDown.
      AddContextMenuItem("Закомментировать выделение", CommentSelected, "Ctrl+K, Ctrl+C");
      AddContextMenuItem("Раскомментировать выделение", UncommentSelected, "Ctrl+K, Ctrl+U");

      AddSeparator();

      AddContextMenuItem("Отформатировать выделение", FormatSelected, "Ctrl+K, Ctrl+F");
    }

    /// <summary>
    /// This overload sets real ShortcutKeys. The overload below only shows a shortcut string,
    /// because two-step chords cannot be expressed as one Keys value.
    /// </summary>
    private void AddContextMenuItem(string name, string icon, EventHandler handler, Keys shortcut)
    {
      var item = new ToolStripMenuItem(name, LoadIcon(icon), handler);
      item.ShortcutKeys = shortcut;
      FMenu.Items.Add(item);
    }

    private void AddContextMenuItem(string name, EventHandler handler, string shortcut)
    {
      var item = new ToolStripMenuItem(name);
      item.Click += handler;
      item.ShortcutKeyDisplayString = shortcut;
      FMenu.Items.Add(item);
    }

    /// <summary>
    /// Reindents through the editor, which calls OnAutoIndentNeeded. Validate(false) only records
    /// the log; it does not parse.
    /// </summary>
    private void FormatSelected(object sender, EventArgs e)
    {
      DoAutoIndent();
      Validate(false);
    }

    private void UncommentSelected(object sender, EventArgs e)
    {
      FEditor.RemoveLinePrefix(";");
      Validate(false);
    }

    private void CommentSelected(object sender, EventArgs e)
    {
      FEditor.InsertLinePrefix(";");
      Validate(false);
    }

    /// <summary>
    /// Sends Keys.E to HandleUserCommand, the same code that the item's Ctrl+E shortcut represents.
    /// Failures are shown in a message box instead of escaping into the menu.
    /// </summary>
    private void ExpandHandler(object sender, EventArgs args)
    {
      try
      {
        HandleUserCommand(Keys.E);
      }
      catch (Exception e)
      {
        MessageBox.Show(e.ToString(), "Something went wrong!");
      }
    }

    private void NewStepHandler(object sender, EventArgs args)
    {
      try
      {
        HandleUserCommand(Keys.Q);
      }
      catch (Exception e)
      {
        MessageBox.Show(e.ToString(), "Something went wrong!");
      }
    }

    IIdeEditor FIdeEditor;
    /// <summary>
    /// Stored only; nothing in this class reads it.
    /// </summary>
    public IIdeEditor Editor
    {
      get { return FIdeEditor; }
      set { FIdeEditor = value; }
    }

    /// <summary>
    /// Runs from the base constructor before the standard items are added, so its items appear at
    /// the top of the menu.
    /// </summary>
    protected virtual void OnInitializeContextMenu()
    {
    }

    /// <summary>
    /// Pads lines so the first ordinal occurrence of s starts at the same column everywhere.
    /// Example: "a=1" and "abc=2" with s "=" have indices 1 and 3. maxx becomes 3, and the first
    /// line becomes "a  =1".
    /// </summary>
    public void AlignConstructionsMargin(string s)
    {
      Range selection = Selection.Clone();
      var maxx = 0;
      var lCount = Lines.Count;
      for(var i = 0; i < lCount; i ++)
      {
        var ix = Lines[i].IndexOf(s, StringComparison.Ordinal);
        // maxx starts at 0, so lines without s (-1) and lines with s at column 0 never raise it.
        // If every match is at column 0, nothing changes.
        if (ix > maxx)
          maxx = ix;
      }
      if (maxx > 0)
      {
        for (var i = 0; i < lCount; i++)
        {
          var l = Lines[i];
          var ix = l.IndexOf(s, StringComparison.Ordinal);
          // Lines where s is already at maxx, at column 0, or missing are left untouched.
          if (ix > 0 && ix < maxx)
          {
            var parth1 = l.Substring(0, ix);
            var parth2 = l.Substring(ix);
            var nep1 = parth1.PadRight(maxx, ' ');
            // Rewrites the whole line through the selection. The selection is restored from the
            // clone afterwards.
            ReplaceText(0, l.Length, i, nep1 + parth2);
          }
        }
      }
      Selection = selection;
    }

    private void CopyHandler(object sender, EventArgs args)
    {
      FEditor.Copy();
    }

    private void CutHandler(object sender, EventArgs args)
    {
      FEditor.Cut();
    }

    private void PasteHandler(object sender, EventArgs args)
    {
      FEditor.Paste();
    }

    /// <summary>
    /// Lets subclasses add a plain item with no icon or shortcut, usually from
    /// OnInitializeContextMenu.
    /// </summary>
    protected void AddMenuItem(string caption, EventHandler handler)
    {
      var caseSensitiveMenuItem = FMenu.Items.Add(caption);
      caseSensitiveMenuItem.Click += handler;
    }

    protected void AddSeparator()
    {
      // The menu turns a "-" caption into a separator.
      FMenu.Items.Add("-");
    }

    /// <summary>
    /// Reacts only to ShortCutStyle markers, which RegisterQuickFix places on ranges that carry
    /// fixes. It selects the marker range and lists that line's fixes. The menu is shown even when
    /// the line has no fixes.
    /// </summary>
    void FEditor_VisualMarkerClick(object sender, VisualMarkerEventArgs e)
    {
      if (e.Style == Styles.ShortCutStyle)
      {
        if (FEditor.IsChanged)
          Validate(false);

        FEditor.Selection.Start = e.Marker.Range.Start;
        FEditor.Selection.End = e.Marker.Range.End;
        var l = e.Marker.Range.Start.Line;

        FQuickFixMenu.Items.Clear();

        if (FFixes.ContainsKey(l))
        {
          ToolStripItem i;
          foreach (var fix in FFixes[l])
          {
            // Each item carries its fix in Tag, so QickFixSelected can run it.
            i = FQuickFixMenu.Items.Add(fix.Name, LoadImageFromResources(fix.Icon), QickFixSelected);
            i.Tag = fix;
          }
        }

        ShowQuickFixMenu(FEditor.PointToScreen(e.Location));
      }
    }

    /// <summary>
    /// Runs the chosen fix against this editor and reports any failure. It then forces a validation
    /// so markers and FFixes match the edited text.
    /// </summary>
    private void QickFixSelected(object sender, EventArgs eventArgs)
    {
      var menuItem = sender as ToolStripItem;
      if(menuItem != null)
      {
        var quickFix = menuItem.Tag as IQuickFixAction;
        if(quickFix != null)
        {
          try { quickFix.Run(this); }
          catch (Exception ex) { MessageBox.Show(ex.ToString(), "Something went wrong!"); }
          Validate(true);
        }
      }
    }

    private static System.Drawing.Image LoadImageFromResources(string name)
    {
      // An empty icon name falls back to lamp.png.
      if (string.IsNullOrEmpty(name))
        name = "lamp.png";
      if (!name.StartsWith("pack://"))
      {
        // An embedded manifest resource is tried first. Then a WPF pack URI in the
        // Zalnovel.Ide.Core assembly is tried.
        var iStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalnovel.Ide.Core." + name);
        if (iStream != null)
          return Image.FromStream(iStream);
      }
      var info = Application.GetResourceStream(new Uri("pack://application:,,,/Zalnovel.Ide.Core;component/" + name));
      if (info != null)
      {
        return System.Drawing.Image.FromStream(info.Stream);
      }
      return null;
    }

    /// <summary>
    /// Virtual so subclasses can place or show the quick-fix menu differently. It receives screen
    /// coordinates.
    /// </summary>
    protected virtual void ShowQuickFixMenu(Point point)
    {
      FQuickFixMenu.Show(point);
    }

    /// <summary>
    /// The observer gets this editor through Connect. RegisterMarker, RegisterRegion and
    /// ResetObserver do nothing until this has been called.
    /// </summary>
    public void ConnectObserver(IIdeObserver observer)
    {
      FObserver = observer;
      FObserver.Connect(this);
    }

    protected virtual void OnAutoIndentNeeded(object sender, AutoIndentEventArgs e)
    {
    }

    protected void EnableAutoIndent()
    {
      FEditor.AutoIndent = true;
    }

    /// <summary>
    /// Must run before the other autocomplete helpers. It binds the menu to the editor, subscribes
    /// UpdateMenu and builds the first item set from the snippets.
    /// </summary>
    protected void InitializeAutocomplete(string[] snippets)
    {
      FManager.InitMenu(FEditor);
      FManager.OnUpdateMenu += UpdateMenu;
      FManager.RebuildMenu(snippets);
      FSnippets = snippets;
    }

    protected void UpdateAutocompleteMenu()
    {
      // Rebuilds from the snippets given to InitializeAutocomplete.
      FManager.RebuildMenu(FSnippets);
    }

    protected void ShowAutocompleteMenu()
    {
      FManager.ShowMenu();
    }

    /// <summary>
    /// Returns whether the manager expanded anything at the caret.
    /// </summary>
    protected bool TryToAutocomplete()
    {
      return FManager.TryToExpand(FEditor);
    }

    protected virtual void UpdateMenu(List<AutocompleteItem> items)
    {
    }

    public string ViewName
    {
      get { return "Редактор"; }
    }

    public bool IsChanged
    {
      get { return FEditor.IsChanged; }
      set { FEditor.IsChanged = value; }
    }

    string FFileName;
    public string FileName
    {
      get { return FFileName; }
      set { FFileName = value; }
    }

    /// <summary>
    /// Closing is allowed only while the editor reports no unsaved changes.
    /// </summary>
    public bool CanClose()
    {
      return !FEditor.IsChanged;
    }

    Action<bool> FModificationStateChanged;
    public event Action<bool> ModificationStateChanged
    {
      // Lock-free subscribe. The delegate is re-read and combined again whenever another thread
      // replaced it between the read and the CompareExchange.
      add
      {
        Action<bool> orig, curr;
        do
        {
          orig = FModificationStateChanged;
          curr = orig + value;
        }
        while (System.Threading.Interlocked.CompareExchange(ref FModificationStateChanged, curr, orig) != orig);
      }
      remove
      {
        Action<bool> orig, curr;
        do
        {
          orig = FModificationStateChanged;
          curr = orig - value;
        }
        while (System.Threading.Interlocked.CompareExchange(ref FModificationStateChanged, curr, orig) != orig);
      }
    }
    /// <summary>
    /// Passes false, like the editor's own ModificationStateChanged. Only the delayed text-change
    /// path passes true.
    /// </summary>
    protected void RaiseModificationStateChanged()
    {
      var e = FModificationStateChanged;
      if (e != null) e(false);
    }

    public virtual bool ValidationNeeded
    {
      // True whenever the text version differs from the one recorded by the last successful forced
      // validation.
      get { return FEditor.TextVersion != FLastValidatedTextVersion; }
    }

    /// <summary>
    /// Without force, this only records the log and nothing is parsed. With force, it clears old
    /// markers and fixes, parses every line, runs key-name checks and ValidateDocument, then
    /// restores the selection and records the text version.
    /// </summary>
    public void Validate(IMetaTextLoggingStream log, bool force = false)
    {
      FStream = log;
      if (force)
      {
        // These flags make the finally block close only what is still open. An exception after
        // BeginUpdate gets exactly one EndUpdate, and the events are unlocked exactly once.
        var locked = false;
        var updating = false;
        try
        {
          var start = DateTime.Now;
          // Autocomplete events are held back while styles and the selection change during the
          // run.
          FManager.LockEvents();
          locked = true;
          FFixes.Clear();
          ResetObserver();
          var range = FEditor.Selection.Clone();
          FEditor.BeginUpdate();
          updating = true;
          // Selecting everything lets marker styles be cleared from the whole document.
          // VariableStyle is cleared too, so ValidateDocument can reapply it.
          FEditor.SelectAll();
          FEditor.Selection.ClearStyle(Styles.ShortCutStyle);
          FEditor.Selection.ClearStyle(Styles.UnitextErrorStyle);
          FEditor.Selection.ClearStyle(Styles.UnitextWarningStyle);
          FEditor.Selection.ClearStyle(Styles.VariableStyle);
          var lines = FEditor.Lines;
          var root = Zalnovel.Parsing.MetaTextParser.Parse(lines, log);
          MetaTextParser.ValidateKeyNames(root, log);
          // Overrides call RegisterMessage, which moves the selection. That is why the original
          // selection was cloned before and is put back after.
          ValidateDocument(root, log);
          FEditor.Selection = range;
          // The column-selection flag is restored separately, so a block selection survives
          // validation.
          FEditor.Selection.ColumnSelectionMode = range.ColumnSelectionMode;
          FEditor.EndUpdate();
          updating = false;
          FManager.RebuildMenu(FSnippets);
          // Recorded only on success. After a caught exception, ValidationNeeded stays true.
          FLastValidatedTextVersion = FEditor.TextVersion;
          FManager.UnlockEvents();
          locked = false;
          // Elapsed time is measured with DateTime.Now and logged at Debug severity.
          log.RegisterMessage(Severity.Debug, "Время выполнения валидации: " + (DateTime.Now - start).TotalMilliseconds + " мс.");
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.ToString(), "Something went wrong!");
        }
        finally
        {
          if (updating) FEditor.EndUpdate();
          if (locked) FManager.UnlockEvents();
        }
      }
    }

    public void Validate(bool force = false)
    {
      // Reuses the stored log. The flag is reset afterwards because Validate(log, force) catches
      // its own exceptions.
      IsAiValidation = true;
      Validate(FStream, force);
      IsAiValidation = false;
    }

    public void FindCodeClones()
    {
      // Always forces a full parse, with FFindCodeClones raised only for that run.
      FFindCodeClones = true;
      Validate(FStream, true);
      FFindCodeClones = false;
    }

    /// <summary>
    /// Called inside BeginUpdate with the whole text selected. Overrides report problems through
    /// RegisterMessage so they are styled and get quick fixes.
    /// </summary>
    protected virtual void ValidateDocument(MetaTextLine root, IMetaTextLoggingStream log)
    {
    }

    public void LoadFile(string fileName, Encoding enc)
    {
      FileName = fileName;
      FEditor.BeginUpdate();
      // FileShare.ReadWrite lets the file be read even while another process holds it open for
      // writing.
      using (TextReader tr = new StreamReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), enc))
      {
        FEditor.Text = tr.ReadToEnd();
      }
      FEditor.EndUpdate();
      // Undo history and the changed flag are cleared, so the loaded text does not count as an
      // edit.
      FEditor.ClearUndo();
      FEditor.IsChanged = false;
      AfterLoad();
    }

    protected virtual void AfterLoad()
    {
    }

    Action FBeforeSave;
    public event Action BeforeSave
    {
      add
      {
        Action orig, curr;
        do
        {
          orig = FBeforeSave;
          curr = orig + value;
        }
        while (System.Threading.Interlocked.CompareExchange(ref FBeforeSave, curr, orig) != orig);
      }
      remove
      {
        Action orig, curr;
        do
        {
          orig = FBeforeSave;
          curr = orig - value;
        }
        while (System.Threading.Interlocked.CompareExchange(ref FBeforeSave, curr, orig) != orig);
      }
    }

    Action FAfterSave;
    public event Action AfterSave
    {
      add
      {
        Action orig, curr;
        do
        {
          orig = FAfterSave;
          curr = orig + value;
        }
        while (System.Threading.Interlocked.CompareExchange(ref FAfterSave, curr, orig) != orig);
      }
      remove
      {
        Action orig, curr;
        do
        {
          orig = FAfterSave;
          curr = orig - value;
        }
        while (System.Threading.Interlocked.CompareExchange(ref FAfterSave, curr, orig) != orig);
      }
    }

    public void SaveToFile()
    {
      // Raises BeforeSave, writes with code page 1251 whatever encoding LoadFile used, then raises
      // AfterSave. Resetting the version makes ValidationNeeded report true after a save.
      FBeforeSave();
      FLastValidatedTextVersion = -1;
      FEditor.SaveToFile(FileName, Encoding.GetEncoding(1251));
      FAfterSave();
    }

    public void Save()
    {
      SaveToFile();
    }

    /// <summary>
    /// Raised by the Ctrl+F4 handler after the user confirms closing.
    /// </summary>
    public event Action CloseRequest;

    public void Find()
    {
      // The current selection pre-fills the search text.
      FEditor.ShowFindDialog(FEditor.SelectedText);
    }

    public void FindAndReplace()
    {
      FEditor.ShowReplaceDialog(FEditor.SelectedText);
    }

    public void PrintDocument()
    {
      var p = new PrintDialogSettings();
      FEditor.Print(p);
    }

    private void FEditor_TextChangedDelayed(object sender, TextChangedEventArgs e)
    {
      FEditor.Range.ClearFoldingMarkers();

      // set folding markers
      int prevLine = 0;
      int marker_line = 0;
      var lCount = FEditor.LinesCount;
      for (var i = 0; i < lCount; i++)
      {
        //get line     
        var line = FEditor[i];
        //get spaces count

        var spacesCount = line.StartSpacesCount;
        //set folding markers, only for non empty lines
        if (line.Count == spacesCount)
          continue;
        // Markers go on the last non-blank line before the indentation change, not on the line
        // where the change happens.
        if (prevLine < spacesCount)
          FEditor[marker_line].FoldingStartMarker = "m" + prevLine;
        else if (prevLine > spacesCount)
          FEditor[marker_line].FoldingEndMarker = "m" + spacesCount;
        prevLine = spacesCount;
        marker_line = i;
      }

      var h = FModificationStateChanged;
      if (h != null)
        h(true);
    }

    /// <summary>
    /// Highlights every whole-word occurrence of the double-clicked word across the document. The
    /// caret selection is kept, then folding is recomputed and listeners notified.
    /// </summary>
    private void FEditor_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      var r1 = FEditor.Selection.Clone();
      if (FEditor.Selection.Start.Line == FEditor.Selection.End.Line)
      {
        // Expands the selection to the surrounding word characters.
        var range = FEditor.Selection.GetFragment(@"\w");
        var textToFind = range.Text;
        // Earlier highlights are cleared first. A multi-line or empty double-click therefore only
        // removes them.
        FEditor.ClearStyle((StyleIndex)FEditor.GetStyleIndex(Styles.SelectionStyle));
        if (!string.IsNullOrEmpty(textToFind))
        {
          FSelection = new Regex(@"\b(" + textToFind + @")\b", RegexOptions.None);
          FEditor.Selection.SelectAll();
          FEditor.Selection.ClearStyle(Styles.SelectionStyle);
          FEditor.Selection.SetStyle(Styles.SelectionStyle, FSelection, false);
          FEditor.Selection = r1;
        }
        else FSelection = null;
      }
      else FSelection = null;
      // Called directly with null args, which the handler never reads.
      FEditor_TextChangedDelayed(sender, null);
    }

    void FEditor_ModificationStateChanged(object sender, EventArgs e)
    {
      var h = FModificationStateChanged;
      if (h != null) h(false);
    }

    void FEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Only the changed range is restyled, not the whole document.
      SetTextStyle(e.ChangedRange);
    }

    /// <summary>
    /// Clears and reapplies syntax styles on the range. Fixed patterns run first, for example
    /// "&lt;name&gt;" in brown and "?x" as a local variable. The subclass hook runs next, and the
    /// two comment patterns run last.
    /// </summary>
    private void SetTextStyle(Range e)
    {
      // remove the style of the changed range
      e.ClearStyles();

      e.SetStyle(Styles.BrownStyle, "<[^>]+>");
      e.SetStyle(Styles.LocalVariablesStyle, @"\?[^ \t]*");
      e.SetStyle(Styles.DividerStyle, Expressions.DividerRegex1, false);
      e.SetStyle(Styles.KeyNameStyle, Expressions.KeyName, false);
      e.SetStyle(Styles.NumberStyle, Expressions.NumberRegex, false);
      e.SetStyle(Styles.StringStyle, Expressions.SharpStringRegex, true);

      UpdateStyle(e);
      e.SetStyle(Styles.CommentStyle, Expressions.CommentRegex1, true);
      e.SetStyle(Styles.DocCommentStyle, Expressions.CommentRegex2, true);
    }

    protected void RefreshTextStyles()
    {
      // Restyles the whole document, for example after data used by UpdateStyle has changed.
      SetTextStyle(FEditor.Range);
    }

    protected virtual void UpdateStyle(Range range)
    {
    }

    /// <summary>
    /// Colours part of the node's line according to the mode (key, value, indentation, or the whole
    /// line for every other mode) and attaches any quick fixes to that line. The editor selection is
    /// left on the marked range.
    /// </summary>
    public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
    {
      // Every branch leaves the selection on the marked range, and RegisterQuickFix styles that
      // same range as a clickable marker.
      var st = SeverityToStyle(s);
      switch (mode)
      {
        default:
          FEditor.Selection.Start = new Place(0, node.Index);
          FEditor.Selection.End = new Place(node.Value.Length, node.Index);
          FEditor.Selection.SetStyle(st);
          RegisterQuickFix(node.Index, quickFix);
          break;
        case MetaTextSelectionMode.MessageMode:
          {
            FEditor.Selection.Start = new Place(0, node.Index);
            // MessageMode marks only the indentation, from column 0 to IdentSize.
            FEditor.Selection.End = new Place(node.IdentSize, node.Index);
            FEditor.Selection.SetStyle(st);
            RegisterQuickFix(node.Index, quickFix);
          }
          break;
        case MetaTextSelectionMode.Key:
          FEditor.Selection.Start = new Place(node.IdentSize, node.Index);
          FEditor.Selection.End = new Place(node.IdentSize + node.Key.Length, node.Index);
          FEditor.Selection.SetStyle(st);
          RegisterQuickFix(node.Index, quickFix);
          break;
        case MetaTextSelectionMode.Value:
        case MetaTextSelectionMode.GetValue:
          // The value starts at the first character above space after the divider. Example: a
          // divider at 5 and a space at 6 give column 7. A KeyValue of length 3 then marks columns
          // 7..10.
          var valueStart = node.DividerPosition + 1;
          var line = node.Value;
          while (valueStart < line.Length && line[valueStart] <= ' ')
          {
            valueStart++;
          }
          var valueLength = node.KeyValue.Length;
          // An empty value marks from the end of the indentation to the value start, which covers
          // the key and divider instead.
          if (valueLength == 0)
          {
            FEditor.Selection.Start = new Place(node.IdentSize, node.Index);
            FEditor.Selection.End = new Place(valueStart, node.Index);
          }
          else
          {
            FEditor.Selection.Start = new Place(valueStart, node.Index);
            FEditor.Selection.End = new Place(valueStart + valueLength, node.Index);
          }
          FEditor.Selection.SetStyle(st);
          RegisterQuickFix(node.Index, quickFix);
          break;
      }
    }
    
    /// <summary>
    /// Info and Warning share one style; Failure is shown as an error, Hint as a suggestion, and any
    /// other severity with the debug style.
    /// </summary>
    private static Style SeverityToStyle(Severity s)
    {
      switch (s)
      {
        case Severity.Info:
          return Styles.UnitextWarningStyle;
        case Severity.Warning:
          return Styles.UnitextWarningStyle;
        case Severity.Error:
        case Severity.Failure:
          return Styles.UnitextErrorStyle;
        // Fatal gets its own style, separate from Error and Failure.
        case Severity.Fatal:
          return Styles.UnitextFatalErrorStyle;
        case Severity.Suggestion:
        case Severity.Hint:
        case Severity.Message_Suggestion:
          return Styles.UnitextSuggestionStyle;
        default:
          return Styles.UnitextDebugStyle;
      }
    }

    /// <summary>
    /// Replaces columns x1..x2 of one line by selecting them and inserting. The editor selection
    /// moves as a side effect.
    /// </summary>
    public void ReplaceText(int x1, int x2, int line, string text)
    {
      FEditor.Selection.Start = new Place(x1, line);
      FEditor.Selection.End = new Place(x2, line);
      FEditor.InsertText(text);
    }

    public void ReplaceText(int x1, int y1, int x2, int y2, string text)
    {
      FEditor.Selection.Start = new Place(x1, y1);
      FEditor.Selection.End = new Place(x2, y2);
      FEditor.InsertText(text);
    }

    /// <summary>
    /// Collapses the selection to the given point before inserting, so nothing is overwritten.
    /// </summary>
    public void InsertTextAt(int x, int y, string text)
    {
      var pos = new Place(x, y);
      FEditor.Selection.Start = pos;
      FEditor.Selection.End = pos;
      FEditor.InsertText(text, true);
    }

    public void InsertTextToTheEnd(MetaTextLine line, string text)
    {
      // The column comes from the node's Value length, not from the current editor line.
      InsertTextAt(line.Value.Length, line.Index, text);
    }

    public void InsertText(string text)
    {
      FEditor.InsertText(text, true);
    }

    public void MoveCursorToLineEnd()
    {
      // Only moves the caret when the selection end lies before the end of its line. This also
      // collapses any selection.
      var line = FEditor.Selection.End.Line;
      if (FEditor.Lines.Count > line)
      {
        var len = FEditor.Lines[line].Length;
        if (FEditor.Selection.End.Column < len)
        {
          SetCursorTo(line, len);
        }
      }
    }

    public void DeleteLine(int line)
    {
      FEditor.RemoveLine(line);
    }

    public void SetCursorTo(int line, int column)
    {
      // Place takes the column first, while this method takes the line first.
      FEditor.Selection.Start = new Place(column, line);
      FEditor.Selection.End = new Place(column, line);
    }

    /// <summary>
    /// -1 means no position and is ignored. Focus is retried, at most 50 times, while
    /// background-priority dispatcher work runs, because the hosted control may not accept focus
    /// until layout is done, and a hidden page never does.
    /// </summary>
    public void BringPositionToView(int line, int offset = 0)
    {
      if (line == -1) return;
      var pos = new Place(offset, line);
      FEditor.Selection.Start = pos;
      FEditor.Selection.End = pos;
      for (var attempt = 0; attempt < 50 && !FEditor.Focus(); attempt++)
      {
        // Invoking an empty delegate at Background priority lets pending higher-priority work
        // finish before focus is tried again.
        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate {}));
      }
      // The caret is scrolled into view even if focus never succeeded.
      FEditor.DoCaretVisible();
    }

    /// <summary>
    /// Deletes the line together with its line break by selecting up to the start of the next line.
    /// On the last line only the text is removed, so an empty line remains.
    /// </summary>
    public void RemoveLine(int line)
    {
      FEditor.Selection.Start = new Place(0, line);
      if (line + 1 < FEditor.LinesCount)
      {
        FEditor.Selection.End = new Place(0, line + 1);
      }
      else
      {
        FEditor.Selection.End = new Place(FEditor.Lines[line].Length, line);
      }
      FEditor.InsertText("");
    }

    /// <summary>
    /// Inserts before the following line. After the last line, it appends a line break and then the
    /// text, so no trailing newline is added.
    /// </summary>
    public void InsertLineAfter(int x, string p)
    {
      if (x + 1 < FEditor.LinesCount)
      {
        InsertTextAt(0, x + 1, p + Environment.NewLine);
      }
      else
      {
        InsertTextAt(FEditor.Lines[x].Length, x, Environment.NewLine + p);
      }
    }

    protected void ReplaceLine(MetaTextLine line, string text)
    {
      var ind = line.Index;
      Selection.Start = new Place(0, ind);
      Selection.End = new Place(line.Value.Length, ind);
      // The node's Value is updated as well, so later calls on the same node use the new text
      // length.
      line.Value = text;
      FEditor.InsertText(line.Value);
    }

    public void RemoveLines(int lFrom, int lTo)
    {
      FEditor.RemoveLines(lFrom, lTo);
    }

    protected bool FallBackToNonEmptyLine(ref int line)
    {
      while (line > 0)
      {
        var text = Lines[line];
        if (!string.IsNullOrWhiteSpace(text))
          return true;
        line--;
      }
      return false;
    }

    protected void FallBackToLineWithIdent(ref int line, int ident)
    {
      while (line > 0)
      {
        var text = Lines[line];
        if (!string.IsNullOrWhiteSpace(text))
        {
          var len = text.Length;
          var i = 0;
          while (i < len && text[i] == ' ')
          { i++; }
          if (i == ident)
            return;
        }
        line--;
      }
    }

    public IList<string> Lines
    {
      // Live lines of the editor, not a snapshot.
      get { return FEditor.Lines; }
    }

    protected int SelectedLine
    {
      get { return FEditor.Selection.Start.Line; }
    }

    protected Range Selection
    {
      get { return FEditor.Selection; }
      set { FEditor.Selection = value; }
    }

    protected void SelectAll()
    {
      FEditor.SelectAll();
    }

    /// <summary>
    /// Marks columns start..stop on one line and attaches the fixes. The error text is not shown in
    /// the editor.
    /// </summary>
    public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
    {
      var st = SeverityToStyle(s);
      FEditor.Selection.Start = new Place(start, line);
      FEditor.Selection.End = new Place(stop, line);
      FEditor.Selection.SetStyle(st);
      RegisterQuickFix(line, quickFix);
    }

    public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
    {
      RegisterQuickFix(0, quickFix);
    }

    public void RegisterMarker(int line, string message)
    {
      // Markers and regions always use column 0 and are dropped until an observer is connected.
      if (FObserver != null)
        FObserver.RegisterMarker(line, 0, message);
    }

    public void RegisterRegion(int line, string message)
    {
      if (FObserver != null)
        FObserver.RegisterRegion(line, 0, message);
    }

    /// <summary>
    /// Default suggestion source for the autocomplete manager. It returns no words.
    /// </summary>
    protected virtual List<string> UpdateAutoCompleteSet(string s)
    {
      var list = new List<string>();
      return list;
    }

    /// <summary>
    /// Most keys go to HandleUserCommand, and e.Handled takes its result, so keys the subclass
    /// ignores still reach the editor. Ctrl+Shift+E sends the same code as Ctrl+D, and Ctrl+Shift+B
    /// the same as F5.
    /// </summary>
    private void fctb_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.KeyData)
      {
        case Keys.F5:
          e.Handled = HandleUserCommand(Keys.F5);
          return;
        case Keys.F6:
          e.Handled = HandleUserCommand(Keys.F6);
          return;
        case Keys.F7:
          e.Handled = HandleUserCommand(Keys.F7);
          return;
        case Keys.Tab:
          e.Handled = HandleUserCommand(Keys.Tab);
          return;
        case Keys.Control | Keys.D:
          e.Handled = HandleUserCommand(Keys.D);
          return;
        case Keys.Control | Keys.Shift | Keys.E:
          e.Handled = HandleUserCommand(Keys.D);
          return;
        case Keys.Control | Keys.Shift | Keys.B:
          e.Handled = HandleUserCommand(Keys.F5);
          return;
        case Keys.Control | Keys.S:
          // Saves but leaves e.Handled unset.
          SaveToFile();
          return;
        case Keys.Control | Keys.P:
          PrintDocument();
          return;
        case Keys.Control | Keys.R:
          FEditor.ShowReplaceDialog(FEditor.Selection.Text);
          e.Handled = true;
          return;
        case Keys.Control | Keys.F:
          // After Ctrl+K this is the Ctrl+K, Ctrl+F format chord; otherwise it opens Find.
          if (FSmartCommandMode)
          {
            DoAutoIndent();
          }
          else
            FEditor.ShowFindDialog(FEditor.Selection.Text);
          e.Handled = true;
          return;
        case Keys.Control | Keys.V:
          e.Handled = HandleUserCommand(Keys.V);
          return;
        case Keys.Control | Keys.M:
          e.Handled = HandleUserCommand(Keys.M);
          return;
        case Keys.Control | Keys.Q:
          e.Handled = HandleUserCommand(Keys.Q);
          return;
        case Keys.Control | Keys.U:
        {
          // After Ctrl+K this calls Validate() with force false. Otherwise Ctrl+U falls through to
          // the chord-mode reset below.
          if (FSmartCommandMode)
          {
            e.Handled = true;
            Validate();
            return;
          }
          break;
        }
        case Keys.Control | Keys.F4:
        {
          DialogResult dialogResult;
          // With unsaved changes the dialog offers Yes, No and Cancel. Yes saves then requests
          // closing, No closes without saving, and Cancel does nothing. Without changes, Yes also
          // saves before closing.
          if (IsChanged)
          {
            dialogResult = MessageBox.Show("Закрыть редактируемый документ? Имеются не сохраненные изменения. Сохранить их перед выходом?",
            "Закрыть документ?", MessageBoxButtons.YesNoCancel);
          }
          else
          {
            dialogResult = MessageBox.Show("Закрыть редактируемый документ?", "Закрыть документ?", MessageBoxButtons.YesNo);
          }
          switch (dialogResult)
          {
            case DialogResult.Cancel:
              break;
            case DialogResult.Yes:
              Save();
              if(CloseRequest != null) CloseRequest();
              break;
            case DialogResult.No:
              if (CloseRequest != null) CloseRequest();
              break;
          }
          break;
        }
      }
      // Ctrl+K starts chord mode. With no selection it is also passed to HandleUserCommand and
      // marked handled.
      if(e.KeyData == (Keys.Control | Keys.K))
      {
        FSmartCommandMode = true;
        if (string.IsNullOrEmpty(FEditor.SelectedText))
        {
          HandleUserCommand(Keys.K);
          e.Handled = true;
          return;
        }
        return;
      }
      // Any key whose KeyValue is not 17 ends chord mode. Cases that returned earlier skip this
      // reset, so chord mode survives them.
      if(e.KeyValue != 17)
        FSmartCommandMode = false;
    }

    public virtual void AutomaticRefactor(IMetaTextLoggingStream reporter, bool canInteract = true)
    {
    }

    /// <summary>
    /// Handles the chord halves before KeyDown. Ctrl+C and Ctrl+U comment or uncomment the selected
    /// lines only while chord mode is set. Ctrl+W always goes to HandleUserCommand, and its result
    /// is ignored.
    /// </summary>
    private void fctb_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      if (e.KeyData == (Keys.Control | Keys.C))
      {
        if (FSmartCommandMode)
        {
          FEditor.InsertLinePrefix(";");
          Validate(false);
        }
      }
      if (e.KeyData == (Keys.Control | Keys.U))
      {
        if (FSmartCommandMode)
        {
          FEditor.RemoveLinePrefix(";");
          Validate(false);
        }
      }
      if (e.KeyData == (Keys.Control | Keys.W))
      {
        HandleUserCommand(Keys.W);
      }
    }

    protected void DoAutoIndent()
    {
      // Reindents through the editor, which calls OnAutoIndentNeeded for each line, then calls
      // Validate(false).
      FEditor.DoAutoIndent();
      Validate(false);
    }

    /// <summary>
    /// Returns true when the key was consumed, which marks the key event handled. The base class
    /// consumes nothing.
    /// </summary>
    protected virtual bool HandleUserCommand(Keys k)
    {
      return false;
    }

    /// <summary>
    /// Uses only the selection start and returns the space-delimited word around it, with its start
    /// column in start.
    /// </summary>
    protected string GetSelectedWord(out int start)
    {
      var startColumn = FEditor.Selection.Start.Column;
      var startLine = FEditor.Selection.Start.Line;
      start = startColumn;
      var line = FEditor.Lines[startLine];
      return GetSelectedWord(line, ref start);
    }

    /// <summary>
    /// Example: "foo bar baz" with start 5. start walks back to the space at 3 and moves on to 4,
    /// and end walks forward to the space at 7. The result is "bar" with start 4. Within the first
    /// word start stays 0.
    /// </summary>
    private static string GetSelectedWord(string s, ref int start)
    {
      var end = start;
      if (start >= s.Length && s.Length > 0)
        start = s.Length - 1;
      while (start > 0 && s[start] != ' ')
        start--;
      if (start > 0 && start < s.Length && s[start] == ' ')
        start++;
      while (end < s.Length && s[end] != ' ')
        end++;
      return s.Substring(start, end - start);
    }

    public void Locate(int line, int column)
    {
      // Negative lines are ignored. The caret is set, then the host and the editor are focused.
      if (line < 0) return;
      SetCursorTo(line, column);
      Focus();
      BringPositionToView(line, column);
    }

    public void ResetObserver()
    {
      if (FObserver != null)
        FObserver.Reset();
    }

    protected IIdeObserver Observer
    {
      get
      {
        return FObserver;
      }
    }

    /// <summary>
    /// Null entries are skipped. A fix without a Line gets a placeholder line with this index and
    /// empty text. The current selection gets ShortCutStyle, so callers must have selected the
    /// message range first.
    /// </summary>
    private void RegisterQuickFix(int i, params IQuickFixAction[] actions)
    {
      if (actions != null && actions.Length > 0)
      {
        foreach (var quickFixAction in actions)
        {
          if (quickFixAction == null)
            continue;
          if (quickFixAction.Line == null)
            quickFixAction.Line = new MetaTextLine(i, "");
          if (!FFixes.ContainsKey(i))
            FFixes.Add(i, new List<IQuickFixAction>());
          FFixes[i].Add(quickFixAction);
        }
        FEditor.Selection.SetStyle(Styles.ShortCutStyle);
      }
    }

    protected void DoSelectionVisible()
    {
      FEditor.DoSelectionVisible();
    }

    protected IList<int> FindLines(string searchPattern, RegexOptions options)
    {
      return FEditor.FindLines(searchPattern, options);
    }

    protected virtual void OnGoToDefinition(int p)
    {
    }

    string FSource;
    public string Source
    {
      get { return FSource; }
      set { FSource = value; }
    }

    /// <summary>
    /// Returns the stored list for the line itself, or null when the line has no fixes.
    /// </summary>
    public IList<IQuickFixAction> HasQuickFix(int line)
    {
      List<IQuickFixAction> list;
      if (FFixes.TryGetValue(line, out list))
        return list;
      return null;
    }

    public int LinesCount
    {
      get { return FEditor.LinesCount; }
    }

    LayoutDocument FPage;
    /// <summary>
    /// Docking page that holds this editor. It is stored only.
    /// </summary>
    public LayoutDocument Page
    {
      get { return FPage; }
      set { FPage = value; }
    }
  }
}
