/*
 * Contract for a tool plugin: a menu entry, name and icon, a run entry point, and callable named
 * actions.
 */
namespace Zalnovel.Tools.Upc.Common
{
  public interface IPluginTool
  {
    void ExecutePlugin(IActionEndpoint endpoint, INotify notifier);

    object ExecuteAction(string name, object[] parameters);

    string MenuItem { get; }
    string Name { get; }
    string Icon { get; }
  }
}
