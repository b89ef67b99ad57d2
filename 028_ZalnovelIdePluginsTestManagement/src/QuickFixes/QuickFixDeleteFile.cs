using Zalnovel.Model;
using Zalnovel.Refactoring;
using System.IO;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	internal class QuickFixDeleteFile : QuickFix
	{
		private readonly string FPath;

		/// <summary>
		/// Gets a new instance of the quick fix.
		/// </summary>
		public QuickFixDeleteFile(string path) : base("Удалить файл " + path, null)
		{
			FPath = path;
		}

		/// <summary>
		/// Runs the quick fix using specified text controller.
		/// </summary>
		public override void Run(ITextDocumentController controller)
		{
			// The file is deleted right away with no confirmation, and the text controller is not
			// used.
			File.Delete(FPath);
		}
	}
}
