/*
 * Serves as the single IIdeController shared through Instance. Load reads the options, opens the
 * main window with the outline panel and loads the plug-ins. It then collects their change logs,
 * their splash images and the recent file list for the start page. Plug-ins register editor and
 * run handlers by mask, and AddDocument turns each file name into one editor page. Load must come
 * first: FOptions and FMainWindow stay null until it runs, most members reach one of them, and
 * many pass straight through to MainWindow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Core;
using Zalnovel.Meta;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide
{
    /// <summary>
    /// The IDE as plug-ins and editors see it: it reads the options, shows the main window, loads the
    /// plug-ins and keeps their handlers and the open editors. The rest goes to MainWindow.
    /// </summary>
    public class CompositeApplication : IIdeController
    {
        /// <summary>
        /// No constructor is declared, so the instance holds only empty collections until Load.
        /// </summary>
        public static readonly CompositeApplication Instance = new CompositeApplication();

        /// <summary>
        /// The first options file, beside the program. Its SettingsPath option may name another one.
        /// </summary>
        private const string OptionsFileName = "Zalnovel.Ide.settings";

        private MainWindow FMainWindow;
        private OutlineView FObserver;
        private MetaTextLine FOptions;
        private readonly List<IIdePlugIn> FPlugins = new List<IIdePlugIn>();
        /// <summary>
        /// Also marks names as visited while dependencies load, so an entry is added before the
        /// plug-in loads and kept even if its Load throws.
        /// </summary>
        private readonly Dictionary<string, IIdePlugIn> FPluginsByName = new Dictionary<string, IIdePlugIn>();
        /// <summary>
        /// Handler masks and editor file names match without regard to letter case, so 'A.txt' and
        /// 'a.TXT' share one editor.
        /// </summary>
        private readonly Dictionary<string, IIdeEditorFactory> FEditingHandlers = new Dictionary<string, IIdeEditorFactory>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IBackgroundActionFactory> FRunningHandlers = new Dictionary<string, IBackgroundActionFactory>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, EditorInfo> FEditors = new Dictionary<string, EditorInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly MostRecentFileListController FRecentFiles = new MostRecentFileListController();

        public void Load(ILoggingStream splash)
        {
            LoadOptions();
            FMainWindow = new MainWindow();
            FMainWindow.Show();
            FMainWindow.SetController(this);
            FObserver = new OutlineView();
            FMainWindow.AddPanel(new LayoutAnchorable { Title = "Структура документа", Content = FObserver }, false);

            // Plug-ins load after the window exists because ReportError also writes to
            // MainLoggingStream, which is the window's stream.
            LoadPlugins(splash);
            var changes = new List<ChangeLogItem>();
            foreach (var plugin in FPlugins)
            {
                var log = plugin.QueryChangesLog();
                // Each changes log line is "date : text", with an optional Kind child (ChangeKind).
                if (log != null)
                    foreach (var line in log.Nodes)
                    {
                        ChangeKind kind;
                        // A missing or unknown Kind leaves kind at the enum's default value, as
                        // the result of TryParse is not checked.
                        Enum.TryParse(line.GetSubkeyValue("Kind"), out kind);
                        changes.Add(new ChangeLogItem(line.Key, line.KeyValue, plugin.Name, kind));
                    }
                var image = plugin.QuerySplashImage();
                if (!string.IsNullOrEmpty(image))
                    FMainWindow.AddStartPageSplash(image);
            }
            FMainWindow.SetChangesLog(changes);

            // LoadOptions always sets SettingsPath, so the recent list sits beside the options
            // file in use: dir\Zalnovel.Ide.settings gives dir\Zalnovel.Ide.recent.
            FRecentFiles.Load(Path.Combine(Path.GetDirectoryName(QueryOption("SettingsPath")), "Zalnovel.Ide.recent"));
            FMainWindow.LoadRecentFileList(FRecentFiles);
            FMainWindow.ShowStartPage();
        }

        private void LoadOptions()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OptionsFileName);
            // When ParseFile gives null, an empty root is used, so option lookups return empty
            // strings.
            FOptions = MetaTextParser.ParseFile(path) ?? new MetaTextLine(0, "");
            var named = QueryOption("SettingsPath");
            // File.Exists is false for an empty name, so an unset SettingsPath keeps the first
            // file. A named file that parses replaces the whole first tree.
            if (File.Exists(named))
            {
                path = named;
                FOptions = MetaTextParser.ParseFile(path) ?? FOptions;
            }
            // From here on SettingsPath names the file the options were read from and are saved to.
            SetOption("SettingsPath", path);
            // QueryTemporaryFileName builds its names in this folder, which is the system temp
            // folder unless one is configured.
            if (string.IsNullOrEmpty(QueryOption("TemporaryFiles")))
                SetOption("TemporaryFiles", Path.GetTempPath());
        }

        /// <summary>
        /// Every public IIdePlugIn class of the Zalnovel.Ide.Plugins.*.dll beside the program is
        /// created, then each is loaded after the plug-ins its Dependencies name.
        /// </summary>
        private void LoadPlugins(ILoggingStream log)
        {
            var found = new Dictionary<string, IIdePlugIn>();
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Zalnovel.Ide.Plugins.*.dll"))
            {
                try
                {
                    // Only the first exported non-abstract IIdePlugIn class of each assembly is
                    // created, and Activator.CreateInstance needs it to have a public
                    // parameterless constructor.
                    var assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                    var type = assembly.GetExportedTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IIdePlugIn).IsAssignableFrom(t));
                    if (type != null)
                        found[assembly.GetName().Name] = (IIdePlugIn)Activator.CreateInstance(type);
                }
                catch (Exception ex)
                {
                    // A failing file is reported and skipped; the other files are still tried.
                    ReportError(log, Path.GetFileName(file) + ": " + ex.Message);
                }
            }
            // Order among plug-ins that do not depend on each other follows dictionary
            // enumeration, which is not a defined order.
            foreach (var name in found.Keys)
                LoadPlugin(name, found, log);
        }

        private void LoadPlugin(string name, Dictionary<string, IIdePlugIn> found, ILoggingStream log)
        {
            IIdePlugIn plugin;
            // Visited or unknown names end the recursion, so a dependency that no file provides is
            // skipped. For A needing B and B needing A, B loads first and then A.
            if (FPluginsByName.ContainsKey(name) || !found.TryGetValue(name, out plugin))
                return;
            // Marked before the dependencies are visited; this is what stops a cycle.
            FPluginsByName.Add(name, plugin);
            foreach (var dependency in plugin.Dependencies)
                LoadPlugin(dependency, found, log);
            log.RegisterMessage(Severity.Message, "Загрузка модуля: " + plugin.Name);
            try
            {
                plugin.Load(this, log);
                // Only a successful Load adds the plug-in, so Plugins lists them in load order,
                // with dependencies before dependents.
                FPlugins.Add(plugin);
            }
            catch (Exception ex)
            {
                ReportError(log, plugin.Name + ": " + ex.Message);
            }
        }

        private void ReportError(ILoggingStream log, string message)
        {
            // Each error goes both to the loading log, such as the splash, and to the main
            // window's log.
            log.RegisterMessage(Severity.Error, message);
            MainLoggingStream.RegisterMessage(Severity.Error, message);
        }

        public IEnumerable<IIdePlugIn> Plugins
        {
            get { return FPlugins; }
        }

        public IIdeObserver Observer
        {
            get { return FObserver; }
        }

        public ILoggingStream MainLoggingStream
        {
            get { return FMainWindow.LoggingStream; }
        }

        public bool CanClose()
        {
            // All stops at the first editor that refuses, so later editors are not asked.
            return FMainWindow.Editors.All(e => e.CanClose());
        }

        public void SaveAll()
        {
            // ToList snapshots the changed editors first, so the editor collection can change
            // during saving without breaking the loop.
            foreach (var editor in FMainWindow.Editors.Where(e => e.IsChanged).ToList())
                editor.Save();
        }

        public void AddDocument(LayoutDocument doc)
        {
            FMainWindow.AddDocument(doc);
        }

        /// <summary>
        /// A file that is open already is shown and its EditorInfo given back.
        /// </summary>
        public EditorInfo AddDocument(string fileName, IIdeEditorFactory factory)
        {
            EditorInfo info;
            // The file name is matched as given, ignoring case, so a relative path and a full path
            // to one file open separate editors.
            if (FEditors.TryGetValue(fileName, out info))
            {
                ShowToUser(info.Page);
                return info;
            }
            var editor = factory.Edit(this, fileName);
            editor.Controller = this;
            info = new EditorInfo { Editor = editor, Page = new LayoutDocument { Title = editor.PageName, Content = editor.Page, Tag = editor } };
            editor.Tag = info;
            // The title gains a trailing '*' while the editor has unsaved changes.
            editor.ModificationStateChanged += name => info.Page.Title = editor.PageName + (editor.IsChanged ? "*" : "");
            // The closure keeps fileName so that closing removes the right FEditors entry.
            editor.CloseRequest += i => CloseEditor(fileName, i);
            FEditors.Add(fileName, info);
            FMainWindow.AddDocument(info.Page);
            return info;
        }

        private void CloseEditor(string fileName, EditorInfo info)
        {
            // The question is asked only when the editor refuses to close. No, the default, keeps
            // it open; Yes closes it unsaved.
            if (!info.Editor.CanClose() && MessageBox.Show(FMainWindow, "Документ не сохранен. Закрыть его?", info.Editor.PageName,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            info.Page.Close();
            FEditors.Remove(fileName);
        }

        internal void OpenRecentFile(IRecentFile file)
        {
            // A recent file that no longer exists is dropped from the list instead of being
            // opened.
            if (!File.Exists(file.Name))
                FRecentFiles.RecentFileRemoved(file);
            else
            {
                var handler = QueryEditingHandler(file.Plugin);
                // Without a handler for the file's plug-in, nothing opens and the list is not
                // refreshed.
                if (handler == null) return;
                AddDocument(file.Name, handler);
                FRecentFiles.RecentFileOpened(file.Name);
            }
            FMainWindow.LoadRecentFileList(FRecentFiles);
        }

        public void AddPanel(string perspectives, LayoutAnchorable doc, bool bUp)
        {
            // Perspective names are split on '|', so 'Build|Debug' gives two perspectives.
            FMainWindow.AddPanel(perspectives.Split('|'), doc, bUp);
        }

        public void ShowToUser(LayoutDocument doc)
        {
            MainWindow.ShowToUser(doc);
        }

        public MenuItem QueryNamedMenuItem(string name)
        {
            return FMainWindow.QueryNamedMenuItem(name);
        }

        public void ShowMainProgress(int max)
        {
            FMainWindow.ShowMainProgress(max);
        }

        public void HideMainProgress()
        {
            FMainWindow.HideMainProgress();
        }

        public void SetMainProgress(int value)
        {
            FMainWindow.SetMainProgress(value);
        }

        public void SetStatusText(string s)
        {
            FMainWindow.SetStatusText(s);
        }

        public string QueryOption(string name)
        {
            // An absent option reads as an empty string, so callers cannot tell a missing option
            // from an empty one.
            var node = FOptions.Select(name);
            return node == null ? "" : node.KeyValue;
        }

        public MetaTextLine QueryOptions()
        {
            return FOptions;
        }

        public void SetOption(string name, string value)
        {
            // The node is created when absent, so later QueryOption calls find the value.
            FOptions.QueryOrCreateNode(name).KeyValue = value;
        }

        public void AddBackgroundAction(IBackgroundAction action)
        {
            FMainWindow.AddBackgroundAction(action);
        }

        public string QueryTemporaryFileName(string ext)
        {
            // Each call gives a fresh name: the 32 hex digits of a new GUID, a dot and ext. For
            // this reason ext is passed without its dot.
            return Path.Combine(QueryOption("TemporaryFiles"), Guid.NewGuid().ToString("N") + "." + ext);
        }

        public IIdePlugIn QueryPlugin(string name)
        {
            IIdePlugIn plugin;
            return FPluginsByName.TryGetValue(name, out plugin) ? plugin : null;
        }

        public void RegisterPluginCommand(IPluginCommand command)
        {
            FMainWindow.AddCommand(command);
        }

        public void AddToRecentFileList(IRecentFile file)
        {
            FRecentFiles.Add(file);
            FMainWindow.LoadRecentFileList(FRecentFiles);
        }

        public void RegisterEditingHandler(string mask, IIdeEditorFactory handler)
        {
            // Registering a mask again, in any letter case, replaces the earlier handler.
            FEditingHandlers[mask] = handler;
        }

        public void RegisterRunningHandler(string mask, IBackgroundActionFactory handler)
        {
            FRunningHandlers[mask] = handler;
        }

        /// <summary>
        /// Handlers are registered by a bare mask ("moduledescriptor") and looked up by it or by an
        /// icon name ("moduledescriptor.png").
        /// </summary>
        public IIdeEditorFactory QueryEditingHandler(string mask)
        {
            return QueryHandler(FEditingHandlers, mask);
        }

        public IBackgroundActionFactory QueryRunningHandler(string mask)
        {
            return QueryHandler(FRunningHandlers, mask);
        }

        private static T QueryHandler<T>(Dictionary<string, T> handlers, string mask) where T : class
        {
            T handler;
            // GetFileNameWithoutExtension also drops any directory, so 'icons\x.png' looks up 'x'.
            if (handlers.TryGetValue(mask, out handler) || handlers.TryGetValue(Path.GetFileNameWithoutExtension(mask), out handler))
                return handler;
            return null;
        }

        public void ShowBackgroundActionsPanel()
        {
            FMainWindow.ShowBackgroundActionsPanel();
        }

        public void AddAction(IBackgroundAction action, ILoggingStream stream)
        {
            FMainWindow.AddAction(action, stream);
        }

        public void RunInUiThread(Action d)
        {
            // Invoke blocks the caller until the delegate has run on the window's dispatcher
            // thread.
            FMainWindow.Dispatcher.Invoke(d);
        }
    }
}
