/*
 * Read-only entry passed to AddToRecentFileList.
 */
namespace Zalnovel.Ide.Core
{
    public interface IRecentFile
    {
        string Name { get; }
        string Plugin { get; }
        string MetaInfo { get; }
        string Icon { get; }
    }
}
