/*
 * Receives a position to jump to, given as two integers.
 */
namespace Zalnovel.Ide.Core
{
    public interface IIdeObserverHandler
    {
        void Locate(int x, int y);
    }
}
