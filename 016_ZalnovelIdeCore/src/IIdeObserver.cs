/*
 * Outline model made of WPF tree items: AddSection returns the TreeViewItem it creates. Passing
 * that item's Items to the IList overload nests a child under it. Connect links the handler.
 */
using System.Collections;
using System.Windows.Controls;

namespace Zalnovel.Ide.Core
{
    public interface IIdeObserver
    {
        void Connect(IIdeObserverHandler handler);
        void Reset();
        TreeViewItem AddSection(int line, int column, string icon, string text);
        TreeViewItem AddSection(IList parent, int line, int column, string icon, string text);
        void RegisterMarker(int line, int column, string message);
        void RegisterRegion(int line, int column, string message);
        ItemCollection Nodes { get; }
    }
}
