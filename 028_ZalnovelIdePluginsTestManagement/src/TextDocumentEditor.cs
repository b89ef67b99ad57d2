using System.Text;
using System.Windows.Controls;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// A document editor with one text page of type T and the usual file buttons.
	/// </summary>
	public class TextDocumentEditor<T> : DocumentEditor where T : TextEditorBase, new()
	{
		protected readonly T FCodeEditor = new T();
		private readonly Button FSaveButton;

		public TextDocumentEditor(IIdeController controller) : base(controller, true)
		{
			AddEditorPage(FCodeEditor);
			FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", (s, e) => FCodeEditor.SaveToFile());
			FSaveButton.IsEnabled = false;
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", (s, e) => FController.SaveAll());
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", (s, e) => Reload());
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", (s, e) => FCodeEditor.Find());
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", (s, e) => FCodeEditor.FindAndReplace());
			AddSeparator();
			AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", (s, e) => FCodeEditor.PrintDocument());
		}

		protected override void LoadFile(string name, Encoding encoding)
		{
			FCodeEditor.LoadFile(name, encoding);
		}

		protected override void OnModificationStateChanged()
		{
			FSaveButton.IsEnabled = IsChanged;
		}

		protected override void OnErrorLogItemSelected(ErrorLogItem item)
		{
			FCodeEditor.Locate(item.Line - 1, item.Column);
		}
	}

	/// <summary>
	/// Editor of the data pools (Data\*.utx) of the tests.
	/// </summary>
	public class DataPoolEditor : TextDocumentEditor<TextEditorBase>
	{
		public DataPoolEditor(IIdeController controller) : base(controller)
		{
		}
	}

	/// <summary>
	/// Editor of the test procedures (Include\*.utx); they are validated with the tests of their
	/// checklist.
	/// </summary>
	public class TestProcedureEditor : TextDocumentEditor<TextEditorBase>
	{
		public TestProcedureEditor(IIdeController controller) : base(controller)
		{
		}
	}

	/// <summary>
	/// Editor of the test environment of the manual tests.
	/// </summary>
	public class TestEnvironmentEditor : TextDocumentEditor<TestEnvironmentCodeEditor>
	{
		public TestEnvironmentEditor(IIdeController controller) : base(controller)
		{
		}
	}

	/// <summary>
	/// Editor of the test configurations (Products\Configurations\*.utx).
	/// </summary>
	public class TestConfigurationEditor : TextDocumentEditor<TestConfigurationCodeEditor>
	{
		public TestConfigurationEditor(IIdeController controller) : base(controller)
		{
		}
	}

	public class TestConfigurationCodeEditor : TextEditorBase
	{
		private readonly TestConfigurationsValidator FValidator = new TestConfigurationsValidator();

		protected override void ValidateDocument(Zalnovel.Model.MetaTextLine root, Zalnovel.Model.IMetaTextLoggingStream log)
		{
			FValidator.FileName = FileName;
			FValidator.ValidateRoot(root, log);
		}
	}
}
