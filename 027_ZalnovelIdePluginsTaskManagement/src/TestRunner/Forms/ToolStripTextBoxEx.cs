/*
 * Widens a toolstrip text box to fill the room left by the other items on a horizontal strip. The
 * widths of the other items and all margins are taken off the strip width, and what remains is
 * shared equally among the visible text boxes of this type, never going below the default width.
 */
using System.Windows.Forms;

namespace TestRunner.Forms
{
    public class ToolStripTextBoxEx : ToolStripTextBox
    {
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
        {
            if (this.IsOnOverflow || this.Owner.Orientation == Orientation.Vertical)
            {
                return DefaultSize;
            }

          int width = this.Owner.DisplayRectangle.Width;

          if (this.Owner.OverflowButton.Visible == true)
          {
            width = width - this.Owner.OverflowButton.Width - this.Owner.OverflowButton.Margin.Horizontal;
          }

          int nTextItemCount = 0;

          foreach (ToolStripItem item in this.Owner.Items)
          {
            if (item.IsOnOverflow == true)
            {
              //do nothing
            }
            else if (item is ToolStripTextBoxEx)
            {
              nTextItemCount++;
              width = width - item.Margin.Horizontal;
            }
            else
            {
              width = width - item.Width - item.Margin.Horizontal;
            }
          }

          // For example, a strip 500 wide with no overflow button, other items taking 200 with
          // their margins, and two of these boxes with margins of 4 each leaves 292, so each box
          // gets 146.
          if (nTextItemCount > 1)
            width = width / nTextItemCount;

          if (width < this.DefaultSize.Width)
            width = this.DefaultSize.Width;

          System.Drawing.Size size = base.GetPreferredSize(constrainingSize);
          size.Width = width;

          return size;
            
        }
    }
}
