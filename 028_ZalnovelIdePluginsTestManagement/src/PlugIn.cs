/*
 * Adds a test-management console to the IDE. Load connects to the controller, stores the workspace
 * root and docks two tool panels. It then loads test cases and configurations from folders under
 * that root and maps file kinds to editor factories and to one shared runner. Menu clicks arrive
 * in static handlers that forward to the instance held in FInstance, so Load must run before any
 * menu item or command fires. Upload, execute and fix requests are queued on the controller as
 * background actions rather than run inline.
 */
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.TestManagement.Actions;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Platform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// The test coverage management plugin to the IDE.
	/// </summary>
	public class PlugIn : IIdePlugIn
	{
		/// <summary>
		/// Lets the static click handlers reach the loaded instance. Connect sets it and Disconnect
		/// resets it to null, so it is null until Load and again after Unload.
		/// </summary>
		private static PlugIn			FInstance;

		private IIdeController			FController;
		/// <summary>
		/// Workspace root read from the Workspace option in Load. The test-case and configuration
		/// folders are built by appending backslash-separated segments to it.
		/// </summary>
		private string					FRoot;
		
		/// <summary>
		/// Gets a name of the plugin.
		/// </summary>
		public string Name
		{
			get
			{
				return "Консоль управления тестовым покрытием";
			}
		}

		/// <summary>
		/// Gets a copyright string.
		/// </summary>
		public string Copyright
		{
			get
			{
				return "® Иванов П.С., 1998-2017";
			}
		}

		/// <summary>
		/// Gets a version string.
		/// </summary>
		public string Version
		{
			get
			{
				return BuildInfo.BuildId;
			}
		}

		/// <summary>
		/// Gets a list of required plug-in names.
		/// </summary>
		public IEnumerable<string> Dependencies
		{
			get
			{
				return new List<string>();
			}
		}

		/// <summary>
		/// FInstance and FController are assigned before InitializeMenu, because InitializeMenu
		/// looks up menus through FController.
		/// </summary>
		private void Connect(IIdeController controller, ILoggingStream log)
		{
			FInstance = this;
			FController = controller;
			InitializeMenu();
		}

		private void Disconnect()
		{
			FInstance = null;
			FController = null;
		}

		/// <summary>
		/// The icon is a 16-pixel-high image read from the plugin assembly's resources. For
		/// example, icon "upload" resolves to component/upload.png.
		/// </summary>
		private static void CreateMenuItem(ItemCollection parent, string name, RoutedEventHandler handler, string icon)
		{
			var item = new MenuItem();
			item.Header = name;
			item.Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/" + icon + ".png")), Height = 16 };
			item.Click += handler;
			parent.Add(item);
		}

		/// <summary>
		/// Puts the upload entry under the Service menu, then adds a separator and the manual test
		/// entry under the Create menu. Both menus are fetched from the controller by name.
		/// </summary>
		private void InitializeMenu()
		{
			MenuItem service = FController.QueryNamedMenuItem("Service");
			CreateMenuItem(service.Items, "Опубликовать все тест-кейсы", UploadAllTests, "upload");

			MenuItem create = FController.QueryNamedMenuItem("Create");
			create.Items.Add(new Separator());
			CreateMenuItem(create.Items, "Ручной тест-кейс", CreateManualTest, "addtest");
		}


		/// <summary>
		/// WPF event handlers carry no instance, so these static methods forward to the loaded
		/// instance through FInstance.
		/// </summary>
		private static void UploadAllTests(object sender, RoutedEventArgs e)
		{
			FInstance.UploadAllTests();
		}

		private static void CreateManualTest(object sender, RoutedEventArgs e)
		{
			FInstance.CreateManualTest();
		}

		/// <summary>
		/// Unloads the plugin.
		/// </summary>
		public void Unload()
		{
			Disconnect();
		}

		/// <summary>
		/// Loads list of changes.
		/// </summary>
		/// <returns>Description of changes.</returns>
		public MetaTextLine QueryChangesLog()
		{
			// Parses the change log embedded as a resource in this assembly.
			return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TestManagement.MetaText.changelog", Terminator.Instance);
		}

		public MetaTextLine QuerySettingsDescriptor()
		{
			return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.TestManagement.MetaText.settings", Terminator.Instance);
		}

		/// <summary>
		/// Loads the plugin.
		/// </summary>
		/// <param name="controller">Basic functions of the IDE.</param>
		/// <param name="log">Logging stream.</param>
		public void Load(IIdeController controller, ILoggingStream log)
		{
			Connect(controller, log);

			FRoot = controller.QueryOption("Workspace");
			
			PluginTemporary.Temp = controller.QueryOption("TemporaryFiles");

			// Each tree control becomes the content of its own anchorable panel, and both panels
			// are added under the same group caption.
			var anchor = LoadToolPanel(log, "Тесты", "test", FTests);
			controller.AddPanel("Тестирование", anchor, true);

			var anchor2 = LoadToolPanel(log, "Конфигурации", "settings", FConfigurations);
			controller.AddPanel("Тестирование", anchor2, true);
			
			log.RegisterMessage(Severity.Trace, "Загрузка тест-кейсов");
			// The trees are created by field initializers, so they already exist when Load fills
			// them from folders under the workspace root.
			FTests.LoadTests(FRoot + @"\Products\TestCases", controller);

			FConfigurations.LoadConfigurations(FRoot + @"\Products\Configurations", controller);

			// Maps file kinds to editor factories. The kinds test, failed and success all open in
			// the automatic test editor.
			controller.RegisterEditingHandler("data", EditorFactory<DataPoolEditor>.Instance);
			controller.RegisterEditingHandler("test", EditorFactory<AutomaticTestEditor>.Instance);
			controller.RegisterEditingHandler("failed", EditorFactory<AutomaticTestEditor>.Instance);
			controller.RegisterEditingHandler("success", EditorFactory<AutomaticTestEditor>.Instance);
			controller.RegisterEditingHandler("checklist", EditorFactory<CheckListEditor>.Instance);
			controller.RegisterEditingHandler("testenvironment", EditorFactory<TestEnvironmentEditor>.Instance);
			controller.RegisterEditingHandler("testprocedure", EditorFactory<TestProcedureEditor>.Instance);
			controller.RegisterEditingHandler("testcase", EditorFactory<TestCaseEditor>.Instance);

			// One runner instance is shared by the "automatic", "test", "failed" and "success" handlers.
			TestRunner runner = new TestRunner();
			controller.RegisterRunningHandler("automatic", runner);
			controller.RegisterRunningHandler("test", runner);
			controller.RegisterRunningHandler("failed", runner);
			controller.RegisterRunningHandler("success", runner);
			FController.RegisterPluginCommand(new PluginCommand("Добавить ручной тест-кейс", "addtest", CreateManualTest));

		}
		
		/// <summary>
		/// Creates a tool windows.
		/// </summary>
		/// <param name="caption">Windows caption.</param>
		/// <param name="icon">Icon file name.</param>
		/// <param name="content">Tool content.</param>
		public static Zalnovel.Docking.Layout.LayoutAnchorable LoadToolPanel(ILoggingStream log, string caption, string icon, object content)
		{
			Zalnovel.Docking.Layout.LayoutAnchorable panel = new Zalnovel.Docking.Layout.LayoutAnchorable();
			panel.Title = caption;
			BitmapImage image = new BitmapImage(new Uri(@"pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/" + icon + ".png"));
			panel.IconSource = image;
			panel.Content = content;
			return panel;
		}

		private readonly TestsTree FTests = new TestsTree();
		private readonly TestConfigurationsTree FConfigurations = new TestConfigurationsTree();

	

		private void UploadAllTests()
		{
			// Only *.utx files directly in the TestCases folder are matched, not those in
			// subfolders. Each file gets its own background upload action, so an empty folder
			// queues nothing.
			string [] Files = Directory.EnumerateFiles(FRoot + @"\Products\TestCases", "*.utx").ToArray();
			foreach (var File in Files)
			{
				FController.AddBackgroundAction(new UploadTestAction(File, FController));
			}
		}

		internal void CreateManualTest()
		{
			FTests.CreateNewTest();
		}
		
		/// <summary>
		/// Gets a splash image.
		/// </summary>
		/// <returns></returns>
		public string QuerySplashImage()
		{
			return string.Empty;
		}

		internal void UploadTestCase(string path)
		{
			FController.AddBackgroundAction(new UploadTestAction(path, FInstance.FController));
		}

		/// <summary>
		/// Publishes the checklist to its component's checklist page, the one the documentation pages
		/// link to; the component is the path of the goal folder (t&lt;digits&gt;) above the file.
		/// </summary>
		internal void UploadCheckList(string path)
		{
			// Walks up from the file's folder to the nearest folder named t followed by digits.
			// For example, ws\t12\cases\list.chk checks cases (no match) and then t12 (match). If
			// the walk reaches the top with no match, GetDirectoryName returns null and nothing is
			// uploaded.
			var goal = Path.GetDirectoryName(path);
			while (goal != null && !System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileName(goal), @"^t\d+$"))
				goal = Path.GetDirectoryName(goal);
			if (goal == null) return;
			string component, target;
			ProjectMetaData.WorkspaceData.GetComponentNameAndTarget(goal, out component, out target);
			// Dots in the component name become colons in the target, so component a.b yields a
			// target ending in a:b:CheckList:G1.
			FController.AddBackgroundAction(new UploadTestAction(path, FController,
				"ulr:productlist:" + component.Replace(".", ":") + ":CheckList:G1"));
		}

		internal static PlugIn Instance
		{
			get
			{
				return FInstance;
			}
		}

		public string Configurations
		{
			get
			{
				// Same folder that Load reads configurations from.
				return FRoot + @"\Products\Configurations";
			}
		}

		internal void ExecuteAutomaticTest(string path, string set)
		{
			// The set name is passed with the test path to the execution action, which runs in the
			// background.
			FController.AddBackgroundAction(new ExecuteTestCaseAction(path, set, FInstance.FController));
		}

		internal void ExecuteAutomaticFix(IList<string> toProcess)
		{
			// The whole list goes to one background action instead of one action per file.
			OpenProblemFilesAndFixThemAction Fixer = new OpenProblemFilesAndFixThemAction(toProcess);
			FController.AddBackgroundAction(Fixer);
		}
	}
}
