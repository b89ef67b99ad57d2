/*
 * Generates a protocol header through the base action, then copies it from the shared include
 * folder into a given target folder. UpdateReferencesAction uses it to fill a module's references
 * folder.
 */
namespace Zalnovel.Ide.Plugins.CodeManagement.Actions
{
    using System.IO;

    using Zalnovel.Ide.Core;

    public class GenerateHeaderAndCopyAction : GenerateHeaderAction
    {
        private readonly string FTargetFolder;

        public GenerateHeaderAndCopyAction(string path, string targetpath, IIdeController controller)
            : base(path, controller)
        {
            FTargetFolder = targetpath;
        }

        protected override void Run()
        {
            base.Run();
            // Копируем результат
            var hwc = Path.GetFileName(Path.GetDirectoryName(this.FFileName)) + ".h";
            // The Kernel rewrite must come first. Eldavel.InterchangeFormats.Kernel.X.h becomes
            // Eldavel.Framework.Kernel.X.h, and Eldavel.InterchangeFormats.Y.h becomes
            // Eldavel.Y.h.
            hwc = hwc.Replace("Eldavel.InterchangeFormats.Kernel", "Eldavel.Framework.Kernel").Replace(
                "Eldavel.InterchangeFormats.", "Eldavel.");
            // The source is the include folder the base action wrote to, plus the rewritten header
            // name. The copy overwrites any header of that name already in the target folder.
            var dir = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(this.FFileName)))
                      + "\\include\\" + hwc;
            File.Copy(dir, FTargetFolder + "\\" + hwc, true);
        }
    }
}
