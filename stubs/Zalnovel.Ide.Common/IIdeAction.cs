// Stand-in for the maker's Zalnovel.Ide.Common library: the IDE action handed to ILogWindow.SetIdeAction (no member of it is called).
namespace Zalnovel.Ide.Common
{
    public interface IIdeAction
    {
    }
}
