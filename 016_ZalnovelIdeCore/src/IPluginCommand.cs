/*
 * Named command with an icon, registered through RegisterPluginCommand.
 */
namespace Zalnovel.Ide.Core
{
    public interface IPluginCommand
    {
        string Name { get; }
        string Icon { get; }
        void Run();
    }
}
