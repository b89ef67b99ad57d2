/*
 * Builds background actions for a file; all three methods take the controller and a file name.
 */
namespace Zalnovel.Ide.Core
{
    public interface IBackgroundActionFactory
    {
        IBackgroundAction Run(IIdeController controller, string fileName);
        IBackgroundAction RunFailedOrNotExecuted(IIdeController controller, string fileName);
        IBackgroundAction ResetStatus(IIdeController controller, string fileName);
    }
}
