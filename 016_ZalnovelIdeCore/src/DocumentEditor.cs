/*
 * Hosts a file-backed document inside a docking page made of editor views and log panels, and
 * keeps the file, the views and the logs in step. Loading points a file watcher at the file, reads
 * it through a virtual loader with a detected encoding, and validates the views into the shared
 * logging stream. Edits in any view either validate at once or arm a 400 ms timer that forces
 * validation later. Saves pause the watcher so only outside changes raise a reload prompt, and
 * background actions report into the debug output panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Zalnovel.Controls;
using Zalnovel.Docking.Layout;
using Zalnovel.Diagnostics;
using Zalnovel.Model;
using Application=System.Windows.Forms.Application;
using Button=System.Windows.Controls.Button;
using MessageBox=System.Windows.Forms.MessageBox;

namespace Zalnovel.Ide.Core
{
    public class DocumentEditor : IIdeEditor
    {
        private readonly DocumentPage FMainPage = new DocumentPage();
        /// <summary>
        /// Every view added through AddEditorPage; validation, saving, change state and closing are
        /// all decided across this whole list.
        /// </summary>
        private readonly List<IIdeEditorView> FEditorPages = new List<IIdeEditorView>();
        /// <summary>
        /// Shared stream that broadcasts to each panel and view registered as a listener;
        /// validation writes into it.
        /// </summary>
        private readonly IdeLoggingStream FLoggingStream = new IdeLoggingStream();
        private readonly ErrorLogPanel FErrorLog = new ErrorLogPanel();
        protected readonly OutputLogPanel FOutputLog = new OutputLogPanel();
        private readonly LayoutAnchorable FOutputPanel;

        protected readonly OutputLogPanel FDebugOutput = new OutputLogPanel();
        /// <summary>
        /// Watches only the loaded file; its Changed event is wired up in LoadFile.
        /// </summary>
        private readonly FileSystemWatcher FWatcher = new FileSystemWatcher();
        protected readonly IIdeController FController;
        private readonly LayoutAnchorable FDebugLogPanel;
        /// <summary>
        /// One-shot delay for validation: armed when views report a change while nothing is
        /// modified, and switched off again by every Validate call.
        /// </summary>
        private readonly Timer FTimer;

        protected DocumentEditor(IIdeController controller, bool bottomPanelShown = false)
        {
            FController = controller;
            // Reads the option first, so the saved dock height is set on the page before panels
            // are added.
            SetPanelsHeight();
            var errorLog = AddLogPanel("Сообщения", FErrorLog);
            FOutputPanel = AddLogPanel("Сообщения среды", FOutputLog);
            FDebugLogPanel = AddLogPanel("Вывод", FDebugOutput);
            // The debug output panel is taken off the shared stream right after AddLogPanel
            // registered it, so validation messages never reach it.
            FLoggingStream.RemoveListener(FDebugOutput);
            CreateLogPanels();
            FMainPage.Tag = this;
            FOutputLog.OnLogLineSelected += OnLogLineSelected;
            FDebugOutput.OnLogLineSelected += OnDebugOutputLineSelected;
            // With the bottom panel not requested, the first log panel starts auto-hidden.
            if (!bottomPanelShown)
            {
                errorLog.ToggleAutoHide();
            }
            FErrorLog.ItemSelected += FErrorLog_ItemSelected;
            FMainPage.ReloadRequest += FMainPage_ReloadRequest;
            FErrorLog.QuickFixProblem += OnQuickFixProblem;
            FErrorLog.QuickFixAllProblems += OnQuickFixAllProblems;
            FErrorLog.CopyRequest += OnCopyRequest;
            FErrorLog.OpenAllFilesWithProblem += OnOpenAllFilesWithProblem;

            // Created disabled; the interval of 400 ms is the delay before a deferred validation
            // runs.
            FTimer = new Timer {Interval = 400, Enabled = false};
            FTimer.Tick += FTimer_Tick;
        }

        private void FTimer_Tick(object sender, EventArgs e)
        {
            // Forced, so the pages are checked even when none reports that validation is needed.
            Validate(FLoggingStream, true);
        }

        private void SetPanelsHeight()
        {
            var sh = FController.QueryOption("LogPanelsHeight");
            // A missing or empty option keeps the page's default height; a value like "200"
            // becomes a 200-pixel GridLength, while a non-numeric value makes int.Parse throw.
            if (!string.IsNullOrEmpty(sh))
            {
                FMainPage.DockHeight = new GridLength(int.Parse(sh));
            }
        }

        protected virtual void OnCopyRequest()
        {
        }

        protected virtual void OnQuickFixAllProblems()
        {
            // Only views that are TextEditorBase are refactored; other view types are skipped.
            foreach (var v in FEditorPages)
            {
                var te = v as TextEditorBase;
                if (te != null)
                {
                    te.AutomaticRefactor(Terminator.Instance, true);
                }
            }

        }

        protected virtual void OnQuickFixProblem()
        {
            var selected = FErrorLog.SelectedItem;
            if (selected != null)
            {
                foreach (var v in FEditorPages)
                {
                    var te = v as TextEditorBase;
                    if (te != null)
                    {
                        var fa = te.HasQuickFix(selected.Line - 1);
                        if ((fa != null) && (fa.Count > 0))
                        {
                            // Only the first available fix is run.
                            fa[0].Run(te);
                        }
                        // The loop stops at the first TextEditorBase view whether or not it had a
                        // fix, so later text views are never tried.
                        break;
                    }
                }
            }
        }

        protected virtual void OnOpenAllFilesWithProblem()
        {
        }
        protected virtual void CreateLogPanels()
        {
        }

        protected virtual void OnLogLineSelected(int line)
        {
        }
        protected virtual void OnDebugOutputLineSelected(int line)
        {
        }


        private void FMainPage_ReloadRequest(object sender, EventArgs e)
        {
            Reload();
        }

        private void FErrorLog_ItemSelected(ErrorLogItem obj)
        {
            OnErrorLogItemSelected(obj);
        }
        protected virtual void OnErrorLogItemSelected(ErrorLogItem item)
        {
        }

        /// <summary>
        /// Adds the panel to the page's log area and registers it as a listener of the shared
        /// stream.
        /// </summary>
        protected LayoutAnchorable AddLogPanel(string message, IMetaTextLoggingStream view)
        {
            var anchorable = new LayoutAnchorable { Title = message, Content = view};
            FMainPage.AddPanel(anchorable);
            FLoggingStream.AddListener(view);
            return anchorable;
        }
        /// <summary>
        /// Same as AddLogPanel but places the panel in the page's call-stack area.
        /// </summary>
        protected LayoutAnchorable AddCallstackPanel(string message, IMetaTextLoggingStream view)
        {
            var anchorable = new LayoutAnchorable { Title = message, Content = view };
            FMainPage.AddCallstackPanel(anchorable);
            FLoggingStream.AddListener(view);
            return anchorable;
        }



        /// <summary>
        /// Registers the view as a listener of the shared stream and adds it as a document that
        /// cannot be closed; its save events pause and resume file watching around its own writes.
        /// </summary>
        protected void AddEditorPage(IIdeEditorView view)
        {
            FLoggingStream.AddListener(view);
            FEditorPages.Add(view);
            var page = new LayoutDocument
                           {
                               Title = view.ViewName,
                               Content = view,
                               CanClose = false
                           };

            view.ModificationStateChanged += view_ModificationStateChanged;
            view.BeforeSave += StopFileMonitoring;
            view.AfterSave += StartFileMonitoring;
            view.CloseRequest += view_CloseRequest;
            view.Editor = this;
            view.Page = page;
            FMainPage.AddDocument(page);
        }

        private void view_CloseRequest()
        {
            Close();
        }

        public void Close()
        {
            // Passes Tag to subscribers; with no subscribers the request is dropped.
            if (CloseRequest != null) CloseRequest(Tag);
        }

        protected static void ShowEditorPage(IIdeEditorView view)
        {
            DocumentPage.ShowDocument(view.Page);
        }

        protected void HideEditorPage(IIdeEditorView view)
        {
            FMainPage.RemoveDocument(view.Page);
        }

        private void StartFileMonitoring()
        {
            FWatcher.EnableRaisingEvents = true;
        }

        private void StopFileMonitoring()
        {
            FWatcher.EnableRaisingEvents = false;
        }

        private void view_ModificationStateChanged(bool isDelayed)
        {
            // Everything here, validation included, runs only while something is subscribed to
            // ModificationStateChanged.
            if (ModificationStateChanged!=null)
            {
                ModificationStateChanged(FileName);
                // When any view is modified, validation runs now, forced only if the view reported
                // a delayed change; otherwise the timer is armed and forces validation 400 ms
                // later.
                if (IsChanged)
                {
                    Validate(FLoggingStream, isDelayed);
                }
                else
                {
                    FTimer.Enabled = true;
                }
                OnModificationStateChanged();
            }
        }

        
        public void Validate(IMetaTextLoggingStream log, bool force = false)
        {
            // Stopping the timer first keeps a pending tick from running a second validation.
            FTimer.Enabled = false;
            // Without force, nothing happens unless at least one view needs validation; then both
            // logs are cleared and every view validates into the given log.
            if (force || (FEditorPages.Find(i => i.ValidationNeeded) != null)) 
            {
                FErrorLog.Clear();
                FOutputLog.Clear();
                FEditorPages.ForEach(i => i.Validate(log, true));
            }
        }
        public void Validate(bool force = false)
        {
            Validate(FLoggingStream, force);
        }

        protected virtual void OnModificationStateChanged()
        {
        }

        public virtual void AutoFix()
        {
        }

        public virtual void Execute(IQuickFixAction action)
        {
        }

        public virtual string PageName
        {
            get;
            protected set;
        }

        public IIdeController Controller
        {
            get;
            set;
        }

        public ILoggingStream LoggingStream
        {
            get { return FOutputLog; }
        }

        public ErrorLogPanel Messages
        {
            get
            {
                return FErrorLog;
            }
        }
        public string FileName
        {
            get;
            set;
        }

        public DocumentPage Page
        {
            get { return FMainPage; }
        }

        public bool CanClose()
        {
            // True only if every view agrees; with no views it is true.
            return FEditorPages.All(i => i.CanClose());
        }
        public void LoadFile(string fileName)
        {
            FileName = fileName;
            // The watcher covers just this file name in its directory, without subdirectories.
            FWatcher.Path = Path.GetDirectoryName(fileName);
            FWatcher.Filter = Path.GetFileName(fileName);
            FWatcher.IncludeSubdirectories = false;
            FWatcher.Changed += FWatcher_Changed;
            // Events are enabled only after the first read, so the load itself does not trigger
            // the reload prompt.
            Reload();
            FWatcher.EnableRaisingEvents = true;
        }

        private void FWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // An outside change does not reload directly; the page shows a prompt, and its
            // ReloadRequest event leads back to Reload.
            FMainPage.ShowReloadRequest();
        }

        public  void  Reload()
        {
            FErrorLog.FileName = FileName;
            PageName = Path.GetFileName(FileName);
            // The encoding is detected from the file and passed to the virtual loader, which does
            // the actual reading.
            var encoding =EncodingType.GetType(FileName);
            LoadFile(FileName, encoding);  
            // Not forced, so validation after a reload runs only if some view needs it.
            Validate(FLoggingStream);
        }


        public Button AddButton(string imageuri, string tooltip, RoutedEventHandler handler)
        {
            return FMainPage.AddButton(imageuri, tooltip, handler);
        }
        public DropDownButton AddDropdownButton(string imageuri, string tooltip, RoutedEventHandler handler)
        {
            return FMainPage.AddDropDownButton(imageuri, tooltip, handler);
        }

        public void AddSeparator()
        {
            FMainPage.AddSeparator();
        }


        public bool IsChanged
        {
            get
            {
                // True as soon as any single view is modified.
                return FEditorPages.Any(i => i.IsChanged);
            }
        }

        protected virtual void LoadFile(string name, Encoding encoding)
        {
        }

        public event Action<string> ModificationStateChanged;

        public void ConnectObserver(IIdeObserver observer)
        {
            foreach (var iv in FEditorPages) iv.ConnectObserver(observer);
        }

        public void Run(IBackgroundAction action)
        {
            // The action is registered with the controller together with the debug output panel,
            // which is then selected and cleared before the action starts, so its output begins on
            // an empty panel.
            FController.AddAction(action, FDebugOutput);
            FDebugLogPanel.IsSelected = true;
            FDebugOutput.Clear();
            action.Start();
        }

        public void Save()
        {
            // Watching is paused for the whole save loop so writes made by the views do not raise
            // the reload prompt.
            FWatcher.EnableRaisingEvents = false;
            foreach (var iv in FEditorPages) iv.Save();
            FWatcher.EnableRaisingEvents = true;
        }

        public EditorInfo Tag { get; set; }
        public void Locate(int line, int column)
        {
            // Moving to a position is left to subclasses through OnLocate; the base does nothing.
            OnLocate(line, column);
        }

        protected virtual void OnLocate(int line, int column)
        {
        }

    

        public event Action<EditorInfo> CloseRequest;
    }
}
