// Stand-in for the maker's Zalnovel.Dialogs library: a field editor that a DescriptorEditor places for a field type of its own.
using System;
using System.Windows;
using Zalnovel.Model;

namespace Zalnovel.Dialogs
{
    public interface ICustomEditor
    {
        int DesiredHeight { get; }
        Thickness Margin { get; set; }
        object Tag { get; set; }
        event Action Changed;

        /// <summary>
        /// node is the field's line in the dialog description, data the dialog's whole data.
        /// </summary>
        void Edit(MetaTextLine node, MetaTextLine data);
    }

    public interface ICustomEditorFactory
    {
        ICustomEditor Create();
    }

    public class CustomEditorFactory<T> : ICustomEditorFactory where T : ICustomEditor, new()
    {
        public ICustomEditor Create()
        {
            return new T();
        }
    }
}
