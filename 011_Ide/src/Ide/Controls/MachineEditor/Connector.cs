/*
 * Models a rectangular diagram box that lists event names and raisable names, sizes itself to that
 * text, and maps an angle to a point on its border so links can attach. Measure must run with a
 * Graphics before Width and Height reflect the text. GetValentPoint and ValentPoints read the
 * current bounds on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Zalnovel.Controls.MachineEditor
{
    public class Connector : DiagramObject
    {


        /// <summary>
        /// Walks the border clockwise on screen: 0 is right-middle, 90 bottom-middle, 180
        /// left-middle and 270 top-middle. For X=0, Y=0, W=100, H=40, angle 90 gives
        /// (100-100*45/90, 40) = (50,40). Angles outside 0..360 are shifted by 360 and tried again.
        /// </summary>
        public override PointF GetValentPoint(double dAngle)
        {



            if (dAngle >= 0 && dAngle <= 45)
            {
                return new PointF(X + Width, (float)(Y + Height / 2 + Height * dAngle / 90));
            }
            else if (dAngle > 45 && dAngle <= 135)
            {
                return new PointF((float)(X + Width - Width * (dAngle - 45) / 90), (Y + Height));
            }
            else if (dAngle > 135 && dAngle <= 225)
            {
                return new PointF(X, (float)(Y + Height - Height * (dAngle - 135) / 90));
            }
            else if (dAngle > 225 && dAngle <= 315)
            {
                return new PointF((float)(X + Width * (dAngle - 225) / 90), Y);
            }
            else if (dAngle > 315 && dAngle <= 360)
            {
                return new PointF(X + Width, (float)(Y + Height * (dAngle - 315) / 90));
            }


            return GetValentPoint(dAngle < 0 ? dAngle + 360 : dAngle - 360);
        }

        public PointF[] ValentPoints()
        {
            List<PointF> points = new List<PointF>();
            // Yields 36 candidate anchors, at 0, 10, ... 350 degrees.
            for (double angle = 0; angle < 360; angle += 10)
            {
                points.Add(GetValentPoint(angle));
            }
            return points.ToArray();
        }

        public List<string> Events = new List<string>();

        public List<string> CanRaise = new List<string>();


        internal void Measure(Graphics graphics, Font fntEvt, Font fntCanRaise)
        {
            float width = 50;
            float height = 0;
            foreach (string evt in Events)
            {
                string s = evt;
                SizeF sizef = graphics.MeasureString(s, fntEvt);
                height += sizef.Height;
                // The test uses the unpadded width, so width only changes when a string is wider
                // than the current value. A 60-wide string after the starting 50 gives 76; a later
                // 70-wide string leaves 76. Empty lists give 50 by 5.
                if (width < sizef.Width)
                    width = sizef.Width + 16;
            }
            foreach (string can in CanRaise)
            {
                string s = can;
                SizeF sizef = graphics.MeasureString(s, fntCanRaise);
                height += sizef.Height;
                if (width < sizef.Width)
                    width = sizef.Width + 18;
            }

            Width = (int)width;
            Height = (int)height + 5;
        }


        internal bool ContainsPoint(int x, int y)
        {

            return x >= X && x <= X + Width &&
                    y >= Y && y <= Y + Height;
        }
    }
}
