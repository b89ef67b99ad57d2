/*
 * Models a transition arrow between two connectable shapes, or an end left loose at free
 * coordinates while it is dragged. Each attached end is an IConnectable plus an angle resolved
 * through GetValentPoint, so the end follows its shape when the shape moves. Break points and the
 * label are stored as factors of the summed start and stop coordinates, not as pixels. Every
 * conversion therefore recomputes both ends first. Move, the Connect methods and the break-point
 * methods are the edits that keep these fields consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
namespace Zalnovel.Controls.MachineEditor
{
    public class Link
    {


        /// <summary>
        /// Null means the start is loose, and XFrom/YFrom are used instead.
        /// </summary>
        private IConnectable from;
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public IConnectable From { get => from; private set => from = value; }

        private IConnectable to;
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public IConnectable To { get => to; private set => to = value; }

        /// <summary>
        /// Holds factors, not pixels. A drawn point is ((start.X+stop.X)*p.X,
        /// (start.Y+stop.Y)*p.Y).
        /// </summary>
        internal List<PointF> BreakPoints = new List<PointF>();
        /// <summary>
        /// Angle in degrees passed to From.GetValentPoint.
        /// </summary>
        private double valentPointFrom;
        [Browsable(false)]
        public double ValentPointFrom
        {
            get => valentPointFrom; set => valentPointFrom = value;
        }


        private double valentPointTo;
        [Browsable(false)]
        public double ValentPointTo
        {
            get => valentPointTo; set => valentPointTo = value;
        }



        private string eventName;
        public string EventName
        {
            get => eventName; set => eventName = value;
        }

        HandlerKind kind = HandlerKind.None; 


        public HandlerKind Kind { get => kind; set => kind = value; }


        private float xFrom;
        [Browsable(false)]
        public float XFrom { get => xFrom; set => xFrom = value; }

        private float yFrom;
        [Browsable(false)]
        public float YFrom { get => yFrom; set => yFrom = value; }

        private float xTo;
        [Browsable(false)]
        public float XTo { get => xTo; set => xTo = value; }

        private float yTo;
        [Browsable(false)]
        public float YTo { get => yTo; set => yTo = value; }

        private bool isSelected;
        [Browsable(false)]
        public bool IsSelected { get => isSelected; set => isSelected = value; }


        private bool highLightStart;
        [Browsable(false)]
        public bool HighLightStart { get => highLightStart; set => highLightStart = value; }


        private bool highLightStop;
        [Browsable(false)]
        public bool HighLightStop { get => highLightStop; set => highLightStop = value; }


        /// <summary>
        /// Set by ConnectStart. While it is true, Move mode 10 only highlights the start and does
        /// not detach it.
        /// </summary>
        private bool fixedStart;
        public bool FixedStart { get => fixedStart; set => fixedStart = value; }


        private bool fixedStop;
        public bool FixedStop { get => fixedStop; set => fixedStop = value; }

        /// <summary>
        /// Closeness within which GetLabelPoint treats the label fields as the -1 unset marker.
        /// </summary>
        public float Tolerance = 0.1f;


        private float labelX, labelY;
        [Browsable(false)]
        public float LabelX { get => labelX; set => labelX = value; }

        [Browsable(false)]
        public float LabelY { get => labelY; set => labelY = value; }


        private Color color;
        public Color Color { get => color; set => color = value; }

        private string handler;
        public string Handler { get => handler; set => handler = value; }

        public Link()
        {
            // -1 marks the label as unplaced. GetLabelPoint replaces it with the midpoint on first
            // use.
            LabelX = -1f;
            LabelY = -1f;
            Color = Color.RoyalBlue;
        }
        /// <summary>
        /// Builds the polyline in order: start, each break point converted to pixels in list order,
        /// then stop.
        /// </summary>
        internal PointF[] GetPoints()
        {
            PointF start = GetStartPoint();
            PointF stop = GetStopPoint();
            List<PointF> pts = new List<PointF>();
            pts.Add(start);
            foreach(PointF p in BreakPoints)
                pts.Add(new PointF(Convert.ToSingle((start.X + stop.X) * p.X), Convert.ToSingle((start.Y + stop.Y) * p.Y)));
            pts.Add(stop);
            return pts.ToArray();
        }

        internal PointF[] GetBreakPoints()
        {
            PointF start = GetStartPoint();
            PointF stop = GetStopPoint();
            List<PointF> pts = new List<PointF>();
            foreach (PointF p in BreakPoints)
                pts.Add(new PointF(Convert.ToSingle((start.X + stop.X) * p.X), Convert.ToSingle((start.Y + stop.Y) * p.Y)));
            return pts.ToArray();
        }

        /// <summary>
        /// Falls back to the free coordinates when no shape is attached.
        /// </summary>
        internal PointF GetStartPoint()
            => From != null ? From.GetValentPoint(ValentPointFrom) : new PointF(XFrom, YFrom);


        internal PointF GetStopPoint()
            => To != null ? To.GetValentPoint(ValentPointTo) : new PointF(XTo, YTo);

        internal PointF GetLabelPoint()
        {
            // Writes 0.5 into the label fields, so from then on the label keeps the midpoint
            // factors and no longer carries the marker.
            if (Math.Abs(LabelX - -1f) < Tolerance && Math.Abs(LabelY - -1f) < Tolerance)
            {
                LabelX = 0.5f;
                LabelY = 0.5f;
            }
            PointF start = GetStartPoint();
            PointF stop = GetStopPoint();
            return new PointF(Convert.ToSingle((start.X + stop.X) * LabelX), Convert.ToSingle((start.Y + stop.Y) * LabelY));
        }

        /// <summary>
        /// Mode 9 drags break point pointIndex, which must be a valid index into BreakPoints. Mode
        /// 10 drags the start and mode 11 the stop. Other modes do nothing.
        /// </summary>
        internal void Move(int mode, int pointIndex, MouseEventArgs e)
        {
            switch (mode)
            {
                case 9:
                    PointF s = GetStartPoint();
                    PointF t = GetStopPoint();
                    // Converts the mouse position back into factors against the current ends, the
                    // inverse of GetPoints.
                    BreakPoints[pointIndex] = new PointF(e.X / (s.X + t.X), e.Y / (s.Y + t.Y));
                    break;
                case 10:
                    // A fixed end stays attached and only lights up. A loose end detaches and
                    // follows the mouse.
                    if (!FixedStart)
                    {
                        HighLightStart = false;
                        From = null;
                        XFrom = e.X;
                        YFrom = e.Y;
                    }
                    else
                        HighLightStart = true;
                    break;
                case 11:
                    if (!FixedStop)
                    {
                        HighLightStop = false;
                        To = null;
                        XTo = e.X;
                        YTo = e.Y;
                    }
                    else
                        HighLightStop = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Attaches the start and pins it. A later drag of the start will not detach it while
        /// FixedStart stays true.
        /// </summary>
        internal void ConnectStart(double vp, IConnectable s)
        {
            From = s;
            ValentPointFrom = vp;
            HighLightStart = true;
            FixedStart = true;
        }

        internal void ConnectEnd(double vp, IConnectable s)
        {
            To = s;
            ValentPointTo = vp;
            HighLightStop = true;
            FixedStop = true;
        }

        /// <summary>
        /// Stores the given values as factors directly, with no conversion or sorting.
        /// </summary>
        internal void AddBreakPoint(float x, float y)
        {
            BreakPoints.Add(new PointF(x, y));
        }
        internal int AddBreakPoint(PointF e)
        {
            PointF start = GetStartPoint();
            PointF stop = GetStopPoint();
            // Converts the pixel position to factors, then sorts the list by X factor. It returns
            // the new point's place in that order, which fits the pointIndex of Move mode 9.
            PointF New = new PointF(e.X / (start.X + stop.X), e.Y / (start.Y + stop.Y));
            BreakPoints.Add(New);
            BreakPoints = BreakPoints.OrderBy(p => p.X).ToList();
            return BreakPoints.IndexOf(New);
        }
        internal void MoveLabelPoint(MouseEventArgs e)
        {
            PointF start = GetStartPoint();
            PointF stop = GetStopPoint();
            LabelX = e.X / (start.X + stop.X);
            LabelY = e.Y / (start.Y + stop.Y);
        }

        /// <summary>
        /// Tests only the break points, converted to pixels, for one lying within 4 units of (x,y)
        /// on both axes.
        /// </summary>
        internal bool HasValentPoint(int x, int y)
        {
            foreach (var p in GetBreakPoints())
            {
                if (Math.Abs(p.X - x) < 4f && Math.Abs(p.Y - y) < 4f)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Removes at most the first break point within 4 units of (x,y) on both axes.
        /// </summary>
        internal void RemoveBreakPoint(int x, int y)
        {
            PointF start = GetStartPoint();
            PointF stop = GetStopPoint();
            foreach (var p in BreakPoints)
            {
                if (Math.Abs(Convert.ToSingle((start.X + stop.X) * p.X) - x) < 4f && Math.Abs(Convert.ToSingle((start.Y + stop.Y) * p.Y) - y) < 4f)
                {
                    BreakPoints.Remove(p);
                    // Leaving the loop right after Remove is required, because continuing a
                    // foreach over a changed List throws.
                    break;
                }
            }
        }




    }
}
