/*
 * Text box that selects all its text when entered, by keyboard or by a plain click, while still
 * letting a drag-selection stand.
 */
using System;
using System.Windows.Forms;

namespace UPC2.Controls
{
    public class FocusTextBox : TextBox
    {
        private bool FAlreadyFocused;

        public FocusTextBox()
        {
            GotFocus += textBox1_GotFocus;
            MouseUp += textBox1_MouseUp;
            Leave += textBox1_Leave;
        }

        private void textBox1_Leave(object sender, EventArgs e)
        {
            FAlreadyFocused = false;
        }

        private void textBox1_GotFocus(object sender, EventArgs e)
        {
            // No button held means focus came from the keyboard or from code, so select at once;
            // an entry by click is left to MouseUp.
            if (MouseButtons == MouseButtons.None)
            {
                SelectAll();
                FAlreadyFocused = true;
            }
        }

        private void textBox1_MouseUp(object sender, MouseEventArgs e)
        {
            if (!FAlreadyFocused)
                if (SelectionLength == 0)
                {
                    FAlreadyFocused = true;
                    SelectAll();
                }
        }
    }
}
