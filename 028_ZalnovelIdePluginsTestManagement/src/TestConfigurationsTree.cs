using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// The test configurations of the products (Products\Configurations).
	/// </summary>
	public class TestConfigurationsTree : TestFilesTree
	{
		protected override IIdeEditorFactory Factory
		{
			get { return EditorFactory<TestConfigurationEditor>.Instance; }
		}

		public void LoadConfigurations(string dir, IIdeController controller)
		{
			LoadFiles(dir, controller);
		}
	}
}
