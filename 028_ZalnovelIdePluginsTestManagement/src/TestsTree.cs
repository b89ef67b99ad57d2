using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// The .utx files of one folder; a double-click opens the file with the editor of the tree.
	/// </summary>
	public abstract class TestFilesTree : TreeView
	{
		protected string FRoot;
		protected IIdeController FController;

		protected TestFilesTree()
		{
			MouseDoubleClick += OnMouseDoubleClick;
		}

		protected abstract IIdeEditorFactory Factory { get; }

		protected void LoadFiles(string dir, IIdeController controller)
		{
			FRoot = dir;
			FController = controller;
			Items.Clear();
			if (!Directory.Exists(dir)) return;
			foreach (var file in Directory.GetFiles(dir, "*.utx")) AddFile(file);
		}

		protected void AddFile(string file)
		{
			Items.Add(new TreeViewItem { Header = Path.GetFileNameWithoutExtension(file), Tag = file });
		}

		protected void Open(string file)
		{
			FController.AddDocument(file, Factory);
		}

		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var item = SelectedItem as TreeViewItem;
			if (item != null) Open((string)item.Tag);
		}
	}

	/// <summary>
	/// The manual test cases of the products (Products\TestCases), opened in the test case editor.
	/// </summary>
	public class TestsTree : TestFilesTree
	{
		protected override IIdeEditorFactory Factory
		{
			get { return FController.QueryEditingHandler("testcase"); }
		}

		public void LoadTests(string dir, IIdeController controller)
		{
			LoadFiles(dir, controller);
		}

		/// <summary>
		/// Writes a new test case with the first free id "TC-0000001", "TC-0000002"... and opens it.
		/// </summary>
		public void CreateNewTest()
		{
			Directory.CreateDirectory(FRoot);
			var n = 1;
			while (File.Exists(FRoot + "\\TC-" + n.ToString("0000000") + ".utx")) n++;
			var id = "TC-" + n.ToString("0000000");
			var file = FRoot + "\\" + id + ".utx";
			File.WriteAllLines(file, new[] { id + " : Новый тест-кейс", "  Tags :", "  Requirements :", "  Steps :", "    01 :", "      Action :", "      Result :" }, Encoding.GetEncoding(1251));
			AddFile(file);
			Open(file);
		}
	}
}
