/*
 * Creates the editor for a file name under a given controller.
 */
namespace Zalnovel.Ide.Core
{
    public interface IIdeEditorFactory
    {
        IIdeEditor Edit(IIdeController controller, string fileName);
    }
}
