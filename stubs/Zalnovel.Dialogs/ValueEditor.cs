// Stand-in for the maker's Zalnovel.Dialogs library: a dialog that asks for one value (018 CreateProcedureQuickFix).
using System.Windows;
using System.Windows.Controls;

namespace Zalnovel.Dialogs
{
    public class ValueEditor
    {
        private readonly DialogHost FHost;
        private readonly TextBox FBox;

        /// <summary>
        /// Type "text" gives a multi-line box; any other type a single line.
        /// </summary>
        public ValueEditor(string caption, string title, string label, string type, string value, int width, int height)
        {
            FHost = new DialogHost { Title = caption, Width = width, Height = height };
            FBox = new TextBox { Text = value, AcceptsReturn = type == "text" };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = title, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new Label { Content = label });
            panel.Children.Add(FBox);
            FHost.DialogContent.Child = panel;
            Value = value;
        }

        public string Value { get; private set; }

        public bool ShowDialog()
        {
            if (FHost.ShowDialog() != true) return false;
            Value = FBox.Text;
            return true;
        }
    }
}
