/*
 * Shows a label beside a text box for one MetaTextLine, filling the box with the line's key or key
 * value depending on the mode; the constructor narrows the label column as the nesting level
 * rises.
 */
using Zalnovel.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zalnovel.Ide.Plugins.ProductManagement
{
    /// <summary>
    /// Interaction logic for TextValueEditor.xaml
    /// </summary>
    public partial class TextValueEditor : UserControl
    {
        private MetaTextLine FLine;
        

        public TextValueEditor(int level = 0)
        {
            InitializeComponent();
            // Each level takes 16 from a 380 base, so level 2 gives a 348-wide first column.
            mainGrid.ColumnDefinitions[0].Width = new GridLength( 380 - level * 16);
                        
        }

        public void Attach(string name, MetaTextLine l, MetaTextSelectionMode mode = MetaTextSelectionMode.Value)
        {
            lLabel.Text = name;
            // A null line still updates the label but keeps the earlier line and text.
            if (l != null)
            {

                FLine = l;
                edValue.Text = mode == MetaTextSelectionMode.Key ? FLine.Key : FLine.KeyValue;
            }
        }

        internal void SetLabel(string p)
        {
            this.lLabel.Text = p; 
        }
    }
}
