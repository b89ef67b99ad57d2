// Stand-in for the maker's Zalnovel.Dialogs library: a dialog built from a ".dialog" meta-text resource whose fields fill FData.
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Dialogs
{
    /// <summary>
    /// Each top-level line of the resource is a field, "Key : Label", with optional children
    /// "Type" (string by default, bool, text, or a type given to RegisterCustomEditor) and
    /// "Default". FData holds one "Key : value" line per field; bool values are "True" / "False".
    /// </summary>
    public class DescriptorEditor
    {
        protected readonly MetaTextLine FData = new MetaTextLine(0, "");
        private readonly MetaTextLine FDescriptor;
        private readonly string FTitle;
        private readonly string FCaption;
        private readonly int FWidth;
        private readonly int FHeight;
        private readonly HashSet<string> FDisabled = new HashSet<string>();
        private readonly Dictionary<string, ICustomEditorFactory> FCustomEditors = new Dictionary<string, ICustomEditorFactory>();

        public DescriptorEditor(Assembly assembly, string resource, string title, string caption, int width, int height)
        {
            FDescriptor = MetaTextParser.Parse(assembly, resource, Terminator.Instance);
            FTitle = title;
            FCaption = caption;
            FWidth = width;
            FHeight = height;
            foreach (var field in FDescriptor.Nodes)
                FData.AddChildren(field.Key, field.GetSubkeyValue("Default"));
        }

        public void Disable(string field)
        {
            FDisabled.Add(field);
        }

        public void RegisterCustomEditor(string type, ICustomEditorFactory factory)
        {
            FCustomEditors[type] = factory;
        }

        /// <summary>
        /// Called after the user pressed OK and the fields were written to FData.
        /// </summary>
        protected virtual void UserApprove()
        {
        }

        public bool ShowDialog()
        {
            var host = new DialogHost { Title = FTitle, Width = FWidth, Height = FHeight };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = FCaption, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            var readers = new List<System.Action>();
            foreach (var field in FDescriptor.Nodes)
            {
                var data = FData.QueryNode(field.Key);
                var type = field.GetSubkeyValue("Type", "string");
                UIElement editor;
                ICustomEditorFactory factory;
                if (FCustomEditors.TryGetValue(type, out factory))
                {
                    var custom = factory.Create();
                    custom.Edit(field, FData);
                    editor = (UIElement)custom;
                }
                else if (type == "bool")
                {
                    var box = new CheckBox { IsChecked = data.KeyValue == "True" };
                    readers.Add(() => data.KeyValue = box.IsChecked == true ? "True" : "False");
                    editor = box;
                }
                else
                {
                    var box = new TextBox { Text = data.KeyValue };
                    if (type == "text")
                    {
                        box.AcceptsReturn = true;
                        box.TextWrapping = TextWrapping.Wrap;
                        box.Height = 100;
                    }
                    readers.Add(() => data.KeyValue = box.Text);
                    editor = box;
                }
                editor.IsEnabled = !FDisabled.Contains(field.Key);
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                row.Children.Add(new Label { Content = field.KeyValue, Width = 200 });
                row.Children.Add(editor);
                panel.Children.Add(row);
            }
            host.DialogContent.Child = panel;
            if (host.ShowDialog() != true) return false;
            foreach (var read in readers) read();
            UserApprove();
            return true;
        }

        /// <summary>
        /// Reads the approved fields into a new T, as MetaTextParser.Load does for a file; a
        /// cancelled dialog gives default(T).
        /// </summary>
        public T ShowDialog<T>() where T : new()
        {
            return ShowDialog() ? MetaTextObjectLoader.Deserialize<T>(FData, Terminator.Instance) : default(T);
        }
    }
}
