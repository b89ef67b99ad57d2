/*
 * Models an elliptical state node whose anchor points lie on the ellipse inscribed in its bounds.
 * It hit-tests clicks against that ellipse and finds the 10-degree anchor under the mouse. It also
 * creates links that start at itself and end at another state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Zalnovel.Controls.MachineEditor
{
    public class State : DiagramObject
    {

        private StateKind kind;

        public StateKind Kind { get => kind; set => kind = value; }

        bool isPostpone = false;
        public bool IsPostpone { get => isPostpone; set => isPostpone = value; }

        int timeOut = 0;
        [System.ComponentModel.Description("Тайм-аут")]
        public int TimeOut { get => timeOut; set => timeOut = value; }


        /// <summary>
        /// to must be a State or null, because it is cast. The new link starts pinned to this state
        /// at vpFrom and ends pinned at vpTo.
        /// </summary>
        public Link AddLink(IConnectable to, string name, float vpFrom, float vpTo)
        {
            Link Link = new Link();
            Link.EventName = name;
            Link.ConnectStart(vpFrom, this);
            Link.ConnectEnd(vpTo, (State)to);
            // Handles a self-loop with both ends in 0..90 degrees, the lower-right quarter on
            // screen, by placing a bend and the label outward. For X=Y=100, W=H=50, the ends
            // (150,125) and (125,150) sum to (275,275), and (0.6,0.7) puts the bend at
            // (165,192.5).
            if (this == to && vpFrom >= 0 && vpFrom <= 90 && vpTo >= 0 && vpTo <= 90)
            {
                Link.AddBreakPoint(0.6f, 0.7f);
                Link.LabelX = 0.6f;
                Link.LabelY = 0.7f;
            }
            return Link;
        }


        public PointF[] ValentPoints()
        {

            double Cx = Height / 2;
            double Cy = Width / 2;

            List<PointF> points = new List<PointF>();
            for (double dAngle = 0; dAngle < 360; dAngle += 10)
            {
                // Uses the same formula as GetValentPoint: horizontal radius Width/2, vertical
                // radius Height/2, angle in degrees with y growing downward.
                PointF p = new PointF((float)(X + Cy + Cy * Math.Cos(dAngle * Math.PI / 180d)), (float)(Y + Cx + Cx * Math.Sin(dAngle * Math.PI / 180d)));
                points.Add(p);
            }
            return points.ToArray();
        }

        public override PointF GetValentPoint(double dAngle)
        {
            double Cx = Height / 2;
            double Cy = Width / 2;
            
            // X=Y=100, W=H=50 at 90 degrees gives (125,150), bottom-middle.
            return new PointF((float)(X + Cy + Cy * Math.Cos(dAngle * Math.PI / 180d)), (float)(Y + Cx + Cx * Math.Sin(dAngle * Math.PI / 180d)));

        }


        public bool ContainsPoint(int x, int y)
        {
            float sizeWidthHalf = Width / 2f;
            float sizeHeightHalf = Height / 2f;
            float sizeInnerWidth = Width - sizeWidthHalf;
            float sizeInnerHeight = Height - sizeHeightHalf;
            // A zero or negative size never contains a point.
            if (sizeInnerWidth <= 0.0 || sizeInnerHeight <= 0.0)
                return false;
            PointF p = new PointF((float)x - X - sizeWidthHalf, (float)y - Y - sizeHeightHalf);
            // Applies the ellipse equation, and the border counts as inside. For the box above,
            // (150,125) gives exactly 1.
            return (double)(p.X * p.X) / (double)(sizeInnerWidth * sizeInnerWidth) + (double)(p.Y * p.Y) / (double)(sizeInnerHeight * sizeInnerHeight) <= 1.0;
        }
        internal double FindValentPoint(int x, int y)
        {
            PointF[] ValentPts = ValentPoints();
            float dAngle = 0;
            foreach (PointF p in ValentPts)
            {
                // Returns the angle of the first anchor whose 8-unit box holds the point, a
                // multiple of 10 from 0 to 350, or -1 when no anchor matches.
                if (x >= p.X - 4 && x <= p.X + 4 && y >= p.Y - 4 && y <= p.Y + 4)
                    return dAngle;
                dAngle += 10;
            }
            return -1;
        }


    }
}
