/*
 * Implements a WinForms canvas for drawing and editing a state-machine diagram: states are
 * ellipses, links are curves between state anchor points with an event label and an optional
 * handler icon. Mouse handlers drive one interaction at a time, chosen on mouse-down and recorded
 * in MoveStarted, MoveMode and PointIndex, which MouseMove then applies until MouseUp ends it. A
 * hidden text box receives keystrokes to rename the selected state or link, nudge states and
 * trigger undo. Every committed edit is stored as a MetaTextLine tree in an undo list. The same
 * tree is written to and read back from indented text files in code page 1251. The model can also
 * be exported as a declarative descriptor text or as a PNG image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Zalnovel.Controls.MachineEditor.Properties;
using MachineEditor;
using Zalnovel.Model;

namespace Zalnovel.Controls.MachineEditor
{
  /// <summary>
  /// Keeps the whole model in FStates, FLinks and FProtocols, and repaints from them on every
  /// Invalidate.
  /// </summary>
  public class EditingControl : UserControl
  {
    #region Automap

    /// <summary>
    /// Drawing resources are static and therefore shared by every instance of the control; the grid
    /// pen draws the 10-pixel background lattice.
    /// </summary>
    private static readonly Pen FGridPen = new Pen(Color.WhiteSmoke, 0.2f);
    /// <summary>
    /// Border pens by state kind: initial states get a 4 px blue ring, intermediate states a 4 px
    /// crimson ring, or a 0.5 px one when postponing, and end states a double black ring.
    /// </summary>
    private static readonly Pen FInitialStateBorder = new Pen(Color.RoyalBlue, 4f);
    private static readonly Pen FIntermidiateStateBorder = new Pen(Color.Crimson, 4f);
    private static readonly Pen FIntermidiateStateBorderPostpone = new Pen(Color.Crimson, 0.5f);
    private static readonly Pen FEndStateBorder = new Pen(Color.Black, 4f);
    private static readonly Pen FEndStateBorder2 = new Pen(Color.Black, 2f);
    /// <summary>
    /// The fonts for state names, link labels and the small protocol prefix above a split label.
    /// </summary>
    private static readonly Font FStateName = new Font("Agency FB", 11, FontStyle.Bold);
    private static readonly Font FEventName = new Font("Agency FB", 11, FontStyle.Bold);
    private static readonly Font FCanRaiseName = new Font("Agency FB", 11, FontStyle.Regular);
    private static readonly Font FLinkName = new Font("Courier New", 10, FontStyle.Regular);
    private static readonly Font FLinkName1 = new Font("Consolas", 10, FontStyle.Bold);
    private static readonly Font FProtocolName = new Font("Consolas", 7, FontStyle.Bold);
    private static readonly Brush FStateNameBrush = new SolidBrush(Color.Black);
    /// <summary>
    /// Semi-transparent white (alpha 100) filled behind each link label so the text stays readable
    /// over curves and grid lines.
    /// </summary>
    private static readonly Brush FGlowBrush = new SolidBrush(Color.FromArgb(100, Color.White));
    private static readonly Pen FValentPoint = new Pen(Color.CornflowerBlue, 5f);

    /// <summary>
    /// Cache of pen pairs per link colour, filled lazily by QueryArrowPen; Item1 draws a plain
    /// curve and Item2 the same curve with an arrowhead.
    /// </summary>
    private static readonly Dictionary<Color, Tuple<Pen, Pen>> ArrowPens = new Dictionary<Color, Tuple<Pen, Pen>>();
    /// <summary>
    /// Handle styles: aqua squares for ordinary anchor and bend points, red for a highlighted link
    /// end, gold for the label handle.
    /// </summary>
    private static readonly Pen FValentPoint1 = new Pen(Color.CornflowerBlue, 2f);
    private static readonly Brush FValentPointBrush = Brushes.Aqua;
    private static readonly Brush FSelectionBrush = new SolidBrush(Color.FromArgb(50, Color.CornflowerBlue));
    private static readonly Pen FSelectionPen = new Pen(Color.CornflowerBlue, 1f);
    private static readonly Pen FValentPointSelected = new Pen(Color.Crimson, 2f);
    private static readonly Brush FValentPointSelectedBrush = Brushes.Red;
    private static readonly Pen FValentPointText = new Pen(Color.Goldenrod, 2f);
    private static readonly Brush FValentPointTextBrush = Brushes.Gold;
    // ReSharper disable once InconsistentNaming
    private static readonly Cursor FMoveCursor = new Cursor(Resources.move.GetHicon());

    /// <summary>
    /// Backing delegate for ObjectSelected, updated by the event's compare-and-swap accessors and
    /// invoked from the SelectedState and SelectedLink setters.
    /// </summary>
    private EventHandler<ObjectSelectedEventArgs> FObjectSelected;
    /// <summary>
    /// The single focused state; other states may still carry IsSelected after shift-click or
    /// rubber-band selection.
    /// </summary>
    private IConnectable FSelectedState;
    private Link FSelectedLink;
    /// <summary>
    /// Client position of the last right mouse-down; the context menu and its items hit-test and
    /// place new states from this point, not from where the menu appears.
    /// </summary>
    private Point FMenuStart;
    /// <summary>
    /// Last mouse position while dragging states; each MouseMove applies only the change since this
    /// point and then stores the new position.
    /// </summary>
    private float FStartX;
    private float FStartY;
    /// <summary>
    /// Start and current corners of the rubber-band rectangle; SelectionStarted is true only while
    /// that drag is in progress.
    /// </summary>
    private float SelStartX;
    private float SelStartY;
    private float SelEndX;
    private float SelEndY;
    private bool SelectionStarted;

    /// <summary>
    /// Called with a handler name when the user asks to open the handler of the selected link; when
    /// unset, those menu items do nothing.
    /// </summary>
    public Action<string> OpenHandler;

    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem miAddState;
    private ToolStripMenuItem miCreateLink;
    private ToolStripMenuItem miDeleteState;
    private ToolStripMenuItem miSpecify;
    private TextBox edStringValue;
    private ContextMenuStrip contextMenuStrip2;
    private ToolStripMenuItem свойстваToolStripMenuItem;
    private ToolStripMenuItem miKernel;
    private ToolStripMenuItem startToolStripMenuItem;
    private ToolStripMenuItem stopToolStripMenuItem;
    private ToolStripMenuItem activateToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripMenuItem декларативныйToolStripMenuItem;
    private ToolStripMenuItem cToolStripMenuItem;
    private ToolStripMenuItem нетОбработчикаToolStripMenuItem;
    private ToolStripMenuItem miLinkToEndState;
    private ToolStripMenuItem miDeleteLink;
    private ContextMenuStrip contextMenuStrip3;
    private ToolStripMenuItem перейтиToolStripMenuItem;
    private ToolStripMenuItem miColor;
    private ToolStripMenuItem красныйToolStripMenuItem;
    private ToolStripMenuItem сиреневыйToolStripMenuItem;
    private ToolStripMenuItem синийToolStripMenuItem;
    private ToolStripMenuItem черныйToolStripMenuItem;
    private ToolStripMenuItem оранжевыйToolStripMenuItem;
    private ToolStripMenuItem серыйeventToolStripMenuItem;
    private ToolStripMenuItem зеленыйPositiveEventToolStripMenuItem;
    private ToolStripMenuItem miDeleteValentPoint;

    /// <summary>
    /// Source of state ObjectIds; CreateState increments before assigning, so the three default
    /// states get ids 2, 3 and 4, and after a load new ids continue above the largest loaded id.
    /// </summary>
    private int FIdCounter = 1;
    /// <summary>
    /// Protocol prefixes listed at the top left of the canvas and stripped from link labels by
    /// SimplifyMessageName.
    /// </summary>
    private readonly List<string> FProtocols = new List<string>();
    private readonly List<State> FStates = new List<State>();
    private readonly List<Link> FLinks = new List<Link>();
    /// <summary>
    /// Becomes true once the user types into edStringValue; while true, arrow keys edit text
    /// instead of moving the state, and the gold label handle is hidden.
    /// </summary>
    private bool FTextEditingStarted = false;
    /// <summary>
    /// Undo list of model trees; its last entry always mirrors the most recently committed state of
    /// the model.
    /// </summary>
    private readonly List<MetaTextLine> FSnapshots = new List<MetaTextLine>();
    private IContainer components = null;

    /// <summary>
    /// Seeds a new diagram with Start, an End state and a postponing Idle state, linked Start to
    /// Idle on Kernel.Start and Idle to End on Kernel.Stop, plus a Default self-loop on Idle.
    /// </summary>
    public EditingControl()
    {
      InitializeComponent();
      State state1 = CreateState();
      state1.Height = 50;
      state1.Width = 50;
      state1.Name = "Start";
      state1.Kind = StateKind.Initial;
      state1.X = 100;
      state1.Y = 100;


      State state2 = CreateState();
      state2.Height = 50;
      state2.Width = 50;
      state2.Name = "End";
      state2.Kind = StateKind.End;
      state2.X = 410;
      state2.Y = 400;

      State state3 = CreateState();
      state3.Height = 50;
      state3.Width = 50;
      state3.Name = "Idle";
      state3.Kind = StateKind.Intermidiate;
      state3.X = 400;
      state3.Y = 100;
      state3.IsPostpone = true;

      // The links returned by AddLink are also put in FLinks, because drawing, hit testing, saving
      // and descriptor generation iterate FLinks only.
      FLinks.Add(state1.AddLink(state3, "Kernel.Start", 0, 180));
      FLinks.Add(state3.AddLink(state2, "Kernel.Stop", 90, 270));

      FStates.Add(state1);
      FStates.Add(state2);
      FStates.Add(state3);

      FLinks.Add(state3.AddLink(state3,"Default", 10,20));

      // No handler can be subscribed yet inside the constructor, so this assignment selects Start
      // without notifying anyone.
      SelectedState = state1;

      // The text box stays a child control so it can take keyboard focus and typing, but it sits
      // far off-screen so it is never seen.
      edStringValue.Left = -1000;

      FProtocols.Add("Kernel");

      // Records the seeded model as the first undo entry; a single entry leaves IsChanged false.
      StoreSnapshot();
    }

    /// <summary>
    /// Appends the current model to the undo list unless it equals the last entry, so clicks that
    /// move nothing add no entry; once two or more entries exist, the model is flagged as changed.
    /// </summary>
    private void StoreSnapshot()
    {
      MetaTextLine snapshot = MakeSnapshot();
      if (FSnapshots.Count > 0)
      {
        if (MetaTextLine.IsEqual(FSnapshots[FSnapshots.Count - 1], snapshot))
          return;
      }
      FSnapshots.Add(snapshot);
      if (FSnapshots.Count > 1)
        IsChanged = true;
    }

    /// <summary>
    /// A loaded model becomes the only undo snapshot and counts as unchanged.
    /// </summary>
    private void ResetSnapshots()
    {
      FSnapshots.Clear();
      StoreSnapshot();
      IsChanged = false;
    }

    /// <summary>
    /// Set when an edit stores a new snapshot or undo restores one; cleared by loading.
    /// </summary>
    public bool IsChanged { get; set; }

    /// <summary>
    /// Gives each new state the next id, e.g. a counter of 4 yields a state with id 5.
    /// </summary>
    private State CreateState()
    {
      var state = new State();
      FIdCounter++;
      state.ObjectId = FIdCounter;
      return state;
    }

    /// <summary>
    /// Returns the first End state in list order; if there is none, creates a 50x50 End state at
    /// (100, 100) and adds it to the model.
    /// </summary>
    private State FindEndState()
    {
      foreach (State obj in FStates)
        if (obj.Kind == StateKind.End)
          return obj;
      State state = CreateState();
      state.Height = 50;
      state.Width = 50;
      state.Name = "End";
      state.Kind = StateKind.End;
      state.X = 100;
      state.Y = 100;
      FStates.Add(state);
      return state;
    }

    /// <summary>
    /// The add and remove accessors retry the compare-exchange until no other thread has replaced
    /// the delegate between the read and the swap, so concurrent subscriptions are not lost.
    /// </summary>
    public event EventHandler<ObjectSelectedEventArgs> ObjectSelected
    {
      add
      {
        EventHandler<ObjectSelectedEventArgs> objectSelected;
        EventHandler<ObjectSelectedEventArgs> comparand;
        EventHandler<ObjectSelectedEventArgs> eventHandler;
        do
        {
          comparand = objectSelected = FObjectSelected;
          eventHandler = (EventHandler<ObjectSelectedEventArgs>) Delegate.Combine(comparand, value);
          objectSelected = System.Threading.Interlocked.CompareExchange(ref FObjectSelected, eventHandler, comparand);
        } while (objectSelected != comparand);
      }
      remove
      {
        EventHandler<ObjectSelectedEventArgs> objectSelected;
        EventHandler<ObjectSelectedEventArgs> comparand;
        EventHandler<ObjectSelectedEventArgs> eventHandler;
        do
        {
          comparand = objectSelected = FObjectSelected;
          eventHandler = (EventHandler<ObjectSelectedEventArgs>) Delegate.Remove(comparand, value);
          objectSelected =
            System.Threading.Interlocked.CompareExchange(ref FObjectSelected, eventHandler, comparand);
        } while (objectSelected != comparand);
      }
    }

    /// <summary>
    /// MainProtocol is stored in snapshots and used by WriteStateMachine to qualify event names
    /// that contain no dot; MachineName is also stored in snapshots.
    /// </summary>
    public string MainProtocol { get; set; }
    public string MachineName { get; set; }

    /// <summary>
    /// Setting this raises ObjectSelected with the new value, including null when the selection is
    /// cleared.
    /// </summary>
    public IConnectable SelectedState
    {
      get { return FSelectedState; }
      set
      {
        FSelectedState = value;
        if (FObjectSelected != null)
          FObjectSelected(this, new ObjectSelectedEventArgs(value));
      }
    }

    /// <summary>
    /// A state whose anchor points are drawn while a link end is dragged over it; MouseUp clears
    /// it.
    /// </summary>
    public State HighLightedState { get; set; }

    public Link SelectedLink
    {
      get { return FSelectedLink; }
      set
      {
        FSelectedLink = value;
        if (FObjectSelected != null)
          FObjectSelected(this, new ObjectSelectedEventArgs(value));
      }
    }

    private void EditingControl_Paint(object sender, PaintEventArgs e)
    {
      RedrawMachine(e.Graphics);
    }

    /// <summary>
    /// Paints in a fixed order so later items lie on top: background, grid, rubber band, protocol
    /// list, states, then links above the states, and last the anchor points of the highlighted
    /// state; SavePng reuses it to draw into a bitmap.
    /// </summary>
    private void RedrawMachine(Graphics g)
    {
      g.InterpolationMode = InterpolationMode.High;
      g.SmoothingMode = SmoothingMode.AntiAlias;
      g.FillRectangle(Brushes.White, ClientRectangle);
      int x;
      // One counter draws both the vertical line at offset x and the horizontal line at the same
      // offset, stepping 10 pixels, e.g. 0, 10 … 600 on a control 602 pixels wide.
      for (x = 0; x < Width; x += 10)
      {
        g.DrawLine(FGridPen, x, 0, x, Height);
        g.DrawLine(FGridPen, 0, x, Width, x);
      }
      if (SelectionStarted)
      {
        RectangleF selectionRect = GetSelectionRect();
        g.FillRectangle(FSelectionBrush, selectionRect);
        g.DrawRectangle(FSelectionPen, selectionRect.X, selectionRect.Y, selectionRect.Width, selectionRect.Height);
      }
      // Each protocol row is a 16x16 icon at x 2 with its name at x 20, and rows start at y 4 and
      // are 17 pixels apart.
      int y = 4;
      foreach (string protocol in FProtocols)
      {
        g.DrawImage(Resources.protocol, 2, y, 16, 16);
        g.DrawString(protocol, FLinkName1, FStateNameBrush, 20, y);
        y += 17;
      }
      foreach (State state in FStates)
      {
        DrawState(state, g);
      }
      foreach (Link link in FLinks)
      {
        DrawLink(link, g);
      }
      if (HighLightedState != null)
      {
        foreach (PointF point in HighLightedState.ValentPoints())
        {
          g.FillRectangle(FValentPointBrush, point.X - 2, point.Y - 2, 4, 4);
          g.DrawRectangle(FValentPoint1, point.X - 2, point.Y - 2, 4, 4);
        }
      }
    }

    /// <summary>
    /// File.OpenWrite does not truncate an existing file, so the old file is deleted first;
    /// otherwise a shorter text would leave the old file's tail behind it.
    /// </summary>
    public void SaveToFile(string fname)
    {
      MetaTextLine machine = MakeSnapshot();

      if (File.Exists(fname)) File.Delete(fname);
      using (TextWriter textWriter = new StreamWriter(File.OpenWrite(fname), Encoding.GetEncoding(1251)))
      {
        textWriter.Write(machine.Serialize(""));
      }
    }

    /// <summary>
    /// Reads the whole file, splits it into lines on '\n' (any '\r' stays at the line end and is
    /// removed by the trims in ValidateUnitext), builds the indentation tree, and restores its
    /// Machine node. It then resets undo, so the loaded model counts as unchanged.
    /// </summary>
    public void LoadFromFile(string fname)
    {
      FIdCounter = 0;

      string unitext;

      // FileShare.ReadWrite lets the file be opened even while another process holds it open for
      // writing.
      using (TextReader textReader = new StreamReader(File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.GetEncoding(1251)))
      {
        unitext = textReader.ReadToEnd();
      }
      var lines = new List<string>();
      lines.AddRange(unitext.Split('\n'));
      MetaTextLine validated = ValidateUnitext(lines);

      RestoreSnapshot(validated.QueryNode("Machine"));
      ResetSnapshots();
    }

    /// <summary>
    /// Links can only attach to states, so the lookup searches FStates alone and returns null for
    /// an unknown id.
    /// </summary>
    private IConnectable FindConnectableById(int id)
    {
      State state;
      state = FindStateById(id);
      return state;
    }

    /// <summary>
    /// The converters below return defaults for a missing node: an empty string, 0 for float and
    /// double, black for colour, -1 for int, and false for bool.
    /// </summary>
    private static string UniTextLineValueToString(MetaTextLine l)
    {
      return l != null ? l.KeyValue : "";
    }

    private static float UniTextLineValueToSingle(MetaTextLine l)
    {
      // Floats are parsed with the invariant culture to match how MakeSnapshot writes them, so
      // "12.5" reads the same under any locale.
      return l != null ? float.Parse(l.KeyValue, CultureInfo.InvariantCulture) : 0;
    }

    private static Color UniTextLineValueToColor(MetaTextLine l)
    {
      return ColorTranslator.FromHtml(l != null ? l.KeyValue : "#000000");
    }

    private State FindStateById(int id)
    {
      return FStates.Find(x => x.ObjectId == id);
    }

    private static double UniTextLineValueToDouble(MetaTextLine l)
    {
      return l != null ? Convert.ToDouble(l.KeyValue) : 0;
    }

    private static int UniTextLineValueToInt(MetaTextLine l)
    {
      return l != null ? Convert.ToInt32(l.KeyValue) : -1;
    }

    private static bool UniTextLineValueToBool(MetaTextLine l)
    {
      return l != null && Convert.ToBoolean(l.KeyValue);
    }

    /// <summary>
    /// Builds a tree from two-space indentation under a self-parented root, so climbing parents
    /// stops at the root. Lines starting with ';' or '|' are skipped, and a line indented more than
    /// two spaces deeper than the current one is ignored. Reading stops at the first non-blank line
    /// that follows a blank line.
    /// </summary>
    private static MetaTextLine ValidateUnitext(IReadOnlyList<string> lines)
    {
      var result = new MetaTextLine(0, "");
      result.Parent = result;
      MetaTextLine current = result;
      int count = lines.Count;
      int parentLength = 0;
      bool emptyLine = false;
      for (int i = 0; i < count; i++)
      {
        string target = lines[i];
        // Trim also removes a trailing '\r', so a line holding only "\r" counts as blank.
        if (target.Trim() == "")
        {
          emptyLine = true;
        }
        else
        {
          if (emptyLine)
            return result;
          emptyLine = false;
          int length = target.Length;
          int start = 0;
          while (start < length && target[start] == ' ')
          {
            start++;
          }
          string full = target.Trim();
          if (!full.StartsWith(";") && !full.StartsWith("|"))
            if (start > parentLength)
            {
              if (start != parentLength + 2)
                continue;
              parentLength = start;
              current = new MetaTextLine(i, target, current);
            }
            else if (start < parentLength)
            {
              // Going shallower climbs (levels + 1) parents to reach the new node's parent.
              // Example: at indent 6 under Machine/States/001, a line at indent 2 gives count1 =
              // 2, so three steps lead from the Name node to 001, then States, then Machine, and
              // the new node is added under Machine.
              int count1 = (parentLength - start)/2;
              parentLength = start;

              for (int r = 0; r <= count1; r++)
              {
                current = current.Parent;
              }

              current = new MetaTextLine(i, target, current);
            }
            else if (start == parentLength)
            {
              // Same indent makes a sibling of the previous node; at the top level, the root's
              // self-parent puts the first line under the root.
              current = new MetaTextLine(i, target, current.Parent);
            }
          }
      }
      return result;
    }

    /// <summary>
    /// Draws the link as a smooth curve through its points, with an arrowhead only once the end is
    /// attached (FixedStop). The label is centred on the label point over a glow box, with the
    /// handler icon 16 pixels to its left. When the link is selected, its handles are drawn as
    /// well.
    /// </summary>
    private void DrawLink(Link l, Graphics g)
    {
      PointF[] points = l.GetPoints();
      var graphicsPath = new GraphicsPath();
      graphicsPath.AddCurve(points);
      Tuple<Pen, Pen> arrowPen = QueryArrowPen(l.Color);
      if (l.FixedStop)
        g.DrawPath(arrowPen.Item2, graphicsPath);
      else
        g.DrawPath(arrowPen.Item1, graphicsPath);
      PointF labelPoint = l.GetLabelPoint();
      string eventName = SimplifyMessageName(l.EventName);
      // A label that still has a dot after the protocol prefix is stripped is split at the last
      // dot: the prefix goes in small type above and the name below, e.g. "Net.Rx.Data" shows
      // "Net.Rx" over "Data". A leading dot (index 0) keeps the label on one line.
      int index = eventName.LastIndexOf('.');
      float x;
      float y;
      if (index > 0)
      {
        string protocol = eventName.Substring(0, index);
        string name = eventName.Substring(index + 1);
        SizeF textSize1 = TextRenderer.MeasureText(name, FLinkName1);
        SizeF textSize2 = TextRenderer.MeasureText(protocol, FProtocolName);
        x = labelPoint.X - Math.Max(textSize1.Width, textSize2.Width)/2;
        y = labelPoint.Y - (textSize1.Height + textSize2.Height)/2;


        g.FillRectangle(FGlowBrush, x, y, Math.Max(textSize1.Width, textSize2.Width), textSize1.Height + textSize2.Height);
        g.DrawString(protocol, FProtocolName, Brushes.Black, new PointF(x, y));
        g.DrawString(name, FLinkName1, Brushes.Black, new PointF(x, y + textSize2.Height));
      }
      else
      {
        SizeF textSize = TextRenderer.MeasureText(eventName, FLinkName1);
        x = labelPoint.X - textSize.Width/2;
        y = labelPoint.Y - textSize.Height/2;

        g.FillRectangle(FGlowBrush, x, y, textSize.Width, textSize.Height);
        g.DrawString(eventName, FLinkName1, Brushes.Black, new PointF(x, y));
      }

      // The icon indicates the handler kind: thunder for Cpp, the event-processor image for
      // Declarative, and none for None.
      switch (l.Kind)
      {
        case HandlerKind.None:
          break;
        case HandlerKind.Cpp:
          g.DrawImage(Resources.thunder, x - 16, y);
          break;
        case HandlerKind.Declarative:
          g.DrawImage(Resources.eventProcessor, x - 16, y);
          break;
      }

      if (l.IsSelected)
      {
        foreach (PointF point in l.GetPoints())
        {
          g.FillRectangle(FValentPointBrush, point.X - 2, point.Y - 2, 4, 4);
          g.DrawRectangle(FValentPoint1, point.X - 2, point.Y - 2, 4, 4);
        }
        if (l.HighLightStart)
        {
          PointF initial = l.GetStartPoint();
          g.FillRectangle(FValentPointSelectedBrush, initial.X - 2, initial.Y - 2, 4, 4);
          g.DrawRectangle(FValentPointSelected, initial.X - 2, initial.Y - 2, 4, 4);
        }
        if (l.HighLightStop)
        {
          PointF initial = l.GetStopPoint();
          g.FillRectangle(FValentPointSelectedBrush, initial.X - 2, initial.Y - 2, 4, 4);
          g.DrawRectangle(FValentPointSelected, initial.X - 2, initial.Y - 2, 4, 4);
        }
        PointF point1 = l.GetLabelPoint();
        // The gold label handle is hidden while the user is typing into the label.
        if (!FTextEditingStarted)
        {
          g.FillRectangle(FValentPointTextBrush, point1.X - 2, point1.Y - 2, 4, 4);
          g.DrawRectangle(FValentPointText, point1.X - 2, point1.Y - 2, 4, 4);
        }
      }
    }

    /// <summary>
    /// Strips the first protocol in FProtocols whose name plus a dot starts the event name, e.g.
    /// "Kernel.Start" becomes "Start"; null or empty gives "", and names with no listed prefix are
    /// returned unchanged.
    /// </summary>
    private string SimplifyMessageName(string p)
    {
      if (string.IsNullOrEmpty(p))
        return "";
      foreach (string fProtocol in FProtocols)
      {
        if (p.StartsWith(fProtocol + "."))
          return p.Substring((fProtocol + ".").Length);
      }
      return p;
    }

    /// <summary>
    /// Fills the ellipse white so the grid does not show through, draws the border by kind, and
    /// centres the name in TextRect. A selected state also shows its anchor points and a selection
    /// frame with eight handles at the corners and edge midpoints; their positions must match the
    /// hit tests in MouseDown.
    /// </summary>
    private static void DrawState(State state, Graphics g)
    {
      g.FillEllipse(Brushes.White, state.X, state.Y, state.Width, state.Height);
      switch (state.Kind)
      {
        case StateKind.Initial:
          g.DrawEllipse(FInitialStateBorder, state.X, state.Y, state.Width, state.Height);
          break;
        case StateKind.End:
          g.DrawEllipse(FEndStateBorder, state.X, state.Y, state.Width, state.Height);
          // The inner ring of an end state is inset 4 pixels on each side, so it is 8 pixels
          // smaller in both dimensions.
          g.DrawEllipse(FEndStateBorder2, state.X + 4, state.Y + 4, state.Width - 8, state.Height - 8);
          break;
        case StateKind.Intermidiate:
          if (state.IsPostpone)
            g.DrawEllipse(FIntermidiateStateBorderPostpone, state.X, state.Y, state.Width, state.Height);
          else
            g.DrawEllipse(FIntermidiateStateBorder, state.X, state.Y, state.Width, state.Height);
          break;
      }
      var stringFormat = new StringFormat();
      stringFormat.LineAlignment = StringAlignment.Center;
      stringFormat.Alignment = StringAlignment.Center;
      g.DrawString(state.Name, FStateName, FStateNameBrush, state.TextRect, stringFormat);
      if (state.IsSelected)
      {
        foreach (PointF point in state.ValentPoints())
        {
          g.FillRectangle(FValentPointBrush, point.X - 2, point.Y - 2, 4, 4);
          g.DrawRectangle(FValentPoint1, point.X - 2, point.Y - 2, 4, 4);
        }
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X, state.SelectionRect.Y, state.SelectionRect.Width,
          state.SelectionRect.Height);

        g.FillRectangle(FValentPointBrush, state.SelectionRect.X - 2, state.SelectionRect.Y - 2, 4, 4);
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X - 2, state.SelectionRect.Y - 2, 4, 4);

        g.FillRectangle(FValentPointBrush, state.SelectionRect.X - 2, state.SelectionRect.Y - 2 + state.SelectionRect.Height, 4, 4);
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X - 2, state.SelectionRect.Y + state.SelectionRect.Height - 2, 4, 4);

        g.FillRectangle(FValentPointBrush, state.SelectionRect.X - 2 + state.SelectionRect.Width, state.SelectionRect.Y - 2 + state.SelectionRect.Height,
          4, 4);
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X - 2 + state.SelectionRect.Width, state.SelectionRect.Y + state.SelectionRect.Height - 2,
          4, 4);

        g.FillRectangle(FValentPointBrush, state.SelectionRect.X - 2 + state.SelectionRect.Width, state.SelectionRect.Y - 2, 4, 4);
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X - 2 + state.SelectionRect.Width, state.SelectionRect.Y - 2, 4, 4);

        g.FillRectangle(FValentPointBrush, state.SelectionRect.X + state.SelectionRect.Width/2 - 2, state.SelectionRect.Y - 2, 4, 4);
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X + state.SelectionRect.Width/2 - 2, state.SelectionRect.Y - 2, 4, 4);

        g.FillRectangle(FValentPointBrush, state.SelectionRect.X + state.SelectionRect.Width / 2 - 2, state.SelectionRect.Y - 2 + state.SelectionRect.Height, 4, 4);
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X + state.SelectionRect.Width / 2 - 2, state.SelectionRect.Y + state.SelectionRect.Height - 2, 4, 4);

        g.FillRectangle(FValentPointBrush, state.SelectionRect.X - 2 + state.SelectionRect.Width, state.SelectionRect.Y - 2 + state.SelectionRect.Height/2, 4, 4);
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X - 2 + state.SelectionRect.Width, state.SelectionRect.Y + state.SelectionRect.Height / 2 - 2, 4, 4);

        g.FillRectangle(FValentPointBrush, state.SelectionRect.X - 2, state.SelectionRect.Y - 2 + state.SelectionRect.Height/2, 4, 4);
        g.DrawRectangle(FValentPoint1, state.SelectionRect.X - 2, state.SelectionRect.Y - 2 + state.SelectionRect.Height/2, 4, 4);
      }
    }

    /// <summary>
    /// Creates the pen pair for a colour on first use and caches it, so each colour is built once
    /// for the lifetime of the process. Both pens are 4 px wide, and the second adds a 6x6 arrow
    /// cap with a triangular base.
    /// </summary>
    private static Tuple<Pen, Pen> QueryArrowPen(Color c)
    {
      Tuple<Pen, Pen> result;
      if (ArrowPens.TryGetValue(c, out result))
        return result;
      var p1 = new Pen(c, 4f);
      var p2 = new Pen(c, 4f);
      var arrow = new AdjustableArrowCap(6.0f,6.0f);
      arrow.BaseCap = LineCap.Triangle;
      p2.CustomEndCap = arrow;
      result = new Tuple<Pen, Pen>(p1, p2);
      ArrowPens.Add(c, result);
      return result;
    }

    /// <summary>
    /// The drag in progress: MoveMode 0 moves the selected states, 1–8 resize through the handles
    /// clockwise from top-left, 9 drags bend point PointIndex, 10 and 11 drag the link's start and
    /// end, 12 is a press on a link body waiting to add a bend point, and 14 moves the label.
    /// </summary>
    private bool MoveStarted { get; set; }
    private int MoveMode { get; set; }
    private int PointIndex { get; set; }

    /// <summary>
    /// Chooses the interaction in priority order: a handle of the selected state, then the bend,
    /// end or label handles of the selected link, then that link's body. Next comes any link by
    /// curve or label, then any state, and last an empty-area rubber band. Each early return keeps
    /// the current selection untouched.
    /// </summary>
    private void EditingControl_MouseDown(object sender, MouseEventArgs e)
    {
      SelectionStarted = false;
      FTextEditingStarted = false;
      if (e.Button == MouseButtons.Right)
        FMenuStart = e.Location;

      if (SelectedState != null)
      {
        RectangleF r = SelectedState.SelectionRect;
        // Each handle hit box is 5 pixels square (±2 inclusive), e.g. a frame at X = 100 catches
        // clicks from 98 to 102.
        if (e.X >= r.X - 2 && e.X <= r.X + 2 && (e.Y >= r.Y - 2 && e.Y <= r.Y + 2))
        {
          Cursor = Cursors.SizeNWSE;
          MoveMode = 1;
          MoveStarted = true;
          return;
        }

        if (e.X >= r.X + r.Width/2 - 2 && e.X <= r.X + r.Width/2 + 2 && (e.Y >= r.Y - 2 && e.Y <= r.Y + 2))
        {
          Cursor = Cursors.SizeNS;
          MoveMode = 2;
          MoveStarted = true;
          return;
        }

        if (e.X >= r.X + r.Width/2 - 2 && e.X <= r.X + r.Width/2 + 2 && (e.Y >= r.Y + r.Height - 2 && e.Y <= r.Y + r.Height + 2))
        {
          Cursor = Cursors.SizeNS;
          MoveMode = 6;
          MoveStarted = true;
          return;
        }


        if (e.X >= r.X - 2 && e.X <= r.X + 2 && (e.Y >= r.Y + r.Height/2 - 2 && e.Y <= r.Y + r.Height/2 + 2))
        {
          Cursor = Cursors.SizeWE;
          MoveMode = 8;
          MoveStarted = true;
          return;
        }

        if (e.X >= r.X + r.Width - 2 && e.X <= r.X + r.Width + 2 && (e.Y >= r.Y + r.Height / 2 - 2 && e.Y <= r.Y + r.Height / 2 + 2))
        {
          Cursor = Cursors.SizeWE;
          MoveMode = 4;
          MoveStarted = true;
          return;
        }

        if (e.X >= r.X + r.Width - 2 && e.X <= r.X + r.Width + 2 && (e.Y >= r.Y - 2 && e.Y <= r.Y + 2))
        {
          Cursor = Cursors.SizeNESW;
          MoveMode = 3;
          MoveStarted = true;
          return;
        }

        if (e.X >= r.X + r.Width - 2 && e.X <= r.X + r.Width + 2 && (e.Y >= r.Y + r.Height - 2 && e.Y <= r.Y + r.Height + 2))
        {
          Cursor = Cursors.SizeNWSE;
          MoveMode = 5;
          MoveStarted = true;
          return;
        }
        if (e.X >= r.X - 2 && e.X <= r.X + 2 && (e.Y >= r.Y + r.Height - 2 && e.Y <= r.Y + r.Height + 2))
        {
          Cursor = Cursors.SizeNESW;
          MoveMode = 7;
          MoveStarted = true;
          return;
        }
        // No handle was hit, so the press falls through to link and object hit tests.
        MoveMode = 0;
      }

      if (SelectedLink != null)
      {
        int index = 0;
        foreach (PointF p in SelectedLink.GetBreakPoints())
        {
          if (e.X >= p.X - 2 && e.X <= p.X + 2 && (e.Y >= p.Y - 2 && e.Y <= p.Y + 2))
          {
            Cursor = FMoveCursor;
            MoveMode = 9;
            MoveStarted = true;
            PointIndex = index;
            return;
          }
          index++;
        }

        PointF pp = SelectedLink.GetStartPoint();

        if (e.X >= pp.X - 2 && e.X <= pp.X + 2 && (e.Y >= pp.Y - 2 && e.Y <= pp.Y + 2))
        {
          Cursor = FMoveCursor;
          MoveMode = 10;
          MoveStarted = true;
          return;
        }

        pp = SelectedLink.GetStopPoint();

        if (e.X >= pp.X - 2 && e.X <= pp.X + 2 && (e.Y >= pp.Y - 2 && e.Y <= pp.Y + 2))
        {
          Cursor = FMoveCursor;
          MoveMode = 11;
          MoveStarted = true;
          return;
        }

        pp = SelectedLink.GetLabelPoint();

        if (e.X >= pp.X - 2 && e.X <= pp.X + 2 && (e.Y >= pp.Y - 2 && e.Y <= pp.Y + 2))
        {
          Cursor = FMoveCursor;
          MoveMode = 14;
          MoveStarted = true;
          return;
        }

        // Pressing the body of the already selected link with the left button arms mode 12, so the
        // first move inserts a bend point; a right press just keeps the selection so the context
        // menu can act on it.
        var aLink = FindLink(e.X, e.Y);

        if (aLink == SelectedLink)
        {
          if (e.Button == MouseButtons.Left)
          {
            Cursor = FMoveCursor;
            MoveMode = 12;
            MoveStarted = true;
          }
          return;
        }
      }

      // From here on any focused state is dropped, so a click on a state reselects it and reloads
      // its name into the text box.
      if (SelectedState != null)
      {
        SelectedState.IsSelected = false;
        SelectedState = null;
      }

      // The curve is tested before the label box, so where they overlap the link whose curve
      // passes nearby wins.
      var link = FindLink(e.X, e.Y) ?? FindLinkByLabel(e.X, e.Y);

      if (link != null)
      {
        if (link != SelectedLink)
        {
          if (SelectedLink != null) SelectedLink.IsSelected = false;
          link.IsSelected = true;
          SelectedLink = link;
          edStringValue.Text = SelectedLink.EventName;
          edStringValue.SelectAll();
          FTextEditingStarted = false;
          // A click on the handler icon that newly selects a link opens the handler menu at once.
          if (IsClickOnIcon(link, e.X, e.Y))
          {
            contextMenuStrip3.Show(this, e.X, e.Y);
          }
        }
        Invalidate();
      }
      else
      {
        IConnectable connectable = FindConnectable(e.X, e.Y);
        if (connectable != null)
        {
          if (SelectedLink != null)
          {
            SelectedLink.IsSelected = false;
            SelectedLink = null;
          }
          if (connectable != SelectedState)
          {
            if (!connectable.IsSelected)
            {
              if (SelectedState != null)
              {
                // Shift alone keeps the previously focused state selected, so several states can
                // be dragged together; ModifierKeys is compared exactly, so Shift+Ctrl does not
                // count.
                if (ModifierKeys != Keys.Shift)
                  SelectedState.IsSelected = false;
              }
              connectable.IsSelected = true;
            }
            SelectedState = connectable;
            edStringValue.Text = SelectedState.Name;
            edStringValue.SelectAll();
            FTextEditingStarted = false;
            Invalidate();
            FStartX = e.X;
            FStartY = e.Y;
          }
          // Mode 0 with MoveStarted makes MouseMove drag every state whose IsSelected is set.
          MoveMode = 0;
          MoveStarted = true;
        }
        else
        {
          // An empty-area press starts a rubber band; without Shift it first clears all selection
          // flags.
          SelectedLink = null;
          SelStartX = e.X;
          SelStartY = e.Y;
          SelEndX = e.X;
          SelEndY = e.Y;

          SelectionStarted = true;
          if (ModifierKeys != Keys.Shift) ClearSelection();
        }
      }
    }

    /// <summary>
    /// Repeats the label layout of DrawLink and reports whether the point lies strictly inside the
    /// 16x16 icon box just left of the label.
    /// </summary>
    private bool IsClickOnIcon(Link l, float x, float y)
    {
      PointF labelPoint = l.GetLabelPoint();
      string eventName = SimplifyMessageName(l.EventName);

      int index = eventName.LastIndexOf('.');
      float px;
      float py;
      float width = 16;
      float height = 16;

      if (index > 0)
      {
        string protocol = eventName.Substring(0, index);
        string name = eventName.Substring(index + 1);
        SizeF textSize1 = TextRenderer.MeasureText(name, FLinkName1);
        SizeF textSize2 = TextRenderer.MeasureText(protocol, FProtocolName);
        px = labelPoint.X - Math.Max(textSize1.Width, textSize2.Width) / 2;
        py = labelPoint.Y - (textSize1.Height + textSize2.Height) / 2;
      }
      else
      {
        SizeF textSize = TextRenderer.MeasureText(eventName, FLinkName1);
        px = labelPoint.X - textSize.Width / 2;
        py = labelPoint.Y - textSize.Height / 2;
      }

      px = px - 16;

      if (x > px && x < (px + width) && (y > py && y < py + height))
        return true;
      return false;
    }

    /// <summary>
    /// Returns the first link whose label box contains the point; the box is the drawn text block,
    /// widened 16 pixels to the left when an icon is shown.
    /// </summary>
    private Link FindLinkByLabel(float x, float y)
    {
      foreach (Link l in FLinks)
      {
        PointF labelPoint = l.GetLabelPoint();
        string eventName = SimplifyMessageName(l.EventName);

        int index = eventName.LastIndexOf('.');
        float px;
        float py;
        float width;
        float height;

        if (index > 0)
        {
          string protocol = eventName.Substring(0, index);
          string name = eventName.Substring(index + 1);
          SizeF textSize1 = TextRenderer.MeasureText(name, FLinkName1);
          SizeF textSize2 = TextRenderer.MeasureText(protocol, FProtocolName);
          px = labelPoint.X - Math.Max(textSize1.Width, textSize2.Width)/2;
          py = labelPoint.Y - (textSize1.Height + textSize2.Height)/2;
          width = Math.Max(textSize1.Width, textSize2.Width);
          height = textSize1.Height + textSize2.Height;
        }
        else
        {
          SizeF textSize = TextRenderer.MeasureText(eventName, FLinkName1);
          px = labelPoint.X - textSize.Width/2;
          py = labelPoint.Y - textSize.Height/2;
          width = textSize.Width;
          height = textSize.Height;
        }

        if (l.Kind != HandlerKind.None)
        {
          px = px - 16;
          width = width + 16;
        }

        if (x > px && x < (px + width) && (y > py && y < py + height))
          return l;
      }
      return null;
    }


    private void ClearSelection()
    {
      foreach (State state in FStates)
      {
        state.IsSelected = false;
      }
      foreach (Link link in FLinks)
      {
        link.IsSelected = false;
      }
    }

    private IConnectable FindConnectable(int x, int y)
    {
      IConnectable connectable = FindState(x, y);
      return connectable;
    }

    /// <summary>
    /// Returns the first state in list order that contains the point, so where states overlap, the
    /// one earliest in FStates wins.
    /// </summary>
    private State FindState(int x, int y)
    {
      foreach (State state in FStates)
      {
        if (state.ContainsPoint(x, y))
          return state;
      }
      return null;
    }

    /// <summary>
    /// Rebuilds each link's curve exactly as DrawLink does and returns the first link passing near
    /// the point.
    /// </summary>
    private Link FindLink(float x, float y)
    {
      foreach (Link link in FLinks)
      {
        var gp = new GraphicsPath();
        gp.AddCurve(link.GetPoints());
        if (IsPathContainsPoint(x, y, gp))
        {
          return link;
        }
      }
      return null;
    }

    /// <summary>
    /// Flattens the curve into a polyline with tolerance 0.1 and accepts any vertex within 5 pixels
    /// on both axes, a square test rather than a distance. Only vertices are checked, not the
    /// segments between them. Example: a vertex at (100, 200) matches a click at (103, 204).
    /// </summary>
    private static bool IsPathContainsPoint(float x, float y, GraphicsPath gp)
    {
      gp.Flatten(null, 0.1f);
      foreach (PointF p in gp.PathPoints)
      {
        float dx = Math.Abs(p.X - x);
        float dy = Math.Abs(p.Y - y);
        if (dx < 5.0f && dy < 5.0f) return true;
      }
      return false;
    }


    private void EditingControl_MouseMove(object sender, MouseEventArgs e)
    {
      if (MoveStarted && SelectedState != null)
      {
        switch (MoveMode)
        {
          case 0:
            {
              // The delta is old minus new and is then subtracted, so a mouse moving from x 100 to
              // 110 gives dx = -10 and shifts every selected state 10 pixels right.
              float dx = -e.X + FStartX;
              float dy = -e.Y + FStartY;
              foreach (State obj in FStates)
              {
                State state = obj;
                if (state.IsSelected)
                {
                  state.X -= dx;
                  state.Y -= dy;
                }
              }
              FStartX = e.X;
              FStartY = e.Y;
              Invalidate();
              Cursor = FMoveCursor;
            }
            break;
          default:
            // Modes 1–8 are passed to State.Resize together with the mouse event.
            SelectedState.Resize(MoveMode, e);
            Invalidate();
            break;
        }
      }
      else
      {
        // Link drags run only when no state is focused, which is why creating a link clears the
        // focused state.
        if (MoveStarted && SelectedLink != null)
        {
          switch (MoveMode)
          {
            case 9:
              SelectedLink.Move(MoveMode, PointIndex, e);
              Invalidate();
              break;
            case 10:
              // Over a state, the start snaps to the anchor point found near the cursor;
              // FindValentPoint returning -1 leaves the start where it was. Off any state, the end
              // moves freely and the highlight is cleared.
              State state = FindState(e.X, e.Y);
              if (state != null)
              {
                HighLightedState = state;
                double handle = state.FindValentPoint(e.X, e.Y);
                if (handle != -1)
                  SelectedLink.ConnectStart(handle, state);
              }
              else
              {
                SelectedLink.Move(MoveMode, 0, e);
                HighLightedState = null;
              }
              Invalidate();
              break;
            case 11:
              state = FindState(e.X, e.Y);
              if (state != null)
              {
                HighLightedState = state;
                double handle = state.FindValentPoint(e.X, e.Y);
                if (handle != -1)
                  SelectedLink.ConnectEnd(handle, state);
              }
              else
              {
                SelectedLink.Move(MoveMode, 0, e);
                HighLightedState = null;
              }
              Invalidate();
              break;
            case 12:
              // The new bend point is inserted at the cursor, and the mode switches to 9 so later
              // moves drag that same point.
              PointIndex = SelectedLink.AddBreakPoint(e.Location);
              SelectedLink.Move(MoveMode, PointIndex, e);
              MoveMode = 9;
              Invalidate();
              break;
            case 14:
              SelectedLink.MoveLabelPoint(e);
              Invalidate();
              break;
          }
        }

        // Cursor feedback: the move cursor over any state, resize cursors over the focused state's
        // handles, and the default cursor elsewhere.
        var findState = FindState(e.X, e.Y);

        if (findState != null)
          Cursor = FMoveCursor;
        else
        {
          if (SelectedState != null)
          {
            RectangleF r = SelectedState.SelectionRect;
            if (e.X >= r.X - 2 && e.X <= r.X + 2 && (e.Y >= r.Y - 2 && e.Y <= r.Y + 2))
            {
              Cursor = Cursors.SizeNWSE;
            }
            else if (e.X >= r.X + r.Width/2 - 2 && e.X <= r.X + r.Width/2 + 2 &&
                     (e.Y >= r.Y - 2 && e.Y <= r.Y + 2))
            {
              Cursor = Cursors.SizeNS;
            }
            else if (e.X >= r.X + r.Width/2 - 2 && e.X <= r.X + r.Width/2 + 2 &&
                     (e.Y >= r.Y + r.Height - 2 && e.Y <= r.Y + r.Height + 2))
            {
              Cursor = Cursors.SizeNS;
            }
            else if (e.X >= r.X - 2 && e.X <= r.X + 2 && (e.Y >= r.Y + r.Height/2 - 2 && e.Y <= r.Y + r.Height/2 + 2))
            {
              Cursor = Cursors.SizeWE;
            }
            else if (e.X >= r.X + r.Width - 2 && e.X <= r.X + r.Width + 2 &&
                     (e.Y >= r.Y + r.Height/2 - 2 && e.Y <= r.Y + r.Height/2 + 2))
            {
              Cursor = Cursors.SizeWE;
            }
            else if (e.X >= r.X + r.Width - 2 && e.X <= r.X + r.Width + 2 && (e.Y >= r.Y - 2 && e.Y <= r.Y + 2))
            {
              Cursor = Cursors.SizeNESW;
            }
            else if (e.X >= r.X + r.Width - 2 && e.X <= r.X + r.Width + 2 &&
                     (e.Y >= r.Y + r.Height - 2 && e.Y <= r.Y + r.Height + 2))
            {
              Cursor = Cursors.SizeNWSE;
            }
            else if (e.X >= r.X - 2 && e.X <= r.X + 2 && (e.Y >= r.Y + r.Height - 2 && e.Y <= r.Y + r.Height + 2))
            {
              Cursor = Cursors.SizeNESW;
            }
            else
            {
              Cursor = Cursors.Default;
            }
            // With a state focused, the method returns before the rubber-band update below, so
            // only an unfocused canvas extends the selection rectangle.
            return;
          }

          Cursor = Cursors.Default;
          if (SelectionStarted && e.Button == MouseButtons.Left)
          {
            SelEndX = e.X;
            SelEndY = e.Y;
            DetectSelected();
            Invalidate();
          }
        }
      }
    }

    /// <summary>
    /// Normalises the two drag corners into a positive rectangle, e.g. a drag from (50, 80) to (20,
    /// 10) gives X 20, Y 10, width 30, height 70.
    /// </summary>
    private RectangleF GetSelectionRect()
    {
      if (SelStartX < SelEndX)
        return new RectangleF(SelStartX, Math.Min(SelStartY, SelEndY), SelEndX - SelStartX, Math.Abs(SelEndY - SelStartY));
      return new RectangleF(SelEndX, Math.Min(SelStartY, SelEndY), SelStartX - SelEndX, Math.Abs(SelStartY - SelEndY));
    }

    /// <summary>
    /// Each call overwrites IsSelected on every state and link. A state counts as inside when its
    /// top-left corner is inside; a link counts when both its start and stop points are.
    /// </summary>
    private void DetectSelected()
    {
      RectangleF selectionRect = GetSelectionRect();
      foreach (State state in FStates)
      {
        state.IsSelected = state.X >= selectionRect.X && state.X <= selectionRect.X + selectionRect.Width &&
                           (state.Y >= selectionRect.Y && state.Y <= selectionRect.Y + selectionRect.Height);
      }
      foreach (Link link in FLinks)
      {
        PointF startPoint = link.GetStartPoint();
        PointF stopPoint = link.GetStopPoint();
        link.IsSelected = startPoint.X >= selectionRect.X && startPoint.X <= selectionRect.X + selectionRect.Width &&
                          (startPoint.Y >= selectionRect.Y && startPoint.Y <= selectionRect.Y + selectionRect.Height) &&
                          (stopPoint.X >= selectionRect.X && stopPoint.X <= selectionRect.X + selectionRect.Width) &&
                          (stopPoint.Y >= selectionRect.Y && stopPoint.Y <= selectionRect.Y + selectionRect.Height);
      }
    }

    private void EditingControl_MouseUp(object sender, MouseEventArgs e)
    {
      // Snapshots only when something is focused; StoreSnapshot skips identical trees, so a click
      // without an edit adds no undo entry.
      if (SelectedState != null || SelectedLink != null)
        StoreSnapshot();
      MoveStarted = false;
      HighLightedState = null;
      SelectionStarted = false;
      Invalidate();
    }

    /// <summary>
    /// Delete removes only the selected link, without a snapshot; the PreviewKeyDown handler does
    /// the same, and List.Remove ignores a link that is already gone.
    /// </summary>
    private void EditingControl_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Delete:
          if (SelectedLink != null)
          {
            RemoveLink(SelectedLink);
            Invalidate();
          }
          break;
      }
    }

    private void RemoveLink(Link link)
    {
      FLinks.Remove(link);
    }

    /// <summary>
    /// Adds a 100x100 intermediate state with its top-left corner at the right-click point; it gets
    /// the next id.
    /// </summary>
    private void добавитьСостояниеToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var state = CreateState();
      state.IsPostpone = false;
      state.Name = "State1";
      state.Kind = StateKind.Intermidiate;
      state.Width = 100;
      state.Height = 100;
      state.X = FMenuStart.X;
      state.Y = FMenuStart.Y;
      FStates.Add(state);
      Invalidate();
    }

    /// <summary>
    /// Sets the visible items for whatever lies under the right-click point. Over a state: Create
    /// Link, Delete (not for the initial state) and Link to End (not for an end state). Elsewhere:
    /// Delete Link and Colour; handler and Kernel submenus when a link with both ends attached is
    /// there, Add State otherwise, and Delete Bend Point when that link has one at the spot.
    /// </summary>
    private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
    {
      State state = FindState(FMenuStart.X, FMenuStart.Y);
      if (state != null)
      {
        miAddState.Visible = false;
        miCreateLink.Visible = true;
        miDeleteValentPoint.Visible = false;
        miDeleteState.Visible = state.Kind != StateKind.Initial;
        miLinkToEndState.Visible = state.Kind != StateKind.End;
        miSpecify.Visible = false;
        miKernel.Visible = false;
        miDeleteLink.Visible = false;
        miColor.Visible = false;
      }
      else
      {
        miDeleteLink.Visible = true;
        miLinkToEndState.Visible = false;
        miCreateLink.Visible = false;
        miDeleteState.Visible = false;
        miDeleteValentPoint.Visible = false;
        var l = FindLink(FMenuStart.X, FMenuStart.Y);
        if (l != null && l.FixedStart && l.FixedStop)
        {
          miSpecify.Visible = true;
          miKernel.Visible = true;
          miAddState.Visible = false;
        }
        else
        {
          miAddState.Visible = true;
          miSpecify.Visible = false;
          miKernel.Visible = false;
        }
        if (l != null)
        {
          if (l.HasValentPoint(FMenuStart.X, FMenuStart.Y))
            miDeleteValentPoint.Visible = true;
        }
        miColor.Visible = true;
      }
    }

    /// <summary>
    /// Starts a link at anchor 90 of the clicked state with a free end at the cursor, then arms
    /// mode 11 so moving the mouse drags the end until it snaps to a state. The focused state is
    /// cleared because MouseMove's state branch would otherwise take priority.
    /// </summary>
    private void miCreateLink_Click(object sender, EventArgs e)
    {
      State state = FindState(FMenuStart.X, FMenuStart.Y);
      if (state != null)
      {
        var link = new Link();
        link.ConnectStart(90, state);
        link.XTo = Cursor.Position.X;
        link.YTo = Cursor.Position.Y;
        FLinks.Add(link);
        MoveMode = 11;
        MoveStarted = true;
        if (SelectedLink != null)
        {
          SelectedLink.IsSelected = false;
        }
        SelectedLink = link;
        SelectedLink.IsSelected = true;
        if (SelectedState != null)
        {
          SelectedState.IsSelected = false;
          SelectedState = null;
        }
        Invalidate();
      }
    }

    private void miSpecify_Click(object sender, EventArgs e)
    {
      Invalidate();
    }

    /// <summary>
    /// A double-click loads the focused state's name or the selected link's event name into the
    /// hidden box, ready to be overwritten.
    /// </summary>
    private void EditingControl_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      if (SelectedState != null)
      {
        edStringValue.Text = SelectedState.Name;
        edStringValue.SelectAll();
        FTextEditingStarted = false;
        Invalidate();
      }
      if (SelectedLink != null)
      {
        edStringValue.Text = SelectedLink.EventName;
        edStringValue.SelectAll();
        FTextEditingStarted = false;
        Invalidate();
      }
    }

    /// <summary>
    /// Text goes live into the focused state's name, or if no state is focused, into the selected
    /// link's event name; it is committed to undo only when Return is released.
    /// </summary>
    private void edStringValue_TextChanged(object sender, EventArgs e)
    {
      if (SelectedState != null)
        SelectedState.Name = edStringValue.Text;
      else
      {
        if (SelectedLink != null)
          SelectedLink.EventName = edStringValue.Text;
      }
      Invalidate();
    }

    private void EditingControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Delete:
          if (SelectedLink != null)
          {
            RemoveLink(SelectedLink);
            Invalidate();
          }
          break;
      }
    }

    /// <summary>
    /// Until typing starts, arrow keys nudge the focused state by 4 pixels. Ctrl+Z undoes, and
    /// Return is suppressed so the multiline box adds no line break. Any other key, including Ctrl
    /// pressed on its own, switches to typing mode.
    /// </summary>
    private void edStringValue_KeyDown(object sender, KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Down:
          if (!FTextEditingStarted)
          {
            if (SelectedState != null)
              SelectedState.Y += 4f;
            Invalidate();
          }
          break;
        case Keys.Left:
          if (!FTextEditingStarted)
          {
            if (SelectedState != null)
              SelectedState.X -= 4f;
            Invalidate();
          }
          break;
        case Keys.Right:
          if (!FTextEditingStarted)
          {
            if (SelectedState != null)
              SelectedState.X += 4f;
            Invalidate();
          }
          break;
        case Keys.Up:
          if (!FTextEditingStarted)
          {
            if (SelectedState != null)
              SelectedState.Y -= 4f;
            Invalidate();
          }
          break;
        case Keys.Delete:
          if (SelectedLink != null)
          {
            RemoveLink(SelectedLink);
            Invalidate();
          }
          break;
        case Keys.Z:
          if (e.Control)
          {
            DoRestore();
          }
          break;

        case Keys.Return:
          e.SuppressKeyPress = true;
          break;

        default:
          FTextEditingStarted = true;
          break;
      }
    }


    /// <summary>
    /// Restores the last entry and drops it if others remain. Example: with [A, B], the first call
    /// restores B and leaves [A]; the next restores A and keeps it as the only entry.
    /// </summary>
    private void DoRestore()
    {
      if (FSnapshots.Count > 0)
      {
        RestoreSnapshot(FSnapshots[FSnapshots.Count - 1]);
        if (FSnapshots.Count > 1)
          FSnapshots.RemoveAt(FSnapshots.Count - 1);
        IsChanged = true;
      }
    }

    private void edStringValue_KeyUp(object sender, KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Down:
          break;
        case Keys.Left:
          break;
        case Keys.Right:
          break;
        case Keys.Up:
          break;
        case Keys.Delete:
          break;
        case Keys.Return:
          // Return ends typing, reselects the text so the next key replaces it, and commits the
          // rename as an undo entry.
          FTextEditingStarted = false;
          e.Handled = true;
          edStringValue.SelectAll();
          StoreSnapshot();
          Invalidate();
          break;

        case Keys.Z:
          if (e.Control)
            DoRestore();
          break;
        default:
          FTextEditingStarted = true;
          break;
      }
    }

    /// <summary>
    /// Stores the fully qualified name; the label still shows "Start" because SimplifyMessageName
    /// removes the listed Kernel prefix.
    /// </summary>
    private void startToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SelectedLink.EventName = "Kernel.Start";
      Invalidate();
    }

    private void stopToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SelectedLink.EventName = "Kernel.Stop";
      Invalidate();
    }

    private void activateToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SelectedLink.EventName = "Kernel.Activate";
      Invalidate();
    }

    /// <summary>
    /// The handler kind sets the icon drawn beside the label, and Declarative adds a Handler line
    /// to the generated descriptor.
    /// </summary>
    private void декларативныйToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SelectedLink.Kind = HandlerKind.Declarative;
      Invalidate();
    }

    private void cToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SelectedLink.Kind = HandlerKind.Cpp;
      Invalidate();
    }

    private void нетОбработчикаToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SelectedLink.Kind = HandlerKind.None;
      Invalidate();
    }

    /// <summary>
    /// Links the focused state to the end state, picking anchor values by the end state's quadrant
    /// relative to it. Example: state at (100, 100) and end at (410, 400) takes the first branch
    /// (45, 180). If either coordinate is equal, no branch matches and no link is added.
    /// </summary>
    private void miLinkToEndState_Click(object sender, EventArgs e)
    {
      if (SelectedState != null)
      {
        State state3 = FindEndState();
        if (SelectedState.X < state3.X && SelectedState.Y < state3.Y)
          FLinks.Add(((State) SelectedState).AddLink(state3, "Kernel.Stop", 45f, 180f));
        else if (SelectedState.X < state3.X && SelectedState.Y > state3.Y)
          FLinks.Add(((State) SelectedState).AddLink(state3, "Kernel.Stop", 315f, 180f));
        else if (SelectedState.X > state3.X && SelectedState.Y < state3.Y)
          FLinks.Add(((State) SelectedState).AddLink(state3, "Kernel.Stop", 135f, 315f));
        else if (SelectedState.X > state3.X && SelectedState.Y > state3.Y)
          FLinks.Add(((State) SelectedState).AddLink(state3, "Kernel.Stop", 180f, 45f));
        Invalidate();
      }
    }

    /// <summary>
    /// Serialises the model as a tree: Protocol, Name, then States keyed by id padded to three
    /// digits (7 becomes "007"), then Links keyed by list index with anchors, end ids, label
    /// position, bend points, event, colour name and handler. Snapshots for undo and files on disk
    /// both come from here.
    /// </summary>
    private MetaTextLine MakeSnapshot()
    {
      var snapshot = new MetaTextLine(0, "Machine");
      snapshot.AddChildren("Protocol", MainProtocol);
      snapshot.AddChildren("Name", MachineName);
      MetaTextLine stateList = snapshot.AddNode("States");
      int index = 0;
      foreach (State state in FStates)
      {
        MetaTextLine stateItem = stateList.AddNode(state.ObjectId.ToString().PadLeft(3, '0'));
        stateItem.AddChildren("Name", state.Name);
        stateItem.AddChildren("X", state.X.ToString(CultureInfo.InvariantCulture));
        stateItem.AddChildren("Y", state.Y.ToString(CultureInfo.InvariantCulture));
        stateItem.AddChildren("W", state.Width.ToString(CultureInfo.InvariantCulture));
        stateItem.AddChildren("H", state.Height.ToString(CultureInfo.InvariantCulture));
        stateItem.AddChildren("P", state.IsPostpone.ToString());
        stateItem.AddChildren("T", state.TimeOut.ToString());
        stateItem.AddChildren("IsPostpone", state.IsPostpone.ToString());
        stateItem.AddChildren("Kind", state.Kind.ToString());
        index++;
      }
      index = 0;
      MetaTextLine linkList = snapshot.AddNode("Links");
      foreach (Link l in FLinks)
      {
        MetaTextLine linkItem = linkList.AddNode(index.ToString().PadLeft(3, '0'));
        linkItem.AddChildren("VpF", l.ValentPointFrom.ToString(CultureInfo.InvariantCulture));
        linkItem.AddChildren("VpT", l.ValentPointTo.ToString(CultureInfo.InvariantCulture));
        // A link end that is not attached writes no F or T child, so on restore that end stays
        // unattached.
        if (l.From != null)
          linkItem.AddChildren("F", l.From.ObjectId.ToString());
        if (l.To != null)
           linkItem.AddChildren("T", l.To.ObjectId.ToString());
        linkItem.AddChildren("X", l.LabelX.ToString(CultureInfo.InvariantCulture));
        linkItem.AddChildren("Y", l.LabelY.ToString(CultureInfo.InvariantCulture));
        MetaTextLine points = linkItem.AddNode("Points");
        int n = 0;
        foreach (PointF p in l.BreakPoints)
        {
          MetaTextLine breakPoint = points.AddNode(n.ToString().PadLeft(3, '0'));
          breakPoint.AddChildren("X", p.X.ToString(CultureInfo.InvariantCulture));
          breakPoint.AddChildren("Y", p.Y.ToString(CultureInfo.InvariantCulture));
          n++;
        }
        linkItem.AddChildren("EventName", l.EventName);
        linkItem.AddChildren("C", l.Color.Name);

        linkItem.AddChildren("H", l.Kind);
        linkItem.AddChildren("HN", l.Handler);
        index++;
      }

      return snapshot;
    }

    /// <summary>
    /// Clears the model and selection, then reads Name, Protocol and States in that order; if any
    /// of them is missing, loading stops with an empty model. States are restored before links,
    /// because links look up their ends by id among the loaded states.
    /// </summary>
    private void RestoreSnapshot(MetaTextLine data)
    {
      FIdCounter = 0;
      SelectedState = null;
      SelectedLink = null;
      FStates.Clear();
      FLinks.Clear();
      Invalidate();

      MetaTextLine name = data.QueryNode("Name");
      if (name == null)
        return;
      MachineName = name.KeyValue;
      MetaTextLine protocol = data.QueryNode("Protocol");
      if (protocol == null)
        return;
      MainProtocol = protocol.KeyValue;
      MetaTextLine stateList = data.QueryNode("States");
      if (stateList == null)
        return;
      MetaTextLine linkList = data.QueryNode("Links");

      foreach (MetaTextLine stateItem in stateList.Nodes)
      {
        var state = new State();
        // The padded key parses back to the id ("007" gives 7), and the counter rises to the
        // largest id so new states do not reuse one.
        state.ObjectId = int.Parse(stateItem.Key);
        if (state.ObjectId> FIdCounter)
          FIdCounter= state.ObjectId;
        state.Name = UniTextLineValueToString(stateItem.QueryNode("Name"));
        state.X = UniTextLineValueToSingle(stateItem.QueryNode("X"));
        state.Y = UniTextLineValueToSingle(stateItem.QueryNode("Y"));
        state.Width = UniTextLineValueToSingle(stateItem.QueryNode("W"));
        state.Height = UniTextLineValueToSingle(stateItem.QueryNode("H"));
        state.IsPostpone = UniTextLineValueToBool(stateItem.QueryNode("P"));

        state.TimeOut = UniTextLineValueToInt(stateItem.QueryNode("T"));
        // IsPostpone is read from P and then from IsPostpone; the second read overwrites the
        // first.
        state.IsPostpone = UniTextLineValueToBool(stateItem.QueryNode("IsPostpone"));
        StateKind stateKind;
        // If the Kind text does not parse, TryParse leaves the enum's default value.
        Enum.TryParse(UniTextLineValueToString(stateItem.QueryNode("Kind")), out stateKind);
        state.Kind = stateKind;
        FStates.Add(state);
      }
      if (linkList == null)
        return;

      foreach (MetaTextLine linkItem in linkList.Nodes)
      {
        var link = new Link();

        MetaTextLine fstateItem = linkItem.QueryNode("F");
        if (fstateItem!=null)
        {
          link.ConnectStart(UniTextLineValueToSingle(linkItem.QueryNode("VpF")), FindConnectableById(UniTextLineValueToInt(fstateItem)));
        }

        MetaTextLine stateItem = linkItem.QueryNode("T");
        if (stateItem != null)
        {
          link.ConnectEnd(UniTextLineValueToSingle(linkItem.QueryNode("VpT")), FindConnectableById(UniTextLineValueToInt(stateItem)));
        }
        link.LabelX = UniTextLineValueToSingle(linkItem.QueryNode("X"));
        link.LabelY = UniTextLineValueToSingle(linkItem.QueryNode("Y"));
        foreach (MetaTextLine p in linkItem.QueryNode("Points").Nodes)
        {
          link.AddBreakPoint(UniTextLineValueToSingle(p.QueryNode("X")), UniTextLineValueToSingle(p.QueryNode("Y")));
        }
        link.EventName = UniTextLineValueToString(linkItem.QueryNode("EventName"));
        link.Color = UniTextLineValueToColor(linkItem.QueryNode("C"));

        HandlerKind linkKind;
        Enum.TryParse(UniTextLineValueToString(linkItem.QueryNode("H")), out linkKind);
        link.Kind = linkKind;
        link.Handler = UniTextLineValueToString(linkItem.QueryNode("HN"));
        // A declarative link saved without a handler name gets the default derived from its event
        // name.
        if (string.IsNullOrEmpty(link.Handler) && linkKind == HandlerKind.Declarative)
          link.Handler = MakeHandlerName(link.EventName);

        FLinks.Add(link);
      }
    }

    /// <summary>
    /// Takes the part after the last dot and appends "Handler", e.g. "Kernel.Start" gives
    /// "StartHandler" and "Ping" gives "PingHandler".
    /// </summary>
    private static string MakeHandlerName(string p)
    {
      int idx = p.LastIndexOf(".", StringComparison.Ordinal);
      if (idx > 0) p = p.Substring(idx + 1);
      return p + "Handler";
    }

    /// <summary>
    /// Restores from a tree the caller already holds, with the same undo reset as a file load.
    /// </summary>
    internal void LoadStoredData(MetaTextLine designer)
    {
      RestoreSnapshot(designer.QueryNode("Machine"));
      ResetSnapshots();
    }

    private void miDeleteLink_Click(object sender, EventArgs e)
    {
      // Assigns the field, not the property, so no ObjectSelected is raised when the link is
      // removed.
      if (FSelectedLink != null)
      {
        RemoveLink(FSelectedLink);
        FSelectedLink = null;
        Invalidate();
      }
    }

    private void miDeleteState_Click(object sender, EventArgs e)
    {
      if (FSelectedState != null)
      {
        RemoveState(FSelectedState as State);
        FSelectedState = null;
        Invalidate();
      }
    }

    /// <summary>
    /// Removes the state and every link that starts or ends at it. Matching links are collected
    /// first, because removing from FLinks inside its own foreach would throw
    /// InvalidOperationException.
    /// </summary>
    private void RemoveState(State s)
    {
      FStates.Remove(s);

      var lst = new List<Link>();
      foreach (Link l in FLinks)
      {
        if (l.From == s || l.To == s)
           lst.Add(l);
      }

      foreach (Link l in lst)
      {
        FLinks.Remove(l);
      }
    }

    /// <summary>
    /// Writes the declarative descriptor in indented form. Each state lists IsEndState, Transitions
    /// (1 when postponing) and one "event : target" line per outgoing link with a target.
    /// Unqualified events get MainProtocol as prefix, e.g. "Stop" under protocol "Net" becomes
    /// "Net.Stop : End". StartState is the name of the last initial state written, or "Idle" if
    /// there is none.
    /// </summary>
    internal void WriteStateMachine(string fname)
    {
      string name = Path.GetFileNameWithoutExtension(fname);

      // File.Create truncates an existing file, so no delete is needed here.
      using (TextWriter writer = new StreamWriter(File.Create(fname), Encoding.GetEncoding(1251)))
      {
        writer.WriteLine("; Micro-kernel IDE generated state machine descriptor");
        writer.WriteLine(";");
        writer.WriteLine("; Декларативное описание машины состояний модуля");
        writer.WriteLine("; "+name);
        writer.WriteLine("; Copyright (c) Garnotia, 2015");
        writer.WriteLine(";");
        writer.WriteLine("; Данный файл был сгенерирован автоматически! Его ручное изменение запрещено правилами");
        writer.WriteLine("; процесса разработки. При необходимости изменения следует исправить модель, расположенную");
        writer.WriteLine("; в файле "+name+".utx.designer, и затем повторить этап генерации декларативного описания по модели");
        writer.WriteLine("; ");
        writer.WriteLine("; Описание автомата "+name);

        string start = "Idle";

        writer.WriteLine("<root>: Kernel/StateMachines");
        writer.WriteLine(name);
        writer.WriteLine("  States                  ; Состояния");
        foreach (State state in FStates)
        {
          writer.WriteLine("    "+state.Name);
          switch (state.Kind)
          {
            case StateKind.End:
              writer.WriteLine("      IsEndState : True  ; Состояние является конечным");
              break;
            case StateKind.Initial:
              writer.WriteLine("      IsEndState : False  ; Состояние является начальным");

              start = state.Name;
              break;
            case StateKind.Intermidiate:
              writer.WriteLine("      IsEndState : False  ; Состояние не является конечным");
              break;
          }
          if (state.IsPostpone)
            writer.WriteLine("      Transitions : 1     ; Переходы (с накоплением событий)");
          else
            writer.WriteLine("      Transitions : 0     ; Переходы (без накопления событий)");

          foreach (Link l in FLinks)
          {
            if (l.From == state)
            {
              if (l.To != null)
              {
                // Names with a dot after the first character are written as they are; others are
                // prefixed with MainProtocol.
                if (l.EventName.IndexOf(".", StringComparison.Ordinal) > 0)
                  writer.WriteLine("        "+l.EventName+" : "+l.To.Name);
                else
                  writer.WriteLine("        "+MainProtocol +"."+l.EventName+ " : " + l.To.Name);
                if (l.Kind == HandlerKind.Declarative)
                  writer.WriteLine("          Handler : "+l.Handler);
              }
            }
          }
        }

        writer.WriteLine("  Options                 ; Настройки машины");
        writer.WriteLine("    StartState : "+start);  
      }
    }

    /// <summary>
    /// Opens the selected link's handler, first saving a default name derived from the event if
    /// none is set.
    /// </summary>
    private void перейтиToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
      {
        if (OpenHandler != null)
        {
          string h = SelectedLink.Handler;

          if (string.IsNullOrEmpty(h))
          {
            h = MakeHandlerName(SelectedLink.EventName);
            SelectedLink.Handler = h;
          }
          OpenHandler(h);
        }
      }
    }

    /// <summary>
    /// Sizes the export bitmap to the right and bottom edges of the states plus a 20 pixel margin,
    /// with a minimum of 200 before the margin. Example: a state at X 410 with width 50 reaches
    /// 460, so the bitmap is 480 wide.
    /// </summary>
    private Bitmap DetectXY()
    {
      float x = 200;
      float y = 200;
      foreach (State state in FStates)
      {
        x = Math.Max(state.X + state.Width, x);
        y = Math.Max(state.Y + state.Height, y);
      }
      return new Bitmap(Convert.ToInt32(x + 20), Convert.ToInt32(y + 20), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
    }

    /// <summary>
    /// Renders through the same RedrawMachine used on screen, then saves the bitmap as PNG.
    /// </summary>
    internal void SavePng(string p)
    {
      Bitmap b = DetectXY();
      Graphics g = Graphics.FromImage(b);
      RedrawMachine(g);
      b.Save(p, System.Drawing.Imaging.ImageFormat.Png);
    }

    /// <summary>
    /// The colour items recolour only the selected link; QueryArrowPen builds the pens for a new
    /// colour on the next paint.
    /// </summary>
    private void красныйToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
        SelectedLink.Color = Color.Red;
      Invalidate();
    }

    private void сиреневыйToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
        SelectedLink.Color = Color.Purple;
      Invalidate();
    }

    private void синийToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
        SelectedLink.Color = Color.RoyalBlue;
      Invalidate();
    }

    private void черныйToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
        SelectedLink.Color = Color.Black;
      Invalidate();
    }

    private void оранжевыйToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
        SelectedLink.Color = Color.OrangeRed;
      Invalidate();
    }

    private void серыйeventToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
        SelectedLink.Color = Color.DarkGray;
      Invalidate();
    }

    private void зеленыйPositiveEventToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
        SelectedLink.Color = Color.ForestGreen;
      Invalidate();
    }

    /// <summary>
    /// Does the same as the Go To item: fills in a default handler name if needed and passes it to
    /// OpenHandler.
    /// </summary>
    private void назначитьToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
      {
        if (OpenHandler != null)
        {
          string h = SelectedLink.Handler;

          if (string.IsNullOrEmpty(h))
          {
            h = MakeHandlerName(SelectedLink.EventName);
            SelectedLink.Handler = h;
          }
          OpenHandler(h);
        }
      }
    }

    /// <summary>
    /// Removes the bend point under the right-click point from the selected link.
    /// </summary>
    private void miDeleteValentPoint_Click(object sender, EventArgs e)
    {
      if (SelectedLink != null)
      {
        SelectedLink.RemoveBreakPoint(FMenuStart.X, FMenuStart.Y);
        Invalidate();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the main context menu as the control's ContextMenuStrip, with its Opening handler and
    /// the Handler, Kernel and Colour submenus. It also builds the single-item handler menu that
    /// MouseDown shows, an empty third menu, and the borderless multiline edit box with its key
    /// handlers. Double buffering is turned on, and the paint, mouse and key events are wired.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
      miAddState = new System.Windows.Forms.ToolStripMenuItem();
      miCreateLink = new System.Windows.Forms.ToolStripMenuItem();
      miDeleteState = new System.Windows.Forms.ToolStripMenuItem();
      miDeleteLink = new System.Windows.Forms.ToolStripMenuItem();
      miLinkToEndState = new System.Windows.Forms.ToolStripMenuItem();
      miSpecify = new System.Windows.Forms.ToolStripMenuItem();
      декларативныйToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      cToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      нетОбработчикаToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      miKernel = new System.Windows.Forms.ToolStripMenuItem();
      startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      activateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      miColor = new System.Windows.Forms.ToolStripMenuItem();
      красныйToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      сиреневыйToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      синийToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      черныйToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      оранжевыйToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      серыйeventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      зеленыйPositiveEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      свойстваToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(components);
      edStringValue = new System.Windows.Forms.TextBox();
      contextMenuStrip3 = new System.Windows.Forms.ContextMenuStrip(components);
      перейтиToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      miDeleteValentPoint = new System.Windows.Forms.ToolStripMenuItem();
      contextMenuStrip1.SuspendLayout();
      contextMenuStrip3.SuspendLayout();
      this.SuspendLayout();
      // 
      // contextMenuStrip1
      // 
      contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            miAddState,
            miCreateLink,
            miDeleteState,
            miDeleteLink,
            miDeleteValentPoint,
            miLinkToEndState,
            miSpecify,
            miKernel,
            miColor,
            toolStripSeparator1,
            свойстваToolStripMenuItem});
      contextMenuStrip1.Name = "contextMenuStrip1";
      contextMenuStrip1.Size = new System.Drawing.Size(256, 252);
      contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(contextMenuStrip1_Opening);
      // 
      // miAddState
      // 
      miAddState.Name = "miAddState";
      miAddState.Size = new System.Drawing.Size(255, 22);
      miAddState.Text = "Добавить состояние";
      miAddState.Click += new System.EventHandler(добавитьСостояниеToolStripMenuItem_Click);
      // 
      // miCreateLink
      // 
      miCreateLink.Name = "miCreateLink";
      miCreateLink.Size = new System.Drawing.Size(255, 22);
      miCreateLink.Text = "Добавить связь";
      miCreateLink.Click += new System.EventHandler(miCreateLink_Click);
      // 
      // miDeleteState
      // 
      miDeleteState.Name = "miDeleteState";
      miDeleteState.Size = new System.Drawing.Size(255, 22);
      miDeleteState.Text = "Удалить";
      miDeleteState.Click += new System.EventHandler(miDeleteState_Click);
      // 
      // miDeleteLink
      // 
      miDeleteLink.Name = "miDeleteLink";
      miDeleteLink.Size = new System.Drawing.Size(255, 22);
      miDeleteLink.Text = "Удалить связь";
      miDeleteLink.Click += new System.EventHandler(miDeleteLink_Click);
      // 
      // miLinkToEndState
      // 
      miLinkToEndState.Name = "miLinkToEndState";
      miLinkToEndState.Size = new System.Drawing.Size(255, 22);
      miLinkToEndState.Text = "Связать с конечным состоянием";
      miLinkToEndState.Click += new System.EventHandler(miLinkToEndState_Click);
      // 
      // miSpecify
      // 
      miSpecify.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            декларативныйToolStripMenuItem,
            cToolStripMenuItem,
            нетОбработчикаToolStripMenuItem});
      miSpecify.Name = "miSpecify";
      miSpecify.Size = new System.Drawing.Size(255, 22);
      miSpecify.Text = "Обработчик";
      miSpecify.Click += new System.EventHandler(miSpecify_Click);
      // 
      // декларативныйToolStripMenuItem
      // 
      декларативныйToolStripMenuItem.Name = "декларативныйToolStripMenuItem";
      декларативныйToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
      декларативныйToolStripMenuItem.Text = "Декларативный";
      декларативныйToolStripMenuItem.Click += new System.EventHandler(декларативныйToolStripMenuItem_Click);
      // 
      // cToolStripMenuItem
      // 
      cToolStripMenuItem.Name = "cToolStripMenuItem";
      cToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
      cToolStripMenuItem.Text = "C++";
      cToolStripMenuItem.Click += new System.EventHandler(cToolStripMenuItem_Click);
      // 
      // нетОбработчикаToolStripMenuItem
      // 
      нетОбработчикаToolStripMenuItem.Name = "нетОбработчикаToolStripMenuItem";
      нетОбработчикаToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
      нетОбработчикаToolStripMenuItem.Text = "Нет обработчика";
      нетОбработчикаToolStripMenuItem.Click += new System.EventHandler(нетОбработчикаToolStripMenuItem_Click);
      // 
      // miKernel
      // 
      miKernel.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            startToolStripMenuItem,
            stopToolStripMenuItem,
            activateToolStripMenuItem});
      miKernel.Name = "miKernel";
      miKernel.Size = new System.Drawing.Size(255, 22);
      miKernel.Text = "Kernel";
      // 
      // startToolStripMenuItem
      // 
      startToolStripMenuItem.Name = "startToolStripMenuItem";
      startToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
      startToolStripMenuItem.Text = "Start";
      startToolStripMenuItem.Click += new System.EventHandler(startToolStripMenuItem_Click);
      // 
      // stopToolStripMenuItem
      // 
      stopToolStripMenuItem.Name = "stopToolStripMenuItem";
      stopToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
      stopToolStripMenuItem.Text = "Stop";
      stopToolStripMenuItem.Click += new System.EventHandler(stopToolStripMenuItem_Click);
      // 
      // activateToolStripMenuItem
      // 
      activateToolStripMenuItem.Name = "activateToolStripMenuItem";
      activateToolStripMenuItem.Size = new System.Drawing.Size(117, 22);
      activateToolStripMenuItem.Text = "Activate";
      activateToolStripMenuItem.Click += new System.EventHandler(activateToolStripMenuItem_Click);
      // 
      // miColor
      // 
      miColor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            красныйToolStripMenuItem,
            сиреневыйToolStripMenuItem,
            синийToolStripMenuItem,
            черныйToolStripMenuItem,
            оранжевыйToolStripMenuItem,
            серыйeventToolStripMenuItem,
            зеленыйPositiveEventToolStripMenuItem});
      miColor.Name = "miColor";
      miColor.Size = new System.Drawing.Size(255, 22);
      miColor.Text = "Цвет";
      // 
      // красныйToolStripMenuItem
      // 
      красныйToolStripMenuItem.Name = "красныйToolStripMenuItem";
      красныйToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
      красныйToolStripMenuItem.Text = "Красный (Error event)";
      красныйToolStripMenuItem.Click += new System.EventHandler(красныйToolStripMenuItem_Click);
      // 
      // сиреневыйToolStripMenuItem
      // 
      сиреневыйToolStripMenuItem.Name = "сиреневыйToolStripMenuItem";
      сиреневыйToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
      сиреневыйToolStripMenuItem.Text = "Сиреневый (Alternative event)";
      сиреневыйToolStripMenuItem.Click += new System.EventHandler(сиреневыйToolStripMenuItem_Click);
      // 
      // синийToolStripMenuItem
      // 
      синийToolStripMenuItem.Name = "синийToolStripMenuItem";
      синийToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
      синийToolStripMenuItem.Text = "Синий (Normal flow event)";
      синийToolStripMenuItem.Click += new System.EventHandler(синийToolStripMenuItem_Click);
      // 
      // черныйToolStripMenuItem
      // 
      черныйToolStripMenuItem.Name = "черныйToolStripMenuItem";
      черныйToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
      черныйToolStripMenuItem.Text = "Черный (Ordinal event)";
      черныйToolStripMenuItem.Click += new System.EventHandler(черныйToolStripMenuItem_Click);
      // 
      // оранжевыйToolStripMenuItem
      // 
      оранжевыйToolStripMenuItem.Name = "оранжевыйToolStripMenuItem";
      оранжевыйToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
      оранжевыйToolStripMenuItem.Text = "Оранжевый (Warning event)";
      оранжевыйToolStripMenuItem.Click += new System.EventHandler(оранжевыйToolStripMenuItem_Click);
      // 
      // серыйeventToolStripMenuItem
      // 
      серыйeventToolStripMenuItem.Name = "серыйeventToolStripMenuItem";
      серыйeventToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
      серыйeventToolStripMenuItem.Text = "Серый (Inconciderable event)";
      серыйeventToolStripMenuItem.Click += new System.EventHandler(серыйeventToolStripMenuItem_Click);
      // 
      // зеленыйPositiveEventToolStripMenuItem
      // 
      зеленыйPositiveEventToolStripMenuItem.Name = "зеленыйPositiveEventToolStripMenuItem";
      зеленыйPositiveEventToolStripMenuItem.Size = new System.Drawing.Size(237, 22);
      зеленыйPositiveEventToolStripMenuItem.Text = "Зеленый (Positive event)";
      зеленыйPositiveEventToolStripMenuItem.Click += new System.EventHandler(зеленыйPositiveEventToolStripMenuItem_Click);
      // 
      // toolStripSeparator1
      // 
      toolStripSeparator1.Name = "toolStripSeparator1";
      toolStripSeparator1.Size = new System.Drawing.Size(252, 6);
      // 
      // свойстваToolStripMenuItem
      // 
      свойстваToolStripMenuItem.Name = "свойстваToolStripMenuItem";
      свойстваToolStripMenuItem.Size = new System.Drawing.Size(255, 22);
      свойстваToolStripMenuItem.Text = "Свойства";
      // 
      // contextMenuStrip2
      // 
      contextMenuStrip2.Name = "contextMenuStrip2";
      contextMenuStrip2.Size = new System.Drawing.Size(61, 4);
      // 
      // edStringValue
      // 
      edStringValue.AcceptsReturn = true;
      edStringValue.BorderStyle = System.Windows.Forms.BorderStyle.None;
      edStringValue.Location = new System.Drawing.Point(21, 3);
      edStringValue.Multiline = true;
      edStringValue.Name = "edStringValue";
      edStringValue.Size = new System.Drawing.Size(132, 20);
      edStringValue.TabIndex = 2;
      edStringValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      edStringValue.TextChanged += new System.EventHandler(edStringValue_TextChanged);
      edStringValue.KeyDown += new System.Windows.Forms.KeyEventHandler(edStringValue_KeyDown);
      edStringValue.KeyUp += new System.Windows.Forms.KeyEventHandler(edStringValue_KeyUp);
      // 
      // contextMenuStrip3
      // 
      contextMenuStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            перейтиToolStripMenuItem});
      contextMenuStrip3.Name = "contextMenuStrip3";
      contextMenuStrip3.Size = new System.Drawing.Size(122, 26);
      // 
      // перейтиToolStripMenuItem
      // 
      перейтиToolStripMenuItem.Name = "перейтиToolStripMenuItem";
      перейтиToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
      перейтиToolStripMenuItem.Text = "Перейти";
      перейтиToolStripMenuItem.Click += new System.EventHandler(перейтиToolStripMenuItem_Click);
      // 
      // miDeleteValentPoint
      // 
      miDeleteValentPoint.Name = "miDeleteValentPoint";
      miDeleteValentPoint.Size = new System.Drawing.Size(255, 22);
      miDeleteValentPoint.Text = "Удалить валентную точку";
      miDeleteValentPoint.Click += new System.EventHandler(miDeleteValentPoint_Click);
      // 
      // EditingControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ContextMenuStrip = contextMenuStrip1;
      this.Controls.Add(edStringValue);
      this.DoubleBuffered = true;
      this.Name = "EditingControl";
      this.Size = new System.Drawing.Size(602, 464);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.EditingControl_Paint);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EditingControl_KeyDown);
      this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.EditingControl_MouseDoubleClick);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.EditingControl_MouseDown);
      this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.EditingControl_MouseMove);
      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.EditingControl_MouseUp);
      this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.EditingControl_PreviewKeyDown);
      contextMenuStrip1.ResumeLayout(false);
      contextMenuStrip3.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
  }
}
