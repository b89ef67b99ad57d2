/*
 * Serves as the base for shapes on the state-machine diagram. It holds a float position and size,
 * a selection flag, and derived rectangles for the text area and the selection frame. Subclasses
 * supply GetValentPoint to turn an angle into a border point where a Link end sits. Resize
 * rewrites the bounds from the mouse position while a handle is dragged.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalnovel.Controls.MachineEditor
{
    public abstract class DiagramObject : IConnectable
    {

        private RectangleF FRectangle;
        private RectangleF FSelectionRectangle;
        //Name - странное имя для текста, впиханного в обьект.
        string name;
        public string Name { get => name; set => name = value; }
        int objectId;



        public int ObjectId { get => objectId; set => objectId = value; }



        float width;
        public float Width { get => width; set => width = value; }


        float height;
        public float Height { get => height; set => height = value; }


        float x;
        public float X { get => x; set => x = value; }


        float y;
        public float Y { get => y; set => y = value; }


        bool isSelected;
        /// <summary>
        /// Browsable(false) keeps this out of a PropertyGrid, as on TextRect and SelectionRect.
        /// </summary>
        [Browsable(false)]
        public bool IsSelected { get => isSelected; set => isSelected = value; }

        /// <summary>
        /// Turns an angle in degrees into an anchor point on the shape's border, which Link uses to
        /// place its ends.
        /// </summary>
        public abstract PointF GetValentPoint(double dAngle);



        [Browsable(false)]
        public RectangleF TextRect
        {
            // Refills the reused field from the current bounds on each read. RectangleF is a
            // struct, so callers get a copy, and editing that copy does not move the object.
            get
            {
                this.FRectangle.Width = this.Width;
                this.FRectangle.Height = this.Height;
                //Тут нужен float!
                this.FRectangle.X = this.X;
                this.FRectangle.Y = this.Y;
                return this.FRectangle;
            }
        }

        [Browsable(false)]
        public RectangleF SelectionRect
        {
            get
            {
                // The frame is 4 units larger on every side: bounds (100,100,50,50) give
                // (96,96,58,58).
                this.FSelectionRectangle.Width = this.Width + 8f;
                this.FSelectionRectangle.Height = this.Height + 8f;
                this.FSelectionRectangle.X = X - 4f;
                this.FSelectionRectangle.Y = Y - 4f;
                return this.FSelectionRectangle;
            }
        }

        /// <summary>
        /// mode names the handle being dragged, clockwise from top-left: 1 top-left, 2 top, 3
        /// top-right, 4 right, 5 bottom-right, 6 bottom, 7 bottom-left, 8 left. Any other value
        /// changes nothing. Edges not under the handle stay put. Sizes are not clamped, so dragging
        /// past the opposite edge gives a negative Width or Height.
        /// </summary>
        public void Resize(int mode, MouseEventArgs e)
        {
            float dw, dh;
            switch (mode)
            {
                case 1:
                    // Moves the top-left corner to the mouse and keeps the bottom-right fixed.
                    // X=100, W=50 and a mouse at 90 give dw=10, W=60, X=90.
                    dw = this.X - e.X;
                    dh = this.Y - e.Y;
                    this.Width += dw;
                    this.Height += dh;
                    this.X = (float)e.X;
                    this.Y = (float)e.Y;
                    break;
                case 2:
                    dh = this.Y - e.Y;
                    this.Height += dh;
                    this.Y = (float)e.Y;
                    break;
                case 3:
                    // Takes the right edge to the mouse, so Width becomes e.X - X.
                    dw = this.X + this.Width - e.X;
                    dh = this.Y - e.Y;
                    this.Width -= dw;
                    this.Height += dh;
                    this.Y = (float)e.Y;
                    break;
                case 4:
                    dw = this.X + this.Width - e.X;
                    this.Width -= dw;
                    break;
                case 5:
                    dw = this.X + this.Width - e.X;
                    dh = this.Y + this.Height - e.Y;
                    this.Width -= dw;
                    this.Height -= dh;
                    break;
                case 6:
                    dh = this.Y + this.Height - e.Y;
                    this.Height -= dh;
                    break;
                case 7:
                    dw = this.X - e.X;
                    dh = this.Y + this.Height - e.Y;
                    this.Width += dw;
                    this.Height -= dh;
                    this.X = (float)e.X;
                    break;
                case 8:
                    dw = this.X - e.X;
                    this.Width += dw;
                    this.X = (float)e.X;
                    break;
            }
        }
    }
}
