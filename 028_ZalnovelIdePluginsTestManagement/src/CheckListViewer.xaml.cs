using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Zalnovel.Controls;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Core;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Plugins.WorkspaceManagement;
using Zalnovel.Ide.Plugins.WorkspaceManagement.Dialogs;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement
{
    /// <summary>
    /// Обозреватель чек-листа.
    /// </summary>
    public partial class CheckListViewer : UserControl, IIdeEditorView, IMetaTextLoggingStream
    {
        /// <summary>
        /// Обработчик события после изменения признака модификации открытого документа.
        /// </summary>
        private Action<bool> FModificationStateChanged;

        /// <summary>
        /// Обработчик события перед сохранением сборки в файл.
        /// </summary>
        private Action FBeforeSave;

        /// <summary>
        /// Обработчик события после сохранения сборки в файл.
        /// </summary>
        private Action FAfterSave;

        /// <summary>
        /// Страница документа.
        /// </summary>
        private LayoutDocument FPage;

        /// <summary>
        /// Обработчик события закрытия документа.
        /// </summary>
        private Action FCloseRequest;

        /// <summary>
        /// Окно вывода сообщений (бывший errorList). 
        /// </summary>
        private ErrorLogPanel FMessages;

        /// <summary>
        /// Тестовые ресурсы.
        /// </summary>
        private string FTestsRoot;

        /// <summary>
        /// Тестируемая разработка.
        /// </summary>
        private string FWorkspace;

        /// <summary>
        /// Проверяем в данный момент ?
        /// </summary>
        private bool FIsValidate;

        /// <summary>
        /// Пора проверить параметры проекта ?
        /// </summary>
        private bool FValidationRequired = true;

        /// <summary>
        /// Отчетам требуется обновление? По завершении первой проверки начинается слежение за
        /// файловой системой.
        /// </summary>
        private bool FValidationNeeded;

        /// <summary>
        /// Ищем повторяющиеся файлы ?
        /// </summary>
        private bool FFindDuplicates;

        /// <summary>
        /// Количество тестов с 'зеленой' линией покрытия.
        /// </summary>
        private int FCoveredNodes;

        /// <summary>
        /// Общее количество тестов.
        /// </summary>
        private int FTotalNodes;

        /// <summary>
        /// Список ошибок.
        /// </summary>
        private ProblemsViewer FProblems;

        /// <summary>
        /// Наблюдатель за каталогом тестов.
        /// </summary>
        private FileSystemWatcher FWatcher;

        /// <summary>
        /// Fixes, зарегистрированные для строк документов, по файлу и строке.
        /// </summary>
        private readonly Dictionary<(string File, int Line), List<IQuickFixAction>> FFixes = new Dictionary<(string File, int Line), List<IQuickFixAction>>();

        /// <summary>
        /// Дерево проверок.
        /// </summary>
        private readonly Dictionary<string, List<CheckListNode>> FItems = new Dictionary<string, List<CheckListNode>>();

        /// <summary>
        /// Список загруженных тестов.
        /// </summary>
        private readonly List<Tuple<string, MetaTextLine>> FTests = new List<Tuple<string, MetaTextLine>>();

        /// <summary>
        /// Валидатор автоматических тестов.
        /// </summary>
        private readonly AutomaticTestValidator FValidator = new AutomaticTestValidator();

        /// <summary>
        /// Роли модуля.
        /// </summary>
        private static readonly List<string> FRoles = new List<string>();

        /// <summary>
        /// Свойства модуля.
        /// </summary>
        private static readonly List<PropertyDescriptor> FProperties = new List<PropertyDescriptor>();

        /// <summary>
        /// Создает обозреватель чек-листа.
        /// </summary>
        public CheckListViewer()
        {
            InitializeComponent();

            Nodes = new BatchingObservableCollection<CheckListNode>();
            // The tree binds to this control's Nodes property.
            trCheckList.DataContext = this;
        }

        /// <summary>
        /// Получает имя представления.
        /// </summary>
        public string ViewName => "Анализ покрытия";

        /// <summary>
        /// Проверяет, что открытый редактор можно закрыть.
        /// </summary>
        /// <returns>Истина, если редактор можно закрывать.</returns>
        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Получает или возвращает признак, что текущая редактируемая сборка была модифицирована и
        /// есть несохраненные в файл изменения.
        /// </summary>
        public bool IsChanged
        {
            get => false;
            set { }
        }

        /// <summary>
        /// Получает признак, что панели нужна проверка.
        /// </summary>
        public bool ValidationNeeded => FValidationNeeded;

        /// <summary>
        /// Событие изменения признака модификации открытого документа.
        /// </summary>
        public event Action<bool> ModificationStateChanged
        {
            add
            {
                // Lock-free add: if another thread replaced the delegate between the read and
                // CompareExchange, the loop retries with the new value. No handler is lost.
                Action<bool> prevHandler;
                Action<bool> newValue = FModificationStateChanged;
                do
                {
                    prevHandler = newValue;
                    Action<bool> newHandler = (Action<bool>)Delegate.Combine(prevHandler, value);
                    newValue = Interlocked.CompareExchange(ref FModificationStateChanged, newHandler, prevHandler);
                }
                while (newValue != prevHandler);
            }
            remove
            {
                // Lock-free remove, using the same retry pattern as add.
                Action<bool> prevHandler;
                Action<bool> newValue = FModificationStateChanged;
                do
                {
                    prevHandler = newValue;
                    Action<bool> newHandler = (Action<bool>)Delegate.Remove(prevHandler, value);
                    newValue = Interlocked.CompareExchange(ref FModificationStateChanged, newHandler, prevHandler);
                }
                while (newValue != prevHandler);
            }
        }

        /// <summary>
        /// Событие перед сохранения в файл.
        /// </summary>
        public event Action BeforeSave
        {
            add
            {
                Action prevHandler;
                Action newValue = FBeforeSave;
                do
                {
                    prevHandler = newValue;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    newValue = Interlocked.CompareExchange(ref FBeforeSave, newHandler, prevHandler);
                }
                while (newValue != prevHandler);
            }
            remove
            {
                Action prevHandler;
                Action newValue = FBeforeSave;
                do
                {
                    prevHandler = newValue;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    newValue = Interlocked.CompareExchange(ref FBeforeSave, newHandler, prevHandler);
                }
                while (newValue != prevHandler);
            }
        }

        /// <summary>
        /// Событие после сохранения в файл.
        /// </summary>
        public event Action AfterSave
        {
            add
            {
                Action prevHandler;
                Action newValue = FAfterSave;
                do
                {
                    prevHandler = newValue;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    newValue = Interlocked.CompareExchange(ref FAfterSave, newHandler, prevHandler);
                }
                while (newValue != prevHandler);
            }
            remove
            {
                Action prevHandler;
                Action newValue = FAfterSave;
                do
                {
                    prevHandler = newValue;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    newValue = Interlocked.CompareExchange(ref FAfterSave, newHandler, prevHandler);
                }
                while (newValue != prevHandler);
            }
        }

        /// <summary>
        /// Получает или устанавливает документ редактора.
        /// </summary>
        public LayoutDocument Page
        {
            get => FPage;
            set => FPage = value;
        }

        /// <summary>
        /// Событие запроса закрытия документа.
        /// </summary>
        public event Action CloseRequest
        {
            add
            {
                Action prevHandler;
                Action newValue = FCloseRequest;
                do
                {
                    prevHandler = newValue;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    newValue = Interlocked.CompareExchange(ref FCloseRequest, newHandler, prevHandler);
                }
                while (newValue != prevHandler);
            }
            remove
            {
                Action prevHandler;
                Action newValue = FCloseRequest;
                do
                {
                    prevHandler = newValue;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    newValue = Interlocked.CompareExchange(ref FCloseRequest, newHandler, prevHandler);
                }
                while (newValue != prevHandler);
            }
        }

        /// <summary>
        /// Получает редактор метатекста, к которому присоединен обозреватель.
        /// </summary>
        public IIdeEditor Editor
        {
            get => null;
            set { }
        }

        /// <summary>
        /// Получает имя файла для метатекстового редактора.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Получает или устанавливает содержимое обозревателя.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Подключает команды к текущему обозревателю.
        /// </summary>
        /// <param name="observer">Список команд.</param>
        public void ConnectObserver(IIdeObserver observer)
        {
        }

        /// <summary>
        /// Выполняет проверку содержимого панели и обновляет состояние отчета.
        /// </summary>
        /// <param name="log">Поток, регистрирующий сообщения.</param>
        /// <param name="force">Признак принудительной проверки.</param>
        public void Validate(IMetaTextLoggingStream log, bool force = false)
        {
            // Validation is skipped unless it was requested after Load or a change, or it is
            // forced.
            if (force || FValidationRequired)
            {
                IdeLoggingStream reporter = new IdeLoggingStream();
                reporter.AddListener(FMessages);
                reporter.AddListener(FProblems);
                reporter.AddListener(FFixesListener);
                // FIsValidate makes LoadTestFile validate scripts. The duplicate search stays off
                // for this pass.
                FIsValidate = true;
                FFindDuplicates = false;
                ValidateTestsPackage(reporter);
                // Тесты были загружены и провалидированы.
            }
        }

        /// <summary>
        /// Сохраняет содержимое редактора в поток или последовательно закрывает его.
        /// </summary>
        public void Save()
        {
        }

        /// <summary>
        /// Регистрирует результат проверки чек-листа.
        /// </summary>
        /// <param name="s">Серьезность сообщения.</param>
        /// <param name="mode">Способ выборки объекта.</param>
        /// <param name="node">Элемент, вызвавший ошибку.</param>
        /// <param name="message">Сообщение об ошибке.</param>
        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
        {
            // Only quick fixes are kept. The message text itself reaches the panels through the
            // IdeLoggingStream listeners.
            RegisterQuickFix(FileName, node.Index, quickFix);
        }

        /// <summary>
        /// Регистрирует результат проверки чек-листа.
        /// </summary>
        /// <param name="s">Серьезность сообщения.</param>
        /// <param name="line">Индекс строки, вызвавшей ошибку.</param>
        /// <param name="start">Позиция начала фрагмента ошибки в строке.</param>
        /// <param name="stop">Позиция конца фрагмента ошибки в строке.</param>
        /// <param name="error">Сообщение об ошибке.</param>
        public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
        {
            RegisterQuickFix(FileName, line, quickFix);
        }

        /// <summary>
        /// Регистрирует результат проверки области проекта.
        /// </summary>
        /// <param name="s">Серьезность сообщения.</param>
        /// <param name="error">Сообщение об ошибке.</param>
        public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
        {
            // Project-level messages have no line, so their fixes are stored under line 0.
            RegisterQuickFix(FileName, 0, quickFix);
        }

        /// <summary>
        /// Регистрирует пометку программиста к коду.
        /// </summary>
        /// <param name="line">Индекс строки с пометкой.</param>
        /// <param name="message">Сообщение для помощи понимания пометки.</param>
        public void RegisterMarker(int line, string message)
        {
        }

        /// <summary>
        /// Регистрирует начало области блока от указанного фрагмента кода до тега вида
        /// &lt;end regtag&gt;, аналогично региону от #start до #end.
        /// </summary>
        /// <param name="line">Строка с началом области.</param>
        /// <param name="message">Тег, обрамляющий фрагмент кода.</param>
        public void RegisterRegion(int line, string message)
        {
        }

        /// <summary>
        /// Регистрирует Fixes для определенных линий документа.
        /// </summary>
        /// <param name="file">Документ с ошибкой.</param>
        /// <param name="i">Линия с ошибкой в документе.</param>
        /// <param name="actions">Действия, которые можно перечислить для исправления ошибки.</param>
        private void RegisterQuickFix(string file, int i, params IQuickFixAction[] actions)
        {
            if (actions != null && actions.Length > 0)
            {
                foreach (IQuickFixAction a in actions)
                {
                    if (a == null) continue;
                    // A fix without a line gets an empty placeholder line at index i, so the
                    // editor has a position for it.
                    if (a.Line == null) a.Line = new MetaTextLine(i, "");
                    if (!FFixes.ContainsKey((file, i))) FFixes.Add((file, i), new List<IQuickFixAction>());
                    FFixes[(file, i)].Add(a);
                }
            }
        }

        /// <summary>
        /// Проверяет, есть ли Fixes для указанной линии.
        /// </summary>
        /// <param name="file">Документ, в котором находится дефект.</param>
        /// <param name="line">Линия, в которой находится дефект.</param>
        /// <returns>Коллекция способов исправления дефекта.</returns>
        private IList<IQuickFixAction> HasQuickFix(string file, int line)
        {
            List<IQuickFixAction> actions;
            if (FFixes.TryGetValue((file, line), out actions)) return actions;
            return null;
        }

        /// <summary>
        /// Устанавливает поток сообщений для регистрации результатов.
        /// </summary>
        /// <param name="stream">Поток для регистрации результатов.</param>
        internal void SetErrorLog(ErrorLogPanel stream)
        {
            FMessages = stream;
        }

        /// <summary>
        /// Получает или устанавливает коллекцию узлов дерева чек-листа.
        /// </summary>
        public BatchingObservableCollection<CheckListNode> Nodes { get; set; }

        /// <summary>
        /// Загружает модель дерева проверок из указанного документа.
        /// </summary>
        /// <param name="workspace">Каталог рабочей области для разржения относительной адресации в составе.</param>
        /// <param name="fname">Имя файла чек-листа.</param>
        /// <param name="reporter">Отчет об обработке.</param>
        public void Load(string workspace, string fname, IMetaTextLoggingStream reporter)
        {
            Nodes.Clear();
            FIsValidate = true;
            FileName = fname;
            FTestsRoot = Path.GetDirectoryName(FileName);
            FWorkspace = workspace;
            // Both names are derived from the tests folder relative to the workspace. FWorkspace
            // must be set before this call.
            string prefix = BuildComponentName(FTestsRoot);
            string target = BuildTarget(FTestsRoot);
            lblUnitInfo.Content = prefix + ", " + target;

            // Load only records paths and flags. The tree is built by the next Validate call.
            FValidationNeeded = true;
            FValidationRequired = true;

        }

        /// <summary>
        /// Превращает имя каталога в префикс компонента.
        /// </summary>
        /// <param name="root">Имя каталога.</param>
        /// <returns>Префикс компонента.</returns>
        [Obsolete]
        private string BuildComponentName(string root)
        {
            string rto = FWorkspace;
            int pos = rto.Length;

            // This assumes root starts with the workspace path and only strips its length. For
            // example, workspace "C:\W" and root "C:\W\A\B\t01\auto" give "A\B\t01\auto". The
            // target starts at index 3, so the result is "A.B".
            root = root.Substring(pos);
            if (root.StartsWith("\\")) root = root.Substring(1);

            pos = FindTarget(root);
            root = root.Substring(0, pos);
            return root.Replace("\\", ".");
        }

        /// <summary>
        /// Корректирует имя полученного компонента для перехода к имени протокола.
        /// </summary>
        /// <param name="module">Имя компонента.</param>
        /// <returns>Имя отвечающего ему протокола.</returns>
        [Obsolete]
        static private string BuildProtocolName(string module)
        {
            // The longer prefix is removed first. Otherwise the shorter replacement would leave
            // "Framework." in front of the name.
            module = module.Replace("Eldavel.Framework.", "");
            module = module.Replace("Eldavel.", "");
            return module;
        }

        /// <summary>
        /// Разрешает имя тестируемого фрагмента, например CallControl.t02347
        /// </summary>
        /// <param name="root">Имя файла.</param>
        /// <returns> префикс компонента.</returns>
        [Obsolete]
        private string BuildTarget(string root)
        {
            string rto = FWorkspace;
            int pos = rto.Length;

            // The same relative path as in BuildComponentName. The segment after the target
            // backslash, up to the next backslash, is the target. For "A\B\t01\auto" the target is
            // "t01".
            root = root.Substring(pos);
            if (root.StartsWith("\\")) root = root.Substring(1);

            pos = FindTarget(root);
            // A path without a "\t<digits>\" segment has no target.
            if (pos == root.Length) return "";

            root = root.Substring(pos + 1);
            // A backslash must follow the target segment. If IndexOf returns -1, Substring throws
            // ArgumentOutOfRangeException.
            pos = root.IndexOf("\\", StringComparison.Ordinal);
            root = root.Substring(0, pos);
            return root;
        }

        /// <summary>
        /// <para>Выделяет тестовый фрагмент исключительно по завершающей его цифре.</para>
        /// <para> Соответственно t...3 // обрамляется с обеих сторон знаком разделения каталогов.</para>
        /// </summary>
        /// <param name="root">Имя для анализа.</param>
        /// <param name="pos">Позиция для начала поиска.</param>
        /// <returns>Позиция найденного вхождения цифр.</returns>
        [Obsolete]
        private static int FindTarget(string root, int pos = 0)
        {
            while (true)
            {
                // The search returns the index of the backslash that starts the first "\t<digits>\"
                // segment, or root.Length when there is none. When it returns root.Length,
                // BuildComponentName keeps the whole relative path.
                int data = root.IndexOf("\\t", pos, StringComparison.Ordinal);
                if (data < 0) return root.Length;
                int pos0 = data;
                data += 2;
                while (Char.IsNumber(root[data])) data++;
                if (root[data] == '\\') return pos0;
                pos = data;
            }
        }

        /// <summary>
        /// Собирает статистику по тестовому продукту. И при необходимости перепроверяет все файлы,
        /// как реально имеющие маркер несвоевременной правки.
        /// </summary>
        /// <param name="reporter">Поток, принимающий ошибки проверки.</param>
        private void ValidateTestsPackage(IMetaTextLoggingStream reporter)
        {
            // All tree changes inside this block are batched, so the bound TreeView is refreshed
            // once instead of once per node.
            using (Nodes.BatchUpdate())
            {
                // The flag is reset before the work starts. A later change can then set it again
                // and request another pass.
                FValidationRequired = false;
                FProblems.Clear();
                FTests.Clear();
                FItems.Clear();
                Nodes.Clear();
                FFixes.Clear();

                // The watcher is created once, on the first validation, and is then reused. It
                // sees only "*.utx" files directly in the tests root. Subfolders and ".manual"
                // files do not trigger revalidation.
                if (FWatcher == null)
                {
                    FWatcher = new FileSystemWatcher(FTestsRoot, "*.utx");
                    FWatcher.IncludeSubdirectories = false;
                    FWatcher.Changed += WatcherChanged;
                    FWatcher.Deleted += WatcherDeleted;
                    FWatcher.Renamed += WatcherRenamed;
                    FWatcher.Created += WatcherCreated;
                    FWatcher.EnableRaisingEvents = true;
                }

                // The checklist is reloaded through the cache on every pass, so edits to it are
                // picked up.
                MetaTextLine node = IdeCache.LoadMetaText(FileName, Terminator.Instance);

                // Order matters here. The checklist tree fills FItems first so tests can attach to
                // their items. Include procedures are loaded before the tests so
                // MarkUsedProcedures can count usage. Coverage is computed only after all test
                // nodes exist.
                LoadTree(node.Nodes, Nodes, null);
                LoadReferencedFiles(FileName, reporter);
                LoadTests(FTestsRoot, reporter);
                UpdateCoverageStatus(Nodes);

                string fullName = Path.GetDirectoryName(FileName);
                // This runs after every test has been loaded, so "not used" means no loaded test
                // script mentioned the procedure.
                FValidator.ReportWarningAboutNotUsedProcedures(reporter, fullName);

                if (FFindDuplicates)
                {
                    // Every unordered pair (i, j) with i < j is compared once, so N tests give
                    // N(N-1)/2 pairs. With 0 or 1 test, count is -1 or 0 and the loop does not
                    // run.
                    int count = FTests.Count - 1;
                    for (int i = 0; i < count; i++)
                    {
                        for (int j = i + 1; j < count + 1; j++)
                        {
                            AdviceProcedures(FTests[i], FTests[j]);
                            CheckMerge(FTests[i], FTests[j]);
                        }
                    }
                }
                // FTests only holds parsed trees for the duplicate search of this pass. It is
                // emptied so the trees are not kept between validations.
                FTests.Clear();
                UpdateStatistics();

                // Я закончил
                FProblems.UpdateCounters();
                FValidationNeeded = false;
                IsRevalidationRequired = false;
            }
        }

        /// <summary>
        /// Обновляет текстовое сообщение с данными по проекту.
        /// </summary>
        private void UpdateStatistics()
        {
            // Собираем статистику покрытия.
            FCoveredNodes = 0;
            FTotalNodes = 0;

            CalculateCoverageStatisitics(Nodes);
            // Coverage is kept in hundredths of a percent using integer arithmetic, then divided
            // by 100.0 for display. For example, 7 covered nodes out of 9 gives 7 * 10000 / 9 =
            // 7777, shown as 77.77 %. When there are no nodes, the guard shows 0 and avoids a
            // division by zero.
            int value = FTotalNodes > 0 ? FCoveredNodes * 10000 / FTotalNodes : 0;
            if (FProblems.Count > 0) lblStat.Content = "Покрытие: " + value / 100.0 + " %, проблемы: " + FProblems.Count;
            else lblStat.Content = "Покрытие: " + value / 100.0 + " %, проблем нет ";
        }

        /// <summary>
        /// Собирает статистику по тестовому продукту. И при необходимости перепроверяет все файлы, как реально имеющие маркер
        /// несвоевременной правки.
        /// </summary>
        private void ValidateTestsPackage()
        {
            IdeLoggingStream reporter = new IdeLoggingStream();
            reporter.AddListener(FMessages);
            reporter.AddListener(FProblems);
            reporter.AddListener(FFixesListener);
            FValidationRequired = true;
            FIsValidate = true;
            FFindDuplicates = false;
            ValidateTestsPackage(reporter);
        }

        /// <summary>
        /// Обрабатывает событие появления нового файла и запускает проверку всей структуры тестов.
        /// </summary>
        /// <param name="sender">Следящий за каталогом сервис.</param>
        /// <param name="e">Аргументы события.</param>
        private void WatcherCreated(object sender, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises events on a worker thread. Invoke moves the full
            // revalidation to the UI thread and blocks the watcher thread until it finishes. One
            // save can raise several events, and each one reruns the whole pass.
            Dispatcher.Invoke(new Action(this.ValidateTestsPackage));
        }

        /// <summary>
        /// Обрабатывает событие переименования существующего файла и запускает проверку всей структуры тестов.
        /// </summary>
        /// <param name="sender">Следящий за каталогом сервис.</param>
        /// <param name="e">Аргументы события.</param>
        private void WatcherRenamed(object sender, RenamedEventArgs e)
        {
            Dispatcher.Invoke(new Action(this.ValidateTestsPackage));
        }

        /// <summary>
        /// Обрабатывает событие удаления файла и запускает проверку всей структуры тестов.
        /// </summary>
        /// <param name="sender">Следящий за каталогом сервис.</param>
        /// <param name="e">Аргументы события.</param>
        private void WatcherDeleted(object sender, FileSystemEventArgs e)
        {
            Dispatcher.Invoke(new Action(this.ValidateTestsPackage));
        }

        /// <summary>
        /// Обрабатывает событие обновления файла и запускает проверку всей структуры тестов.
        /// </summary>
        /// <param name="sender">Следящий за каталогом сервис.</param>
        /// <param name="e">Аргументы события.</param>
        private void WatcherChanged(object sender, FileSystemEventArgs e)
        {
            Dispatcher.Invoke(new Action(this.ValidateTestsPackage));
        }

        /// <summary>
        /// Загружает дерево проверок в указанную коллекцию.
        /// </summary>
        /// <param name="list">Список метатекстовых узлов для загрузки.</param>
        /// <param name="treeNodeCollection">Коллекция дерева проверок.</param>
        /// <param name="parent">Родительский узел.</param>
        private void LoadTree(IEnumerable<MetaTextLine> list, IList treeNodeCollection, CheckListNode parent)
        {
            foreach (MetaTextLine node in list)
            {
                CheckListNode checkListNode = new CheckListNode(parent);
                checkListNode.Name = node.Key + " - " + node.KeyValue;
                // The MetaTextLine Tag marks this as a checklist item, as opposed to a test node.
                checkListNode.Tag = node;

                if (IsIntegrationTest(node.KeyValue))
                {
                    checkListNode.Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/buscl.png";
                }
                else
                {
                    checkListNode.Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/integrationcl.png";
                }


                // Nodes are grouped by key, so test references can find every item with that key.
                if (!FItems.ContainsKey(node.Key)) FItems.Add(node.Key, new List<CheckListNode>());
                FItems[node.Key].Add(checkListNode);

                // Может быть еще ни одного теста, просто дерево проверок.
                treeNodeCollection.Add(checkListNode);

                LoadTree(node.Nodes, checkListNode.Nodes, checkListNode);
            }
        }

        /// <summary>
        /// Загружает переиспользуемый ресурс.
        /// </summary>
        /// <param name="fname">Имя сценария тестирования.</param>
        protected void LoadReferencedFiles(string fname, IMetaTextLoggingStream reporter)
        {
            string sTestsRoot = Path.GetDirectoryName(fname);
            string sIncDir = Path.Combine(sTestsRoot, "Include");
            // This result decides at line 899 whether cached validation results of each test are
            // reused or discarded. Procedures must therefore be loaded before any test.
            IsRevalidationRequired = FValidator.LoadAndValidateProcedures(sIncDir, reporter);
        }

        /// <summary>
        /// Загружает набор тестов из заданного каталога.
        /// </summary>
        /// <param name="root">Каталог с тестами.</param>
        /// <param name="reporter">Поток, принимающий ошибки обработки.</param>
        private void LoadTests(string root, IMetaTextLoggingStream reporter)
        {
            string[] directories = Directory.GetDirectories(root);
            foreach (string directory in directories)
            {
                string comparable = directory.ToLower();
                // Data folders are skipped entirely. Include folders hold procedures, so they are
                // checked as procedures rather than loaded as tests. Every other subfolder is
                // searched recursively. The comparison is on the lowercased path, so it is
                // case-insensitive.
                if (comparable.EndsWith("\\data")) continue;
                if (!comparable.EndsWith("\\include")) LoadTests(directory, reporter);
                else FValidator.CheckProcedures(directory);
            }

            string[] files = Directory.GetFiles(root, "*.utx");
            foreach (string file in files)
            {
                // The checklist file itself lives among the tests and must not be loaded as a
                // test. This EndsWith is case-sensitive, unlike the folder checks above.
                if (file.EndsWith("checklist.utx")) continue;
                LoadTestFile(file, reporter);
            }

            // Manual tests only contribute coverage links. They are parsed the same way as .utx
            // scripts.
            files = Directory.GetFiles(root, "*.manual");
            foreach (string file in files)
            {
                LoadTestFile(file, reporter);
            }

        }

        /// <summary>
        /// Проверяет, что это - интеграционный тест. Интеграционный тест начинается либо со значка [I] или [U][I].
        /// </summary>
        /// <param name="p">Подтверждаемая строка.</param>
        /// <returns>Является кандидатом на интеграционному тесту.</returns>
        [Obsolete]
        private static bool IsIntegrationTest(string p)
        {
            return p.StartsWith("[I]") || p.StartsWith("[U][I]") || p.StartsWith("[U] [I]");
        }

        /// <summary>
        /// Обязательно ли перевыделение документов.
        /// </summary>
        private bool IsRevalidationRequired { get; set; }

        /// <summary>
        /// Валидирует скрипт.
        /// </summary>
        /// <param name="fname">Имя файла.</param>
        /// <param name="reporter">Поток, принимающий ошибки обработки.</param>
        private void LoadTestFile(string fname, IMetaTextLoggingStream reporter)
        {
            FValidator.ProcessedFileName = fname;

            // Адресуемся в файл.
            reporter.FileName = fname;

            // The encoding is detected per file, because generated skeletons are written in code
            // page 1251.
            Encoding enc = EncodingType.GetType(fname);
            // Читаем его в выделенную под это дело память.
            string content;
            using (TextReader reader = new StreamReader(File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), enc))
            {
                content = reader.ReadToEnd();
            }
            // Файл загружен, пометим загруженные процедуры как используемые.
            FValidator.MarkUsedProcedures(content);

            List<string> sourceCodeLines = new List<string>();
            sourceCodeLines.AddRange(content.Split('\n'));
            // This marker is exactly the first line the skeleton generator writes (line 1159).
            // Unedited skeletons are shown with a warning state and are excluded from validation
            // and from the duplicate search.
            bool isAutoGeneratedSkeleton = (sourceCodeLines.Count > 0 && sourceCodeLines[0].Trim() == "; Заготовка создана автоматически. После изменения удалите эту линию.");

            MetaTextLine node = MetaTextParser.Parse(sourceCodeLines, this);

            // Проверяем ссылки в тесте.
            MetaTextLine refs = node.QueryNode("References");
            // References may sit at the top level or inside Head. Generated skeletons place them
            // under Head.
            if (refs == null)
            {
                MetaTextLine head = node.QueryNode("Head");
                if (head != null)
                {
                    refs = head.QueryNode("References");
                }
            }

            if (refs != null)
            {
                foreach (MetaTextLine reference in refs.Nodes)
                {
                    string sRefNr = reference.Key;
                    // A reference whose key has no checklist item is silently ignored.
                    if (FItems.ContainsKey(sRefNr))
                    {
                        // A key can appear on several checklist items, so a separate test node is
                        // added under each of them.
                        foreach (CheckListNode node2 in FItems[sRefNr])
                        {
                            CheckListNode testnode = new CheckListNode(node2);
                            testnode.Name = MakeFileName(fname);
                            // A string Tag marks a test node, while a MetaTextLine Tag marks a
                            // checklist item. Coverage, Open and Delete all tell the two kinds
                            // apart by the type of the Tag.
                            testnode.Tag = fname;
                            testnode.Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/test.png";
                            if (isAutoGeneratedSkeleton)
                                testnode.StateImage = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/warningcl.png";
                            node2.Nodes.Add(testnode);
                        }
                    }
                }
            }


            // Skeleton files skip validation and are not added to FTests, so they never take part
            // in the duplicate search.
            if (FIsValidate && !isAutoGeneratedSkeleton)
            {
                MetaTextLine tree = node;
                // The cache is keyed by file name. Validation reruns only when the cache says so
                // or when the Include procedures changed.
                MemoryLoggingStream cache = ValidationResultCache.Instance.QueryStream(fname, IsRevalidationRequired);
                if (cache.ValidationRequired)
                {
                    FValidator.FileName = fname;
                    FValidator.ValidateRoot(tree, cache);
                    cache.ValidationRequired = false;
                }
                cache.Upload(reporter);
                FTests.Add(new Tuple<string, MetaTextLine>(FValidator.ProcessedFileName, tree));
            }
        }

        /// <summary>
        /// Готовит имя файла для перехода к обсуждению предмета проверки.
        /// </summary>
        /// <param name="s">Имя файла.</param>
        /// <returns>Имя файла.</returns>
        private string MakeFileName(string s)
        {
            // The file must lie under FTestsRoot. The result keeps the leading separator, for
            // example "\sub\x.utx".
            return s.Substring(FTestsRoot.Length);
        }


        /// <summary>
        /// Обновляет иконки покрытия в пользовательском интерфейсе.
        /// </summary>
        /// <param name="nodes">Коллекция узлов, для которых обновляются иконки.</param>
        private static void UpdateCoverageStatus(IList nodes)
        {
            foreach (CheckListNode nodeEntry in nodes)
            {
                if (nodeEntry.Tag is MetaTextLine)
                {
                    UpdateCoverageStatus(nodeEntry.Nodes);
                    switch (ValidateCoverage(nodeEntry.Nodes))
                    {
                        case CoverageStatus.Ok:
                            nodeEntry.StateImage = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/check.png";
                            // Covered items are collapsed, and items with warnings or errors are
                            // expanded so the problems stay visible.
                            nodeEntry.IsExpanded = false;
                            break;
                        case CoverageStatus.Warning:
                            nodeEntry.StateImage = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/warningcl.png";
                            nodeEntry.IsExpanded = true;
                            break;
                        case CoverageStatus.Error:
                            nodeEntry.StateImage = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/errorcl.png";
                            nodeEntry.IsExpanded = true;
                            break;
                    }

                }

            }
        }

        /// <summary>
        /// Объединяет статус покрытия с учетом его важности.
        /// </summary>
        /// <param name="s1">Статус покрытия положения.</param>
        /// <param name="s2">Статус покрытия нового листа.</param>
        /// <returns>Статус покрытия положения и нового листа.</returns>
        static private CoverageStatus MergeStatus(CoverageStatus s1, CoverageStatus s2)
        {
            // The order is Ok < Warning < Error, and the result is always the worse of the two. An
            // unknown first status is treated as Error.
            switch (s1)
            {
                case CoverageStatus.Ok:
                    return s2;
                case CoverageStatus.Warning:
                    return s2 == CoverageStatus.Error ? s2 : s1;
                case CoverageStatus.Error:
                    return s1;
                default:
                    return CoverageStatus.Error;
            }
        }

        /// <summary>
        /// Анализирует покрытие узла.
        /// </summary>
        /// <param name="nodes">Коллекция подчиненных узлов в текущем узле.</param>
        /// <returns>Статус покрытия.</returns>
        private static CoverageStatus ValidateCoverage(IReadOnlyCollection<CheckListNode> nodes)
        {
            // An item with no children at all counts as a Warning, meaning not covered. An item
            // with children starts as Ok and can only get worse.
            CoverageStatus status = nodes.Count > 0 ? CoverageStatus.Ok : CoverageStatus.Warning;
            foreach (CheckListNode nodeEntry in nodes)
            {
                if (nodeEntry.Tag is MetaTextLine)
                {
                    CoverageStatus status2 = ValidateCoverage(nodeEntry.Nodes);
                    status = MergeStatus(status, status2);
                    // Error is the worst status, so the remaining children cannot change the
                    // result.
                    if (status == CoverageStatus.Error) return CoverageStatus.Error;
                }
                else
                {
                    // A test node's state image is its status. An empty image means Ok, and an
                    // image matching none of the cases leaves the status unchanged.
                    switch (nodeEntry.StateImage)
                    {
                        case "":
                            status = MergeStatus(status, CoverageStatus.Ok);
                            break;
                        case "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/warningcl.png":
                            status = MergeStatus(status, CoverageStatus.Warning);
                            break;
                        case "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/errorcl.png":
                            status = MergeStatus(status, CoverageStatus.Error);
                            break;
                    }
                }

            }
            return status;

        }

        /// <summary>
        /// Рекурсивно вычисляет статистику покрытия пункта чек-листа.
        /// </summary>
        /// <param name="trc">обозреватель, для которого производится рекурсивный обход.</param>
        private void CalculateCoverageStatisitics(IReadOnlyCollection<CheckListNode> trc)
        {
            // Every node at every depth is counted, including test nodes. A node counts as covered
            // when it has the check image or no state image. Test nodes without a warning
            // therefore add to coverage.
            FTotalNodes += trc.Count;
            foreach (CheckListNode tvi in trc)
            {
                if (tvi.StateImage == "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/check.png" ||
                    string.IsNullOrEmpty(tvi.StateImage)) FCoveredNodes++;
                CalculateCoverageStatisitics(tvi.Nodes);
            }
        }
        #region Find Duplicates
        /// <summary>
        /// Проверяет два теста на совпадение.
        /// </summary>
        /// <param name="test1"></param>
        /// <param name="test2"></param>
        private static void CheckMerge(Tuple<string, MetaTextLine> test1, Tuple<string, MetaTextLine> test2)
        {
            if (test1.Item2.Nodes.Count == test2.Item2.Nodes.Count)
            {
                MetaTextLine line = test1.Item2.QueryNode("Script");
                MetaTextLine schema2 = test2.Item2.QueryNode("Script");
                if (line == null || schema2 == null || line.Nodes.Count != schema2.Nodes.Count) return;

                // The whole first script, starting at 0, is matched against the second. This only
                // happens when both scripts have the same number of top-level sections and script
                // steps.
                ProcedureDescriptor procedure = AutomaticTestValidator.MakeProcedureDescriptor(line, 0, schema2.Nodes.Count);
                if (procedure != null)
                {
                    procedure.Name = procedure.Name + " скрипта " + test1.Item1;
                    AutomaticTestValidator.CountPossibleProcedureEntry(procedure, schema2);
                }
            }
        }

        /// <summary>
        /// Советует использовать имеющиеся процедуры.
        /// </summary>
        /// <param name="test1"></param>
        /// <param name="test2"></param>
        private static void AdviceProcedures(Tuple<string, MetaTextLine> test1, Tuple<string, MetaTextLine> test2)
        {
            MetaTextLine line = test1.Item2.QueryNode("Script");
            MetaTextLine schema2 = test2.Item2.QueryNode("Script");
            if (line == null || schema2 == null) return;
            // Windows start at every position j up to count - 3. For each start, lengths run from
            // the second script's node count down to 4. The first window found in the second
            // script is reported and the method returns, so each pair gives at most one
            // suggestion.
            for (int i = line.Nodes.Count, j = 0; j < i - 2; j++)
                for (int index = schema2.Nodes.Count; index > 3; index--)
                {
                    ProcedureDescriptor procedure = AutomaticTestValidator.MakeProcedureDescriptor(line, j, index);
                    if (procedure != null)
                    {
                        // The procedure is named by the source line index of the window start, so
                        // the report points at where the sequence begins.
                        procedure.Name = line.Nodes[j].Index.ToString(CultureInfo.InvariantCulture);
                        int result = AutomaticTestValidator.CountPossibleProcedureEntry(procedure, schema2);
                        if (result > 0)
                        {
                            MarkPossibleProcedureEntryEx(test2.Item1, test1.Item1, procedure, schema2);
                            return;
                        }
                    }
                }
        }

        /// <summary>
        /// Отображает возможные вызовы процедур в тексте.
        /// </summary>
        /// <param name="fname1">Имя первого файла.</param>
        /// <param name="fname2">Имя второго файла.</param>
        /// <param name="descriptor">Дескриптор процедуры.</param>
        /// <param name="line">Текущее положение в дереве алгоритма процедуры.</param>
        /// <remarks>Метод рекурсивно заходит в глубь условий и циклов для поиска необходимой последовательности.</remarks>
        private static void MarkPossibleProcedureEntryEx(string fname1, string fname2, ProcedureDescriptor descriptor, MetaTextLine line)
        {
            MetaTextLine script = descriptor.Schema.QueryNode("Script");
            if (script == null) return;

            MetaTextLine commands = descriptor.Schema.QueryNode("Procedure");
            if (commands == null) return;
            int count = line.Nodes.Count;
            for (int j = 0; j < count; j++)
            {
                // Variable bindings are rebuilt for each start position, so a match at one
                // position does not leak values into the next.
                Dictionary<string, string> variables = new Dictionary<string, string>();
                foreach (MetaTextLine command in commands.Nodes)
                {
                    if (!variables.ContainsKey(command.Key)) variables.Add(command.Key, "");
                }

                CommonTestValidator.CheckEquivalence(ref variables, script, line, j);

                // Repeat and If bodies are searched recursively, so sequences nested inside loops
                // and conditions are also found.
                if (line.Nodes[j].KeyValue.StartsWith("Repeat"))
                    MarkPossibleProcedureEntryEx(fname1, fname2, descriptor, line.Nodes[j]);
                else if (line.Nodes[j].KeyValue.StartsWith("If"))
                    MarkPossibleProcedureEntryEx(fname1, fname2, descriptor, line.Nodes[j]);
            }
        }

        #endregion

        private void DetectRoles()
        {
            Stack<CheckListNode> stack = new Stack<CheckListNode>();
            foreach (CheckListNode node in Nodes)
            {
                // Depth-first walk over the whole tree. Roles from every checklist item are
                // appended, and duplicates are kept.
                var obj = node;
                stack.Push(obj);
            }
            while (stack.Count > 0)
            {
                var obj = stack.Pop();
                MetaTextLine tag = obj.Tag as MetaTextLine;
                if (tag != null)
                {
                    FRoles.AddRange(ScriptTemplateGenerator.DetectRoles(tag));
                }
                foreach (CheckListNode node in obj.Nodes)
                {
                    stack.Push(node);
                }
            }
        }

        /// <summary>
        /// Выделяет дескриптор по имени сообщения.
        /// </summary>
        /// <param name="message">Класс сообщения.</param>
        /// <returns>Дескриптор сообщени.</returns>
        private MessageDescriptor QueryMessageDescriptor(string message)
        {
            string sProject = ProjectInfrastructure.ContextOf(FileName);
            MessageDescriptor md = WorkspaceData.QueryMessageDescriptor(sProject, message, "", 0);
            return md;
        }

        /// <summary>
        /// Генерирует заготовку на тест неурочного события.
        /// </summary>
        /// <param name="line">Исходный класс проверки теста..</param>
        /// <param name="sTestPath">Имя файла для создания шаблона теста неурочного события.</param>
        /// <param name="dialog">Описание диалога.</param>
        private void GenerateUntimelyEventSkeleton(MetaTextLine line, string sTestPath, Dialogs.AddAutomaticTest dialog)
        {
            string fileName = sTestPath;
            if (!File.Exists(fileName))
            {
                // CreateNew together with the Exists check means an existing test is never
                // overwritten. The file is written in code page 1251, which is why reading uses
                // detected encodings.
                using (TextWriter writer = new StreamWriter(File.Open(fileName, FileMode.CreateNew), Encoding.GetEncoding(1251)))
                {
                    // This line must match the skeleton check in LoadTestFile character for
                    // character.
                    writer.WriteLine("; Заготовка создана автоматически. После изменения удалите эту линию.");
                    writer.WriteLine("; Тест " + Path.GetFileNameWithoutExtension(fileName));
                    writer.WriteLine("Head ; Заголовок теста");
                    writer.WriteLine("  Name: " + Path.GetFileNameWithoutExtension(fileName));
                    writer.WriteLine("  Goal: ; Цель теста");
                    writer.WriteLine("    " + line.KeyValue);
                    writer.WriteLine("  References: ; Ссылки на пункты чек-листа");
                    writer.WriteLine("    " + line.Key + " ; " + line.KeyValue);
                    writer.WriteLine("Modules ; Модули, загружаемые для тестирования");
                    if (dialog.IncludeModule)
                    {
                        writer.WriteLine("  unit : " + dialog.Module);
                        writer.WriteLine("    Generation : " + dialog.Generation);
                        if (dialog.CheckProtocol)
                        {
                            writer.WriteLine("    Protocols ; Требуем поддержку пречисленных ниже протоколов");
                            writer.WriteLine("      " + dialog.Protocol + " : " + dialog.Generation);
                        }
                    }

                    writer.WriteLine("Datasets  ; Наборы данных");
                    writer.WriteLine("  Default");
                    writer.WriteLine("    Machine : [Machine]");
                    writer.WriteLine("Script    ; Скрипт тестирования");
                    writer.WriteLine("  ; Отправляем неожиданное событие");
                    writer.WriteLine("  10 : Send <unit>");
                    string cscEventConsidered = line.KeyValue;
                    if (cscEventConsidered.StartsWith("Несвоевременное сообщение"))
                        cscEventConsidered = cscEventConsidered.Substring(25).Trim();
                    // The protocol prefix is added unless the name already starts with it. If no
                    // descriptor is found with the prefix, line 1192 retries the bare name.
                    string message = cscEventConsidered.StartsWith(dialog.Protocol) ? cscEventConsidered : dialog.Protocol + "." + cscEventConsidered;
                    MessageDescriptor md = QueryMessageDescriptor(message);
                    if (md == null)
                    {
                        message = cscEventConsidered;
                        md = QueryMessageDescriptor(message);
                    }

                    // When neither name resolves, the Send step is written without its message
                    // line and arguments.
                    if (md != null)
                    {
                        writer.WriteLine("    " + message + " : " + md.Generation);
                        foreach (ArgumentDescriptor arg in md.Arguments)
                        {
                            writer.WriteLine("      " + arg.Name + " : " + arg.GetDefaultTypeValue(false));
                        }
                    }

                    writer.WriteLine("  20 : Call <VerifyFail>");
                    writer.WriteLine("    Unit : <unit> ;  Модуль");
                    writer.WriteLine("    Machine : <Machine> ;  Имя машины состояний");
                    // The error enumeration name uses the last dotted segment of the module. For
                    // example, "A.B.Unit" gives "<UnitErrors.UntimelyEvent>". A name with no dot,
                    // or with only a leading dot, is used whole.
                    int idx = dialog.Module.LastIndexOf('.');
                    string errorBase = idx > 0 ? dialog.Module.Substring(idx + 1) : dialog.Module;
                    writer.WriteLine("    ErrorCode : <" + errorBase + "Errors.UntimelyEvent> ;  Код ошибки");
                    writer.WriteLine("    OldState : \"Idle\"");
                    writer.WriteLine("    NewState : \"Idle\"");
                    writer.WriteLine("    BeforeFailEvent : <" + message + ">");
                    writer.WriteLine("  ; Остановка модуля");
                    writer.WriteLine("  30 : Call <StopUnit>");
                    writer.WriteLine("    Machine : <Machine>");
                    writer.WriteLine("    Unit : <unit>");
                    writer.WriteLine("    BeforeEndState : \"Idle\"");
                }
            }
        }

        /// <summary>
        /// Открывает файлы из множества проблемных файлов и применяет к каждому первый попавшийся quickFix.
        /// </summary>
        internal void OpenProblemFilesAndFixThem()
        {
            if (FMessages.SelectedItem != null)
            {
                string description = FMessages.SelectedItem.Description;
                // The first 9 characters of the selected message are its code, e.g. "W01000001",
                // and all messages sharing that code are processed. A description shorter than 9
                // characters makes Substring throw.
                string code = description.Substring(0, 9);
                List<string> files = new List<string>();
                foreach (ErrorLogItem item in FMessages.ItemList)
                {
                    System.Windows.Forms.Application.DoEvents();
                    if (item.Description.StartsWith(code))
                    {
                        string file = item.File;
                        // Files reported with this code are deleted outright instead of being
                        // passed to the automatic fix.
                        if (item.Description.StartsWith("W01000001") && File.Exists(file))
                        {
                            File.Delete(file);
                        }
                        else
                        {
                            files.Add(file);
                        }
                    }
                }

                PlugIn.Instance.ExecuteAutomaticFix(files);
            }
        }
        /// <summary>
        /// Открывает файлы из множества проблемных файлов.
        /// </summary>
        internal void OpenProblemFiles(IIdeController controller)
        {
            if (FMessages.SelectedItem != null)
            {
                string description = FMessages.SelectedItem.Description;
                // Messages are grouped by their 9-character code, as in OpenProblemFilesAndFixThem.
                string code = description.Substring(0, 9);
                foreach (ErrorLogItem item in FMessages.ItemList)
                {
                    if (item.Description.StartsWith(code))
                    {
                        string file = item.File;
                        EditorInfo editor = WorkspaceData.ExecuteOpenForEditing(file);
                        if (editor != null)
                        {
                            // Error list lines are 1-based, and the editor expects 0-based lines.
                            editor.Editor.Locate(item.Line - 1, item.Column);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Определяет реакцию на запрос изменения файла.
        /// </summary>
        /// <param name="controller">Интерфейс программы.</param>
        internal void OnQuickFixProblem(IIdeController controller)
        {
            if (FMessages.SelectedItem != null)
            {
                // Fixes are stored under the file and 0-based line indexes, so the 1-based error list
                // line is converted. Only the first registered fix is applied.
                IList<IQuickFixAction> options = HasQuickFix(FMessages.SelectedItem.File, FMessages.SelectedItem.Line - 1);
                if (options != null && options.Count > 0)
                {
                    IQuickFixAction quickFixAction = options[0];
                    string file = FMessages.SelectedItem.File;
                    EditorInfo editor = WorkspaceData.ExecuteOpenForEditing(file);
                    if (editor != null)
                    {
                        editor.Editor.Locate(FMessages.SelectedItem.Line - 1, FMessages.SelectedItem.Column);
                        editor.Editor.Execute(quickFixAction);
                    }
                }
            }
        }

        /// <summary>
        /// Устанавливает список ошибок для регистрации результатов.
        /// </summary>
        /// <param name="viewer">Список накопления сообщений.</param>
        internal void ConnectProblemsList(ProblemsViewer viewer)
        {
            FProblems = viewer;
            FProblems.Validator = FValidator;
        }

        /// <summary>
        /// Обработка события контекстного меню открытия файла теста.
        /// </summary>
        /// <param name="sender">Инициатор события</param>
        /// <param name="e">параметры события</param>
        private void OpenClick(object sender, RoutedEventArgs e)
        {
            CheckListNode node = trCheckList.SelectedItem as CheckListNode;
            if (node != null)
            {
                // Only test nodes carry a file name. Double-clicking a checklist item does
                // nothing.
                string fileName = node.Tag as string;
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    WorkspaceData.ExecuteOpenForEditing(fileName);
                }
            }
        }

        /// <summary>
        /// Обработка события контекстного меню копирования строки покрытия с текстом к clipboard.
        /// </summary>
        /// <param name="sender">Инициатор события</param>
        /// <param name="e">параметры события</param>
        private void CopyReferencesClick(object sender, RoutedEventArgs e)
        {
            CheckListNode node = trCheckList.SelectedItem as CheckListNode;
            if (node != null)
            {
                MetaTextLine mtl = node.Tag as MetaTextLine;
                // The copied text has the same "key ; text" form the skeletons use under
                // References, so it can be pasted there.
                if (mtl != null) Clipboard.SetText(mtl.Key + " ; " + mtl.KeyValue);
            }
        }

        /// <summary>
        /// Обработка события контекстного меню копирования номера строки покрытия к clipboard.
        /// </summary>
        /// <param name="sender">Инициатор события</param>
        /// <param name="e">параметры события</param>
        private void CopyIndexClick(object sender, RoutedEventArgs e)
        {
            CheckListNode node = trCheckList.SelectedItem as CheckListNode;
            if (node != null)
            {
                MetaTextLine mtl = node.Tag as MetaTextLine;
                if (mtl != null) Clipboard.SetText(mtl.Key);
            }
        }

        /// <summary>
        /// Обработка события контекстного меню генерации скрипта теста.
        /// </summary>
        /// <param name="sender">Инициатор события</param>
        /// <param name="e">параметры события</param>
        private void GenerateClick(object sender, RoutedEventArgs e)
        {
            GenerateTests();
        }

        /// <summary>
        /// Обработка события контекстного меню удаления Скрипта теста.
        /// </summary>
        /// <param name="sender">Инициатор события</param>
        /// <param name="e">параметры события</param>
        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            DeleteTest();
        }

        /// <summary>
        /// Удаляет тестовый скрипт из файловой системы.
        /// </summary>
        private void DeleteTest()
        {
            CheckListNode node = trCheckList.SelectedItem as CheckListNode;
            if (node != null)
            {
                // Only test nodes, whose Tag is a file path, can be deleted. Checklist items are
                // ignored.
                MetaTextLine mtl = node.Tag as MetaTextLine;
                if (mtl == null)
                {
                    string fileName = node.Tag.ToString();
                    if (MessageBox.Show("Вы действительно хотите безвозвратно удалить файл теста : " + fileName, "Подтвердите удаление файла", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        File.Delete(fileName);
                        // The node is removed from the tree directly, and coverage icons are
                        // recomputed for the whole tree.
                        node.Parent.Nodes.Remove(node);
                        UpdateCoverageStatus(Nodes);
                    }
                }
            }
        }

        /// <summary>
        /// Создает скелет теста.
        /// </summary>
        private void GenerateTests()
        {
            // FRoles and FProperties are static, so they are cleared before each generation to
            // drop the results of a previous run.
            FRoles.Clear();
            string prefix = BuildComponentName(FTestsRoot);
            string protocol = BuildProtocolName(prefix);
            Dialogs.AddAutomaticTest dialog = new Dialogs.AddAutomaticTest();
            dialog.Module = prefix;
            dialog.IncludeModule = true;
            dialog.Protocol = protocol;
            dialog.CheckProtocol = true;
            if (dialog.ShowDialog())
            {
                string moduleDir = Path.GetDirectoryName(FileName);
                // "tests\auto" is 10 characters. Subtracting 11 also removes the separator before
                // it. For example, "C:\M\tests\auto" becomes "C:\M".
                if (moduleDir.EndsWith("tests\\auto", StringComparison.OrdinalIgnoreCase)) moduleDir = moduleDir.Substring(0, moduleDir.Length - 11);
                string fnModule = moduleDir + "\\modules\\" + prefix + "\\module.utx";
                if (!File.Exists(fnModule))
                    return;
                bool bSecondGen = false;
                // The module description decides the framework generation and supplies roles and
                // properties.
                MetaTextLine root = IdeCache.LoadMetaText(fnModule, null);
                if (root != null)
                {
                    MetaTextLine module = root.QueryNode(prefix);
                    if (module != null)
                    {
                        MetaTextLine connections = module.QueryNode("Connections");
                        MetaTextLine cscProperties = module.QueryNode("Properties");
                        // A module that declares Connections or Properties is treated as second
                        // generation. Roles then come from the module file instead of the
                        // checklist.
                        bSecondGen = connections != null || cscProperties != null;
                        FRoles.Clear();
                        FProperties.Clear();
                        if (connections != null)
                        {
                            foreach (MetaTextLine role in connections.Nodes) FRoles.Add(role.Key);
                        }
                        if (cscProperties != null)
                        {
                            foreach (MetaTextLine prop in cscProperties.Nodes)
                            {
                                PropertyDescriptor descriptor = new PropertyDescriptor();
                                descriptor.Name = prop.Key;
                                MetaTextLine type = prop.QueryNode("Type");
                                if (type != null) descriptor.Type = type.KeyValue;
                                else descriptor.Type = "string";
                                FProperties.Add(descriptor);
                            }
                        }

                    }
                }

                // First-generation modules have no declared roles, so they are inferred from the
                // checklist text.
                if (!bSecondGen) DetectRoles();

                string includeDir = FTestsRoot + "\\Include";
                // Existing Include and Data folders are left untouched, so edited procedures and
                // data are never regenerated here.
                if (!Directory.Exists(includeDir))
                {
                    ScriptTemplateGenerator.CreateProcedures(includeDir, dialog.CheckProtocol, dialog.Protocol, bSecondGen);
                }
                string dataDir = FTestsRoot + "\\Data";
                if (!Directory.Exists(dataDir))
                {
                    ScriptTemplateGenerator.CreateData(dataDir, dialog, FRoles, FProperties, bSecondGen);
                }
                // With no selection, skeletons are generated for every root item. Otherwise only
                // the selected subtree is generated.
                CheckListNode root2 = trCheckList.SelectedItem as CheckListNode;
                if (root2 == null)
                {
                    foreach (CheckListNode trc in Nodes)
                    {
                        GenerateTests(dialog, trc, bSecondGen, FRoles);
                    }
                }
                else GenerateTests(dialog, root2, bSecondGen, FRoles);
            }
        }


        /// <summary>
        /// Внутренняя реализация создания шаблонов тестов.
        /// </summary>
        /// <param name="dialog">Диалоговое окно для получения данных для генерации теста.</param>
        /// <param name="n">Узел чек-листа, по которому производится генерация.</param>
        /// <param name="bSecondGen">Генерировать по новой версии фреймворка?</param>
        /// <param name="roles">Роли модуля.</param>
        private void GenerateTests(Dialogs.AddAutomaticTest dialog, CheckListNode n, bool bSecondGen, IList<string> roles)
        {
            if (n.Tag is MetaTextLine)
            {
                MetaTextLine line = n.Tag as MetaTextLine;
                // Test file names are derived from the checklist key, for example key "3.2" gives
                // "3.2-Test-010.utx" in the tests root.
                string fileName = FTestsRoot + "\\" + line.Key + "-Test-010.utx";
                string cscEventConsidered = line.KeyValue;
                if (cscEventConsidered.StartsWith("Останов модуля без инициализации"))
                    ScriptTemplateGenerator.GenerateStopUnitSkeleton(line, fileName, dialog);
                else if (cscEventConsidered == "Роль не совпала, после получения StartScheme ответить Fail:" ||
                    cscEventConsidered == "Одна или несколько ролей не совпали" ||
                    cscEventConsidered == "Соединение с одним из модулей не установлено"
                    )
                {
                    // Second-generation modules get no skeleton for these role and connection
                    // checks.
                    if (!bSecondGen) ScriptTemplateGenerator.GenerateStartCheckNegativeSkeleton(line, fileName, dialog);
                }
                else if (cscEventConsidered.StartsWith("Инициализация и подготовка к работе") ||
                         cscEventConsidered == "Успешная инициализация модуля")
                {
                    ScriptTemplateGenerator.GenerateSuccessStartSkeleton(line, fileName, dialog, bSecondGen);
                }
                else if (cscEventConsidered.StartsWith("Попытка несвоевременного выполнения основных функций"))
                {
                    // Each child here is a separate untimely event and gets its own file. The
                    // children are not processed further, hence the return.
                    foreach (MetaTextLine node in line.Nodes)
                    {
                        fileName = FTestsRoot + "\\" + node.Key + "-Test-010.utx";
                        GenerateUntimelyEventSkeleton(node, fileName, dialog);
                    }
                    return;
                }
                else ScriptTemplateGenerator.GenerateTestSkeleton(line, fileName, dialog, bSecondGen, roles);

                foreach (CheckListNode child in n.Nodes)
                {
                    GenerateTests(dialog, child, bSecondGen, roles);
                }
            }
        }

        /// <summary>
        /// Создание скелета теста для пункта чек-листа.
        /// </summary>
        internal void GenerateTestSceletons()
        {
            GenerateTests();
        }

        internal void GenerateTestProcedures()
        {
            string prefix = BuildComponentName(FTestsRoot);
            string protocol = BuildProtocolName(prefix);
            Dialogs.SelectProtocol dialog = new Dialogs.SelectProtocol();
            dialog.Protocol = protocol;
            dialog.CheckProtocol = true;
            if (dialog.ShowDialog())
            {
                string moduleDir = Path.GetDirectoryName(FileName);
                // The same trimming as in GenerateTests: 10 characters plus the separator.
                if (moduleDir.EndsWith("tests\\auto", StringComparison.OrdinalIgnoreCase)) moduleDir = moduleDir.Substring(0, moduleDir.Length - 11);
                string fnModule = moduleDir + "\\modules\\" + prefix + "\\module.utx";
                if (!File.Exists(fnModule))
                    return;
                bool bSecondGen = false;
                MetaTextLine root = IdeCache.LoadMetaText(fnModule, null);
                if (root != null)
                {
                    MetaTextLine module = root.QueryNode(prefix);
                    if (module != null)
                    {
                        // The same generation rule as in GenerateTests: Connections or Properties
                        // mean second generation.
                        bSecondGen = module.QueryNode("Connections") != null || module.QueryNode("Properties") != null;
                    }
                }

                string includeDir = FTestsRoot + "\\Include";
                // Unlike GenerateTests, procedures are created even when the Include folder
                // already exists.
                ScriptTemplateGenerator.CreateProcedures(includeDir, dialog.CheckProtocol, dialog.Protocol, bSecondGen);

            }

        }

        private void TrCheckList_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenClick(sender, e);
        }

        private void trCheckList_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                DeleteTest();
            }
        }
    }
}
