using System.Drawing;
using System.Windows.Forms;

namespace Zalnovel.Controls.MachineEditor
{
    /// <summary>
    /// A diagram object that links can attach to: its box, selection state and valent points.
    /// </summary>
    public interface IConnectable
    {
        string Name { get; set; }
        int ObjectId { get; set; }
        float X { get; set; }
        float Y { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        bool IsSelected { get; set; }
        RectangleF SelectionRect { get; }
        RectangleF TextRect { get; }
        PointF GetValentPoint(double dAngle);
        void Resize(int mode, MouseEventArgs e);
    }
}
