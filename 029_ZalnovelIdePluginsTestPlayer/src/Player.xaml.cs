/*
 * Guides a user through a manual test run in a docked console page and records a verdict for each
 * test. RunPmi starts the flow. The product picker and the configuration picker feed into Run,
 * which shows the start or resume choice. Selector_Proceed or FConfigSelector_Proceed then builds
 * the plan from .utx test case files through WriteTestSequence, and TestCompleted with RunNextTest
 * moves through that plan. Each verdict updates both the on-screen plan steps and a MetaTextLine
 * session tree. The two are linked by dictionaries keyed by test id and "id.variant", and the tree
 * is rewritten to the session file so LoadSession can resume it. A failure also files a Jira
 * issue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Atlassian.Jira;
using Zalnovel.Console;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.StateMachine;
using Microsoft.Win32;
using Application = System.Windows.Application;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Zalnovel.Ide.Plugins.TestPlayer
{
	public partial class Player
	{
		private string FWorkspace;
		private MetaTextLine FSessionLog;
		private MetaTextLine FStatus;
		private MetaTextLine FTests;
		private MetaTextLine FConfiguration;
		private LayoutDocument FPage;
		private readonly List<ProductDescriptor> FProducts = new List<ProductDescriptor>();
		private readonly List<SOLVEVANPlanStep> FTestsToRun = new List<SOLVEVANPlanStep>();
		/// <summary>
		/// Session-tree nodes keyed by test id for whole tests and by "id.variantKey" for variants.
		/// It uses the same keys as FStepsIndex, so a status written to one can be mirrored in the
		/// other.
		/// </summary>
		private readonly Dictionary<string, MetaTextLine> FTestsIndex = new Dictionary<string, MetaTextLine>();
		/// <summary>
		/// Plan steps keyed exactly like FTestsIndex. LoadSession uses both maps to restore
		/// on-screen status and saved text for each key it reads.
		/// </summary>
		private readonly Dictionary<string, SOLVEVANPlanStep> FStepsIndex = new Dictionary<string, SOLVEVANPlanStep>();
		private TestingProgress FProgress = new TestingProgress();
		private SelectorPlugin FConfigSelector = new SelectorPlugin();
		private SelectorPlugin FProductSelector = new SelectorPlugin();
		private string FUser;
		private readonly Jira FClient;
		/// <summary>
		/// Set once a test session starts and cleared when every test is finished; step_OnClick
		/// ignores plan clicks while it is false.
		/// </summary>
		private bool FInProgress;
		private string FProductsRoot;
		private string FProductDescriptor;
		private string FProductConfig;
		private string FProduct;
		private string FGoal;
		/// <summary>
		/// Reused for the current preparation step: first the product-selection step, then the
		/// configuration step created in Run, which StartTestSession marks Success.
		/// </summary>
		private SOLVEVANPlanStep FPrepare;
		/// <summary>
		/// Position of the current test in FTestsToRun. StartTestSession sets it to -1, so the
		/// first RunNextTest increment lands on index 0.
		/// </summary>
		private int FIndex;
		/// <summary>
		/// Position of the current variant inside FTestsToRun[FIndex].SubSteps; it is only
		/// meaningful when that test has variants.
		/// </summary>
		private int FStepIndex;
		private string FSessionName;
		private List<MetaTextLine> FConfigurations = new List<MetaTextLine>();
		private string FSessionsFolder;
		/// <summary>
		/// Two-region layout (console above a 400-high selector) shown while choosing how to start.
		/// </summary>
		private IStatePresenter<IConsoleContext, DialogEventArgs> FMainPresenter;
		/// <summary>
		/// Three-region layout (progress, console, selector) built by StartTestSession and shown
		/// again after the Jira wait panel.
		/// </summary>
		private IStatePresenter<IConsoleContext, DialogEventArgs> FRuningPresenter;
		/// <summary>
		/// Configuration node chosen by the user or restored from a session; null means no
		/// configuration filtering.
		/// </summary>
		private MetaTextLine FActiveConfiguration;

		public Player()
		{
			InitializeComponent();
			// Creates the REST client that SetStatus uses to file a bug issue whenever a test or
			// variant is marked failed.
			FClient = Jira.CreateRestClient("http://jira.example:8080", "jira.robot", "<JIRA_PASSWORD>");
		}

		/// <summary>
		/// Derives all per-run paths from the chosen product and goal, then builds the session tree
		/// and start screen through Run.
		/// </summary>
		public void RunTests(string product, string goal)
		{
			ConsoleView.TitleAction = product + " " + goal;
			ConsoleView.Console.LogMessage("Продукт:" + product);
			ConsoleView.Console.LogMessage("Цель:   " + goal);
			FGoal = goal;
			FProduct = product;
			// Per product and goal configuration file, e.g. product "A.B" and goal "G" gives
			// Products\Configurations\A.B.G.utx.
			FProductConfig = FProductsRoot + @"\Configurations\" + product + "." + goal + ".utx";
			// The user name and a 12-hour timestamp are appended with no separator, e.g.
			// A.B.G.<user>20240101093000.session. A new session always gets a new file name unless
			// one is later chosen for resuming.
			FSessionName = FProductsRoot + @"\TestLogs\" + product + "." + goal + "." + FUser + DateTime.Now.ToString("yyyyMMddhhmmss") + ".session";
			// Dots in the product name become folders, so "A.B" with goal "G" resolves to
			// <workspace>\A\B\G\product.requirements.
			Run(FWorkspace + @"\" + product.Replace(".", @"\") + @"\" + goal + @"\product.requirements");
		}

		/// <summary>
		/// Entry point: stores the page, user and workspace, ensures the TestLogs folder exists for
		/// session files, then shows the product picker.
		/// </summary>
		public void RunPmi(LayoutDocument page, string user, string workspace)
		{
			FPage = page;
			FUser = user;
			FProductsRoot = workspace + @"\Products";
			FWorkspace = workspace;
			if (!Directory.Exists(FProductsRoot + @"\TestLogs\"))
				Directory.CreateDirectory(FProductsRoot + @"\TestLogs\");
			LoadProduct();
		}

		/// <summary>
		/// Fills the product selector with one choice per descriptor in WorkspaceData.Products,
		/// adding each descriptor to FProducts in the same order. Because of that shared order, a
		/// choice index returned by the selector can index FProducts directly.
		/// </summary>
		public void LoadProduct()
		{
			ConsoleView.TitleAction = "Выбор продукта";
			FPrepare = ConsoleView.AddStep(null, "Выбор продукта");
			ConsoleView.DrawPlan();
			FProductSelector.ActivateState(null, new DialogEventArgs());
			foreach (var product in WorkspaceData.Products)
			{
				foreach (var goal in product.Value)
				{
					foreach (var descriptor in goal.Value.Items)
					{
						// Descriptors get their product name from the outer key here;
						// FProductSelector_Proceed later reads it back to build paths.
						descriptor.ProductName = product.Key;
						FProductSelector.AddChoise(product.Key + " " + descriptor.Goal, descriptor.Name, "pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/product.png");
						FProducts.Add(descriptor);
					}
				}
			}
			// The handler continues the flow once the user confirms or cancels the product choice.
			FProductSelector.Proceed += FProductSelector_Proceed;
			ConsoleView.ShowPresenter(FProductSelector);
			ConsoleView.DrawPlan();
		}

		/// <summary>
		/// Any result other than Ok saves whatever session exists and closes the page. Otherwise it
		/// finishes the product step and continues with the chosen product and goal.
		/// </summary>
		void FProductSelector_Proceed(DialogEventArgs obj)
		{
			if (obj.Kind != ConsoleDialogResult.Ok)
			{
				SaveSession();
				FPage.Close();
			}
			else
			{
				FPrepare.Status = PlanStepStatus.Success;
				// Choice index maps one-to-one onto FProducts, which LoadProduct filled in
				// selector order.
				var index = (int)obj.QueryProperty("Choise");
				var product = FProducts[index];
				FPage.Title = "Проход ПМИ: " + product.ProductName + " " + product.Goal;
				RunTests(product.ProductName, product.Goal);
			}
		}

		/// <summary>
		/// Creates a fresh session tree, with Status set to Incompleted and empty Tests and
		/// Configuration nodes. It clears both key maps, adds the configuration plan step, and
		/// shows the start or resume selector. Its choice index is handled by Selector_Proceed.
		/// </summary>
		private void Run(string productDescriptor)
		{
			FSessionLog = new MetaTextLine("Session");
			FSessionLog.AddChildren("Product", FProduct);
			FSessionLog.AddChildren("Goal", FGoal);
			FStatus = new MetaTextLine("Status", "Incompleted", FSessionLog);
			FTests = new MetaTextLine("Tests", FSessionLog);
			FConfiguration = new MetaTextLine("Configuration", FSessionLog);

			FProductDescriptor = productDescriptor;
			FTestsIndex.Clear();
			FStepsIndex.Clear();
			// add start test configuration step
			FPrepare = ConsoleView.AddStep(null, "Выбор конфигурации");
			// When the user reactivates this step, prepare_BeforeActivate refills the selector
			// with the start choice and subscribes Selector_Proceed again.
			FPrepare.Presenter = ConsoleView.Selector;
			FPrepare.BeforeActivate += prepare_BeforeActivate;
			ConsoleView.DrawPlan();
			ConsoleView.Selector.Title = "Соберите необходимую конфигурацию аппаратуры и нажмите 'Начать тестирование'";
			// Choice 0 starts a new session and choice 1 resumes one; Selector_Proceed switches on
			// these positions, so their order must stay as is.
			ConsoleView.Selector.AddChoise("Начать тестирование", "Начать новую сессию тестов",
				"pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/starttesting.png");
			ConsoleView.Selector.AddChoise("Продолжить тестирование", "Продолжить тесты",
				"pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/open.png");
			FMainPresenter = ConsoleView.MakeDualRegionFixedBottom(ConsoleView.Console, ConsoleView.Selector, 400);
			ConsoleView.ShowPresenter((GridPresenter)FMainPresenter);
			ConsoleView.Selector.Proceed += Selector_Proceed;
			ConsoleView.Selector.ActivateState(null, new DialogEventArgs());
			ConsoleView.Console.LogSystemMessage("Подготовка к проходу ПМИ");
			ConsoleView.Console.LogSystemMessage("Специалист: " + FUser);
			FPrepare.Status = PlanStepStatus.Active;
		}

		/// <summary>
		/// Groups tests by Stage into First, Begin, any other value, End, Last, in that order. The
		/// original order is kept within each group. E.g. stages [End, X, First, Last, Begin] come
		/// out as [First, Begin, X, End, Last].
		/// </summary>
		private static IEnumerable<TestDescriptor> SortTestDescriptors(IEnumerable<TestDescriptor> descriptors)
		{
			var result = new List<TestDescriptor>();
			var lastTests = new List<TestDescriptor>();
			var otherTests = new List<TestDescriptor>();
			var firstTests = new List<TestDescriptor>();
			var beginTests = new List<TestDescriptor>();
			var endTests = new List<TestDescriptor>();
			foreach (var descriptor in descriptors)
			{
				switch (descriptor.Stage)
				{
					case "First":
						firstTests.Add(descriptor);
						break;
					case "Begin":
						beginTests.Add(descriptor);
						break;
					case "Last":
						lastTests.Add(descriptor);
						break;
					case "End":
						endTests.Add(descriptor);
						break;
					default:
						otherTests.Add(descriptor);
						break;
				}
			}
			result.AddRange(firstTests);
			result.AddRange(beginTests);
			result.AddRange(otherTests);
			result.AddRange(endTests);
			result.AddRange(lastTests);
			return result;
		}

		/// <summary>
		/// Adds one plan step and one "Planned" session node per test, plus a child step and node
		/// per variant.
		/// </summary>
		private void WriteTestSequence(IEnumerable<TestDescriptor> descriptors)
		{
			var index = 0;
			foreach (var descriptor in descriptors)
			{
				// Index counts every plan row, variants included, so it matches the row position
				// used by ScrollPlanTo. A test with two variants takes rows 1–3 and the next test
				// starts at 4.
				index++;
				var step = ConsoleView.AddStep(null, descriptor.Id + " " + descriptor.Name);
				step.OnClick += step_OnClick;
				// A duplicate test id makes Dictionary.Add throw, so test ids must be unique
				// across the selected files.
				FStepsIndex.Add(descriptor.Id, step);
				var branch = FTests.AddChildren(descriptor.Id, "Planned");
				FTestsIndex.Add(descriptor.Id, branch);
				step.Tag = descriptor;
				step.Index = index;
				FTestsToRun.Add(step);
				if (descriptor.Variants != null)
				{
					foreach (var node in descriptor.Variants.Nodes)
					{
						// Variant keys already indexed for this test are skipped, so repeated
						// variant nodes produce one row.
						if (FTestsIndex.ContainsKey(descriptor.Id + "." + node.KeyValue))
							continue;
						var vars = node.QueryNode("Variables");
						if (vars != null)
						{
							// A variant with a Variables/Card node is labelled with the card value
							// cut at its first "(" by GetCardId; any other variant is labelled
							// with its key alone.
							var card = vars.QueryNode("Card");
							if (card != null)
							{
								index++;
								var substep = ConsoleView.AddStep(step, "Карта: " + node.KeyValue + ", " + GetCardId(card.KeyValue));
								substep.Index = index;
								// Variant steps carry their key as Tag; SetStatus joins it to the
								// parent test id to find the session node.
								substep.Tag = node.KeyValue;
								substep.OnClick += step_OnClick;
								var subsubBranch = branch.AddChildren(node.KeyValue, "Planned");
								FTestsIndex.Add(descriptor.Id + "." + node.KeyValue, subsubBranch);
								FStepsIndex.Add(descriptor.Id + "." + node.KeyValue, substep);
								continue;
							}
						}
						index++;
						var defSubstep = ConsoleView.AddStep(step, node.KeyValue);
						defSubstep.Index = index;
						defSubstep.Tag = node.KeyValue;
						defSubstep.OnClick += step_OnClick;
						var defSubsubBranch = branch.AddChildren(node.KeyValue, "Planned");
						FTestsIndex.Add(descriptor.Id + "." + node.KeyValue, defSubsubBranch);
						FStepsIndex.Add(descriptor.Id + "." + node.KeyValue, defSubstep);
					}
				}
			}
			ConsoleView.DrawPlan();
		}

		/// <summary>
		/// Lets the user jump to any test or variant in the plan while a session runs. The step
		/// left behind is put back to Planned, so RunNextTest will return to it.
		/// </summary>
		private void step_OnClick(SOLVEVANPlanStep step)
		{
			int newIndex, StepIndex;
			if (!FInProgress || !FindTestIndex(step, out newIndex, out StepIndex)) return;
			// FindTestIndex already returns only indices inside FTestsToRun; this is an extra
			// bound check.
			if (newIndex >= FTestsToRun.Count) return;
			if (FIndex < FTestsToRun.Count)
			{
				// If the current test has variants, only the current variant is reset; otherwise
				// the whole test is.
				if (FTestsToRun[FIndex].SubStepsCount > 0)
				{
					ConsoleView.Console.LogDebug("Шаг пропущен");
					SetStatus(FIndex, FStepIndex, PlanStepStatus.Planned);
				}
				else
				{
					SetStatus(FIndex, PlanStepStatus.Planned);
					ConsoleView.Console.LogDebug("Тест пропущен");
				}
			}
			FIndex = newIndex;
			ConsoleView.Selector.Title = "Выполните тест: " + FTestsToRun[FIndex].Name;
			FTestsToRun[FIndex].Status = PlanStepStatus.Active;
			ConsoleView.Console.LogMessage("Выполните тест: " + FTestsToRun[FIndex].Name);
			ConsoleView.ScrollPlanTo(FTestsToRun[FIndex].Index);
			// A click on a variant activates only that variant. A click on a parent test starts
			// from its first variant, and ExecuteTestStep moves forward to the next planned
			// variant.
			if (StepIndex != -1)
			{
				FStepIndex = StepIndex;
				ConsoleView.Selector.Title = "Выполните тест: " + FTestsToRun[FIndex].Name + Environment.NewLine +
											 FTestsToRun[FIndex].SubSteps[FStepIndex].Name;
				ConsoleView.Console.LogMessage("Выполните вариант: " + FTestsToRun[FIndex].SubSteps[FStepIndex].Name);
				FTestsToRun[FIndex].SubSteps[FStepIndex].Status = PlanStepStatus.Active;
			}
			else
			{
				// Clicking a parent test with variants starts at variant 0; ExecuteTestStep then
				// skips ahead to the first variant still Planned.
				if (FTestsToRun[FIndex].SubStepsCount > 0)
				{
					FStepIndex = 0;
					ExecuteTestStep();
				}
			}
		}

		/// <summary>
		/// Linear search over tests and their variants by reference. It returns stepIndex -1 when
		/// the click was on a test row itself, and false with both outputs -1 when the step is not
		/// in the plan.
		/// </summary>
		private bool FindTestIndex(SOLVEVANPlanStep step, out int newIndex, out int stepIndex)
		{
			for (int I = 0; I < FTestsToRun.Count; I++)
			{
				if (FTestsToRun[I] == step)
				{
					newIndex = I;
					stepIndex = -1;
					return true;
				}
				for (int J = 0; J < FTestsToRun[I].SubStepsCount; J++)
				{
					if (FTestsToRun[I].SubSteps[J] == step)
					{
						newIndex = I;
						stepIndex = J;
						return true;
					}
				}
			}
			newIndex = -1;
			stepIndex = -1;
			return false;
		}

		/// <summary>
		/// Refills the selector with the start choice and subscribes Selector_Proceed again when
		/// the configuration step is activated once more.
		/// </summary>
		private void prepare_BeforeActivate(IConsoleContext arg1, DialogEventArgs arg2, bool arg3)
		{
			ConsoleView.Selector.Title = "Соберите необходимую конфигурацию аппаратуры и нажмите 'Начать тестирование'";
			ConsoleView.Selector.AddChoise("Начать тестирование", "Начать тесты",
				"pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/starttesting.png");
			ConsoleView.Selector.Proceed += Selector_Proceed;
		}

		/// <summary>
		/// Handles the start or resume choice. Cancel saves and closes the page. Choice 0 either
		/// hands over to the configuration picker or builds the full plan directly, and choice 1
		/// resumes from a session file the user picks.
		/// </summary>
		private void Selector_Proceed(DialogEventArgs obj)
		{
			if (obj.Kind != ConsoleDialogResult.Ok)
			{
				SaveSession();
				FPage.Close();
			}
			else
			{
				UpdateStatistics();
				switch ((int)obj.QueryProperty("Choise"))
				{
					case 0:
						ConsoleView.Console.LogSystemMessage("Начат новый проход ПМИ");
						FConfigurations.Clear();
						// If the product configuration file has a Configurations node, the flow
						// stops here. FConfigSelector_Proceed then builds the plan filtered by the
						// chosen configuration.
						var productConfig = MetaTextParser.ParseFile(FProductConfig, Terminator.Instance);
						if (productConfig != null)
						{
							var configurations = productConfig.QueryNode("Configurations");
							if (configurations != null)
							{
								FConfigSelector.Clear();
								FConfigSelector.ActivateState(null, new DialogEventArgs());
								foreach (var configNode in configurations.Nodes)
								{
									FConfigurations.Add(configNode);
									var text = configNode.KeyValue;
									// A configuration node without a value is listed under its
									// key; FConfigurations keeps the same order as the choices.
									if (string.IsNullOrEmpty(text))
										text = configNode.Key;
									FConfigSelector.AddChoise(text, "", "pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/configuration.png");
								}
								ConsoleView.ShowPresenter(FConfigSelector);
								FConfigSelector.Proceed += FConfigSelector_Proceed;
								return;
							}
						}
						// Without configurations every test file whose Tags contain the product
						// goal is used, unfiltered. A missing descriptor or TestCases folder
						// silently aborts the start.
						var product = MetaTextParser.Load<ProductDescriptor>(FProductDescriptor, Terminator.Instance);
						if (product == null) return;
						var casesRoot = FProductsRoot + @"\TestCases";
						if (!Directory.Exists(casesRoot)) return;
						var goal = product.Goal;
						FSessionsFolder = FProductsRoot + @"\TestLogs\";
						var descriptors = new List<TestDescriptor>();
						foreach (var file in Directory.GetFiles(casesRoot, "*.utx"))
						{
							var descriptor = MetaTextParser.Load<TestDescriptor>(file, Terminator.Instance);
							if (Select(goal, descriptor.Tags))
								descriptors.Add(descriptor);
						}
						// The order matters: the plan must exist before StartTestSession switches
						// the selector, and the initial save writes the all-Planned tree before
						// the first test is offered.
						WriteTestSequence(SortTestDescriptors(descriptors));
						StartTestSession();
						SaveSession();
						RunNextTest();
						break;
					case 1:
						var openFile = new OpenFileDialog { InitialDirectory = FSessionsFolder, Filter = "Файлы сессий ПМИ (*.session)|*.session" };
						var dialogResult = openFile.ShowDialog();
						// ShowDialog returns a nullable bool; only an explicit true continues.
						if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
						{
							// StartTestSession runs before loading, which resets FIndex to -1, so
							// RunNextTest afterwards starts at the first test still with Planned
							// work.
							StartTestSession();
							FSessionName = openFile.FileName;
							LoadSession();
							RunNextTest();
						}
						else
						{
							ConsoleView.Console.LogMessage("Отменено");
						}
						break;
				}
			}
		}

		/// <summary>
		/// Switches from preparation to running. It shows the progress layout, marks the
		/// preparation step done and puts FIndex before the first test. It also replaces the
		/// selector choices with the five verdicts and moves the selector's Proceed from
		/// Selector_Proceed to TestCompleted.
		/// </summary>
		private void StartTestSession()
		{
			FRuningPresenter = ConsoleView.MakeTripleRegionFixedBottom(FProgress, ConsoleView.Console, ConsoleView.Selector, 200, 400);
			ShowRunTestsPanel();
			FInProgress = true;
			FPrepare.Status = PlanStepStatus.Success;
			ConsoleView.Selector.Proceed -= Selector_Proceed;
			FIndex = -1;
			ConsoleView.Selector.Clear();
			// Verdict choices 0–4 are Passed, Failed, Skip, Defer, Not applicable. TestCompleted
			// switches on these exact positions.
			ConsoleView.Selector.AddChoise("Тест пройден", "Все проверки выполнены успешно",
				"pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/success.png");
			ConsoleView.Selector.AddChoise("Тест провален", "Ошибка при выполнении теста",
				"pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/fail.png");
			ConsoleView.Selector.AddChoise("Пропустить", "Исключить тест из выполнения по решению специалиста",
				"pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/skip.png");
			ConsoleView.Selector.AddChoise("Отложить", "Пройти тест позже",
				"pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/delay.png");
			ConsoleView.Selector.AddChoise("Тест неприменим", "Ошибка формирования покрытия",
				"pack://application:,,,/Zalnovel.Ide.Plugins.TestPlayer;component/notapplicable.png");
			ConsoleView.Selector.Proceed += TestCompleted;
		}

		/// <summary>
		/// Records the chosen configuration in the session tree, then builds the plan from matching
		/// test files filtered by FilterDescriptors. The remaining start-up steps are the same as
		/// choice 0 of Selector_Proceed.
		/// </summary>
		void FConfigSelector_Proceed(DialogEventArgs obj)
		{
			if (obj.Kind != ConsoleDialogResult.Ok)
			{
				SaveSession();
				FPage.Close();
			}
			else
			{
				var index = (int)obj.QueryProperty("Choise");
				// The choice index lines up with FConfigurations because both were filled in the
				// same loop in Selector_Proceed.
				FActiveConfiguration = FConfigurations[index];
				FConfiguration.KeyValue = FActiveConfiguration.Key;
				var product = MetaTextParser.Load<ProductDescriptor>(FProductDescriptor, Terminator.Instance);
				if (product == null) return;
				var casesRoot = FProductsRoot + @"\TestCases";
				if (!Directory.Exists(casesRoot)) return;
				var goal = product.Goal;
				FSessionsFolder = FProductsRoot + @"\TestLogs\";
				var descriptors = new List<TestDescriptor>();
				foreach (var file in Directory.GetFiles(casesRoot, "*.utx"))
				{
					var descriptor = MetaTextParser.Load<TestDescriptor>(file, Terminator.Instance);
					if (Select(goal, descriptor.Tags))
						descriptors.Add(descriptor);
				}
				descriptors = FilterDescriptors(descriptors);
				WriteTestSequence(SortTestDescriptors(descriptors));
				StartTestSession();
				SaveSession();
				RunNextTest();
			}
		}

		/// <summary>
		/// With no active configuration all tests pass. Otherwise it keeps tests that have no
		/// Configuration plus those whose Configuration equals the active node's key, e.g. key "C1"
		/// keeps "" and "C1" but drops "C2".
		/// </summary>
		private List<TestDescriptor> FilterDescriptors(List<TestDescriptor> descriptors)
		{
			if (FActiveConfiguration == null)
				return descriptors;
			var result = new List<TestDescriptor>();
			foreach (var descriptor in descriptors)
			{
				if (string.IsNullOrEmpty(descriptor.Configuration) || descriptor.Configuration == FActiveConfiguration.Key)
					result.Add(descriptor);
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the plan exactly as a new session would and restores the configuration filter
		/// from the saved tree. It then copies each saved status into both the session tree and the
		/// plan steps.
		/// </summary>
		private void LoadSession()
		{
			var product = MetaTextParser.Load<ProductDescriptor>(FProductDescriptor, Terminator.Instance);
			if (product == null) return;
			var casesRoot = FProductsRoot + @"\TestCases";
			if (!Directory.Exists(casesRoot)) return;
			var goal = product.Goal;
			FSessionsFolder = FProductsRoot + @"\TestLogs\";
			var allDescriptors = new List<TestDescriptor>();
			foreach (var file in Directory.GetFiles(casesRoot, "*.utx"))
			{
				var descriptor = MetaTextParser.Load<TestDescriptor>(file, Terminator.Instance);
				if (Select(goal, descriptor.Tags))
					allDescriptors.Add(descriptor);
			}
			ConsoleView.Console.LogSystemMessage("Возобновление сессии ПМИ");
			ConsoleView.Console.LogSystemMessage("Специалист: " + FUser);
			ConsoleView.Console.LogMessage("Загрузка " + FSessionName);
			// The session file must contain Session, Status and Tests nodes; these lookups are not
			// null-checked.
			var session = MetaTextParser.ParseFile(FSessionName, Terminator.Instance);
			var sessionNode = session.QueryNode("Session");
			FStatus.KeyValue = sessionNode.QueryNode("Status").KeyValue;
			var configNode = sessionNode.QueryNode("Configuration");
			if (configNode != null && !string.IsNullOrEmpty(configNode.KeyValue))
			{
				FConfiguration.KeyValue = configNode.KeyValue;
				FConfigurations.Clear();
				var productConfig = MetaTextParser.ParseFile(FProductConfig, Terminator.Instance);
				var configurations = productConfig != null ? productConfig.QueryNode("Configurations") : null;
				if (configurations != null)
				{
					FConfigSelector.Clear();
					FConfigSelector.ActivateState(null, new DialogEventArgs());
					foreach (var configNodeItem in configurations.Nodes)
					{
						var config = configNodeItem;
						FConfigurations.Add(config);
					}
					// The saved configuration key selects the active node, so FilterDescriptors
					// rebuilds the same plan as the original run.
					FActiveConfiguration = configurations.QueryNode(configNode.KeyValue);
				}
			}
			allDescriptors = FilterDescriptors(allDescriptors);
			WriteTestSequence(SortTestDescriptors(allDescriptors));
			var testsNode = sessionNode.QueryNode("Tests");
			// Every saved key, "id" or "id.variant", must exist in the rebuilt plan; otherwise the
			// dictionary indexer throws.
			foreach (var node in testsNode.Nodes)
			{
				ConsoleView.Console.LogMessage(node.Key + " : " + node.KeyValue);
				var status = node.KeyValue.ToPlanStepStatus();
				FTestsIndex[node.Key].KeyValue = node.KeyValue;
				FStepsIndex[node.Key].Status = status;
				foreach (var subNode in node.Nodes)
				{
					var sNode = subNode;
					ConsoleView.Console.LogMessage(sNode.Key + " : " + sNode.KeyValue);
					status = sNode.KeyValue.ToPlanStepStatus();
					FTestsIndex[node.Key + "." + sNode.Key].KeyValue = sNode.KeyValue;
					FStepsIndex[node.Key + "." + sNode.Key].Status = status;
				}
			}
			// Parent status is recomputed from the restored variant statuses rather than taken
			// only from the saved value.
			foreach (var step in FTestsToRun)
				UpdateTestStatus(step);
			ConsoleView.Console.LogSuccess("Возобновление проведено успешно");
		}

		private void SaveSession()
		{
			// Nothing to save before a product is chosen.
			if (FSessionLog == null) return;
			var resultText = FSessionLog.Serialize("");
			// Writes the whole tree in Windows code page 1251, replacing the file at FSessionName
			// each time.
			File.WriteAllText(FSessionName, resultText, System.Text.Encoding.GetEncoding(1251));
		}

		/// <summary>
		/// Applies the chosen verdict to the current variant or test. For a test with variants,
		/// FStepIndex moves forward and ExecuteTestStep continues inside the same test. Once the
		/// last variant is done, control falls through to RunNextTest.
		/// </summary>
		private void TestCompleted(DialogEventArgs obj)
		{
			if (obj.Kind != ConsoleDialogResult.Ok)
			{
				SaveSession();
				FPage.Close();
			}
			else
			{
				switch ((int)obj.QueryProperty("Choise"))
				{
					case 0:
						// Defer (case 3) uses the same pattern but writes Planned, so the item is
						// offered again when RunNextTest wraps around.
						if (FTestsToRun[FIndex].SubStepsCount > 0)
						{
							ConsoleView.Console.LogSuccess("Шаг пройден");
							SetStatus(FIndex, FStepIndex, PlanStepStatus.Success);
							FStepIndex++;
							if (FStepIndex < FTestsToRun[FIndex].SubStepsCount)
							{
								ExecuteTestStep();
								return;
							}
						}
						else
						{
							SetStatus(FIndex, PlanStepStatus.Success);
							ConsoleView.Console.LogSuccess("Тест пройден");
						}
						break;
					case 1:
						if (FTestsToRun[FIndex].SubStepsCount > 0)
						{
							ConsoleView.Console.LogError("Шаг провален");
							SetStatus(FIndex, FStepIndex, PlanStepStatus.Error);
							FStepIndex++;
							if (FStepIndex < FTestsToRun[FIndex].SubStepsCount)
							{
								ExecuteTestStep();
								return;
							}
						}
						else
						{
							SetStatus(FIndex, PlanStepStatus.Error);
							ConsoleView.Console.LogError("Тест провален");
						}
						break;
					case 2:
						if (FTestsToRun[FIndex].SubStepsCount > 0)
						{
							ConsoleView.Console.LogDebug("Шаг пропущен");
							SetStatus(FIndex, FStepIndex, PlanStepStatus.Skipped);
							FStepIndex++;
							if (FStepIndex < FTestsToRun[FIndex].SubStepsCount)
							{
								ExecuteTestStep();
								return;
							}
						}
						else
						{
							SetStatus(FIndex, PlanStepStatus.Skipped);
							ConsoleView.Console.LogDebug("Тест пропущен");
						}
						break;
					case 3:
						if (FTestsToRun[FIndex].SubStepsCount > 0)
						{
							ConsoleView.Console.LogDebug("Шаг отложен");
							SetStatus(FIndex, FStepIndex, PlanStepStatus.Planned);
							FStepIndex++;
							if (FStepIndex < FTestsToRun[FIndex].SubStepsCount)
							{
								ExecuteTestStep();
								return;
							}
						}
						else
						{
							SetStatus(FIndex, PlanStepStatus.Planned);
							ConsoleView.Console.LogDebug("Тест отложен");
						}
						break;
					case 4:
						if (FTestsToRun[FIndex].SubStepsCount > 0)
						{
							ConsoleView.Console.LogWarning("Шаг неприменим");
							SetStatus(FIndex, FStepIndex, PlanStepStatus.Warning);
							FStepIndex++;
							if (FStepIndex < FTestsToRun[FIndex].SubStepsCount)
							{
								ExecuteTestStep();
								return;
							}
						}
						else
						{
							SetStatus(FIndex, PlanStepStatus.Warning);
							ConsoleView.Console.LogWarning("Тест неприменим");
						}
						break;
				}
				RunNextTest();
			}
		}

		/// <summary>
		/// Sets one variant's status, recomputes its parent and writes
		/// "&lt;Status&gt;,&lt;user&gt;" to the "id.variantKey" session node. On Error it also
		/// files a Jira bug. It finishes by refreshing progress and saving the session.
		/// </summary>
		private void SetStatus(int index, int stepIndex, PlanStepStatus status)
		{
			// An out-of-range variant index is ignored without updating anything.
			if (stepIndex >= FTestsToRun[index].SubStepsCount) return;
			FTestsToRun[index].SubSteps[stepIndex].Status = status;
			UpdateTestStatus(FTestsToRun[index]);
			var stepData = ((TestDescriptor)FTestsToRun[index].Tag).Id + "." + FTestsToRun[index].SubSteps[stepIndex].Tag;
			switch (status)
			{
				case PlanStepStatus.Success:
					FTestsIndex[stepData].KeyValue = "Success," + FUser;
					break;
				case PlanStepStatus.Planned:
					FTestsIndex[stepData].KeyValue = "Planned," + FUser;
					break;
				case PlanStepStatus.Skipped:
					FTestsIndex[stepData].KeyValue = "Skipped," + FUser;
					break;
				case PlanStepStatus.Error:
					FTestsIndex[stepData].KeyValue = "Fail," + FUser;
					// The wait panel is shown and DoEvents is called before the blocking Jira
					// request, so the panel is drawn while the call runs.
					ConsoleView.Wait.Title = "Оформление запроса";
					ConsoleView.Wait.Details = "Оформляем запрос о провале варианта " + FTestsToRun[index].SubSteps[stepIndex].Name +
												" теста " + FTestsToRun[index].Name;
					ConsoleView.ShowPresenter(ConsoleView.Wait);
					ConsoleView.UpdateLayout();
					DoEvents();
					try
					{
						var uncIssue = FClient.CreateIssue("UN");
						// The assignee is derived from the current user name by fixed substring
						// replacements.
						uncIssue.Assignee = FUser.Replace("a.tester", "a.tester2").Replace("b.tester", "master");
						uncIssue.Reporter = "jira.robot";
						uncIssue.Priority = "High";
						uncIssue.Type = "Bug";
						uncIssue.Summary = "Провален тест : " + FTestsToRun[index].Name;
						uncIssue.Description = "При проходе ПМИ провалился вариант " + FTestsToRun[index].SubSteps[stepIndex].Name + " теста " +
												FTestsToRun[index].Name;
						uncIssue.SaveChanges();
						ConsoleView.Console.LogMessage("Создан запрос " + uncIssue.Key);
					}
					catch (Exception ex)
					{
						ConsoleView.Console.LogError("Запрос не создан " + ex.ToString());
					}
					// Restores the running layout that the wait panel replaced.
					ShowRunTestsPanel();
					break;
				case PlanStepStatus.Warning:
					FTestsIndex[stepData].KeyValue = "NotApplicable," + FUser;
					break;
				case PlanStepStatus.Active:
					FTestsIndex[stepData].KeyValue = "Active," + FUser;
					break;
			}
			UpdateStatistics();
			SaveSession();
		}

		/// <summary>
		/// Invokes an empty delegate synchronously at Background priority, so queued
		/// higher-priority dispatcher work such as layout and rendering runs first.
		/// </summary>
		public static void DoEvents()
		{
			//This is in the System.Windows.Threading namespace
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
		}

		/// <summary>
		/// Whole-test version of SetStatus: it writes the status under the plain test id and
		/// otherwise mirrors the variant overload, including the Jira issue on Error.
		/// </summary>
		private void SetStatus(int index, PlanStepStatus status)
		{
			FTestsToRun[index].Status = status;
			UpdateTestStatus(FTestsToRun[index]);
			var stepData = ((TestDescriptor)FTestsToRun[index].Tag).Id;
			switch (status)
			{
				case PlanStepStatus.Success:
					FTestsIndex[stepData].KeyValue = "Success," + FUser;
					break;
				case PlanStepStatus.Planned:
					FTestsIndex[stepData].KeyValue = "Planned," + FUser;
					break;
				case PlanStepStatus.Skipped:
					FTestsIndex[stepData].KeyValue = "Skipped," + FUser;
					break;
				case PlanStepStatus.Error:
					FTestsIndex[stepData].KeyValue = "Fail," + FUser;
					ConsoleView.Wait.Title = "Оформление запроса";
					ConsoleView.Wait.Details = "Оформляем запрос о провале теста " + FTestsToRun[index].Name;
					ConsoleView.ShowPresenter(ConsoleView.Wait);
					ConsoleView.UpdateLayout();
					DoEvents();
					try
					{
						var uncIssue = FClient.CreateIssue("UN");
						uncIssue.Assignee = FUser.Replace("a.tester", "a.tester2").Replace("b.tester", "master");
						uncIssue.Reporter = "jira.robot";
						uncIssue.Priority = "High";
						uncIssue.Type = "Bug";
						uncIssue.Summary = "Провален тест : " + FTestsToRun[index].Name;
						uncIssue.Description = "При проходе ПМИ провалился тест " + FTestsToRun[index].Name;
						uncIssue.SaveChanges();
						ConsoleView.Console.LogMessage("Создан запрос " + uncIssue.Key);
					}
					catch (Exception ex)
					{
						ConsoleView.Console.LogError("Запрос не создан " + ex.ToString());
					}
					ShowRunTestsPanel();
					break;
				case PlanStepStatus.Warning:
					FTestsIndex[stepData].KeyValue = "NotApplicable," + FUser;
					break;
				case PlanStepStatus.Active:
					FTestsIndex[stepData].KeyValue = "Active," + FUser;
					break;
			}
			SaveSession();
		}

		private void ShowRunTestsPanel()
		{
			ConsoleView.ShowPresenter((System.Windows.UIElement)FRuningPresenter);
		}

		/// <summary>
		/// A test still needs work if it is Planned itself or any direct variant is Planned.
		/// </summary>
		private static bool HasPlannedWork(SOLVEVANPlanStep step)
		{
			return step.Status == PlanStepStatus.Planned || step.SubSteps.Any(s => s.Status == PlanStepStatus.Planned);
		}

		/// <summary>
		/// Searches forward from the current test for the next Planned one or one with a Planned
		/// variant. If none is found, it wraps to the start, so deferred or reset tests are
		/// picked up again. The session is marked Completed only when no Planned test is left.
		/// </summary>
		private void RunNextTest()
		{
			// Starts searching after the current FIndex; if nothing remains to the end, it starts
			// again from index 0.
			UpdateStatistics();
			do
			{
				FIndex++;
			} while (FIndex < FTestsToRun.Count && !HasPlannedWork(FTestsToRun[FIndex]));
			if (FIndex < FTestsToRun.Count)
			{
				ExecuteTest();
			}
			else
			{
				// Resetting to -1 makes the second scan start at index 0, so deferred or reset
				// tests earlier in the list are found.
				FIndex = -1;
				do
				{
					FIndex++;
				} while (FIndex < FTestsToRun.Count && !HasPlannedWork(FTestsToRun[FIndex]));
				if (FIndex < FTestsToRun.Count)
				{
					ExecuteTest();
				}
				else
				{
					ConsoleView.Selector.Title = "Выполнение завершено";
					ConsoleView.Selector.Clear();
					// Only reached when no test and no variant is Planned anywhere; marks the
					// session Completed before the final save.
					FStatus.KeyValue = "Completed";
					// The console protocol is saved in the session file's folder, as
					// console<timestamp>.rtf.
					ConsoleView.Console.SaveProtocol(Path.GetDirectoryName(FSessionName) + @"\");
					SaveSession();
					FInProgress = false;
				}
			}
		}

		/// <summary>
		/// Counts statuses across all tests and variants and passes them to the progress panel in
		/// the order to-run, failed, success, skipped, warning.
		/// </summary>
		private void UpdateStatistics()
		{
			var success = 0;
			var torun = 0;
			var skipped = 0;
			var failed = 0;
			var warning = 0;
			CalcStat(FTestsToRun, ref success, ref torun, ref skipped, ref failed, ref warning);
			FProgress.UpdateProgress(torun, failed, success, skipped, warning);
		}

		/// <summary>
		/// Recurses into SubSteps, so parents and variants are both counted. A test with two
		/// variants adds three to the totals, and Active counts as still to run.
		/// </summary>
		private void CalcStat(IEnumerable<SOLVEVANPlanStep> steps, ref int success, ref int torun, ref int skipped, ref int failed, ref int warning)
		{
			foreach (var step in steps)
			{
				switch (step.Status)
				{
					case PlanStepStatus.Success:
						success++;
						break;
					case PlanStepStatus.Planned:
						torun++;
						break;
					case PlanStepStatus.Skipped:
						skipped++;
						break;
					case PlanStepStatus.Error:
						failed++;
						break;
					case PlanStepStatus.Warning:
						warning++;
						break;
					case PlanStepStatus.Active:
						torun++;
						break;
				}
				CalcStat(step.SubSteps, ref success, ref torun, ref skipped, ref failed, ref warning);
			}
		}

		/// <summary>
		/// Marks the current test Active and scrolls the plan to it. For a test with variants it
		/// starts at variant 0, which ExecuteTestStep moves forward.
		/// </summary>
		private void ExecuteTest()
		{
			ConsoleView.Selector.Title = "Выполните тест: " + FTestsToRun[FIndex].Name;
			FTestsToRun[FIndex].Status = PlanStepStatus.Active;
			ConsoleView.Console.LogMessage("Выполните тест: " + FTestsToRun[FIndex].Name);
			ConsoleView.ScrollPlanTo(FTestsToRun[FIndex].Index);
			if (FTestsToRun[FIndex].SubStepsCount > 0)
			{
				FStepIndex = 0;
				ExecuteTestStep();
			}
		}

		/// <summary>
		/// Moves FStepIndex forward past variants that are not Planned and announces the first
		/// Planned one. If none is left, it recomputes the parent and moves on to the next test.
		/// </summary>
		private void ExecuteTestStep()
		{
			while (FStepIndex < FTestsToRun[FIndex].SubStepsCount && (FTestsToRun[FIndex].SubSteps[FStepIndex].Status != PlanStepStatus.Planned))
				FStepIndex++;
			if (FStepIndex < FTestsToRun[FIndex].SubStepsCount)
			{
				ConsoleView.Selector.Title = "Выполните тест: " + FTestsToRun[FIndex].Name + Environment.NewLine +
											 FTestsToRun[FIndex].SubSteps[FStepIndex].Name;
				ConsoleView.Console.LogMessage("Выполните вариант: " + FTestsToRun[FIndex].SubSteps[FStepIndex].Name);
			}
			else
			{
				UpdateTestStatus(FTestsToRun[FIndex]);
				RunNextTest();
			}
		}

		/// <summary>
		/// Derives a parent's status from its variants. The first Error or Warning found decides it
		/// at once. Otherwise it is Skipped when every variant is Skipped, and Planned when nothing
		/// is Success or Active yet but something is Planned. It is Active when some variants are
		/// done and others Planned, and Success when all are done or skipped. E.g. [Success,
		/// Planned] gives Active, [Success, Skipped] gives Success.
		/// </summary>
		private void UpdateTestStatus(SOLVEVANPlanStep step)
		{
			if (step.SubStepsCount > 0)
			{
				var InvalidData = true;
				var allSuccess = true;
				var status = PlanStepStatus.Success;
				foreach (var substep in step.SubSteps)
				{
					switch (substep.Status)
					{
						case PlanStepStatus.Success:
							allSuccess = false;
							InvalidData = false;
							break;
						case PlanStepStatus.Planned:
							if (status == PlanStepStatus.Success)
								status = PlanStepStatus.Active;
							InvalidData = false;
							break;
						case PlanStepStatus.Skipped:
							break;
						case PlanStepStatus.Error:
							step.Status = PlanStepStatus.Error;
							return;
						case PlanStepStatus.Warning:
							step.Status = PlanStepStatus.Warning;
							return;
						case PlanStepStatus.Active:
							allSuccess = false;
							InvalidData = false;
							break;
					}
				}
				if (allSuccess)
				{
					if (InvalidData)
						step.Status = PlanStepStatus.Skipped;
					else
						step.Status = PlanStepStatus.Planned;
				}
				else
				{
					step.Status = status;
				}
			}
		}

		/// <summary>
		/// Returns the text before the first "(", trimmed, e.g. "X12 (spare)" gives "X12". A "(" at
		/// position 0, or none at all, returns the input unchanged.
		/// </summary>
		private static string GetCardId(string p)
		{
			var index = p.IndexOf("(", StringComparison.Ordinal);
			if (index > 0)
				return p.Substring(0, index).Trim();
			return p;
		}

		/// <summary>
		/// A test file is selected only when its tag list contains the goal exactly.
		/// </summary>
		private static bool Select(string target, ICollection<string> tags)
		{
			return tags.Contains(target);
		}
	}
}
