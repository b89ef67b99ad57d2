/*
 * A Windows Forms console that connects to a terminal over a serial port or TCP, sends protocol
 * commands and logs their answers. The selected protocol plug-in supplies the command, its editor
 * page and, on connect, the transport wrapped around the opened stream. Templates and hot keys
 * come from FConfig.Plugin, which SelectProtocol switches first. The Send button, template
 * double-clicks and the IActionEndpoint members all send through one lock, and each answer is
 * queued as text. Scripts run on a worker thread with this form as their endpoint, and Stop
 * cancels the token they were given.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrightIdeasSoftware;
using RJCP.IO.Ports;
using UPC2.Controls;
using UPC2.Controls.HotActions;
using Zalnovel.Ide.Plugins.Upc;
using Zalnovel.Ide.Plugins.Upc.Config;
using Zalnovel.Ide.Plugins.Upc.Controls;
using Zalnovel.Ide.Plugins.Upc.Dialogs;
using Zalnovel.Tools.Syretia.Scripter;
using Zalnovel.Tools.Syretia.ScriptRunner;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Exceptions;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Scripter;

namespace UPC2
{
    /// <summary>
    /// The UPC console: picks a protocol, edits and sends its commands to a terminal, keeps templates with hot keys,
    /// runs scripts and starts the tool plug-ins.
    /// </summary>
    public class FormMain : Form, IActionEndpoint, INotify
    {
        private readonly ProtocolLoader FProtocols = new ProtocolLoader();
        private readonly PluginLoader<IPluginTool> FTools = new PluginLoader<IPluginTool>();
        private readonly ConfigManager FConfig;
        /// <summary>
        /// SendAsync fills this queue of answers as text, and DequeueResponse takes from it.
        /// RunScript empties it before each run.
        /// </summary>
        private readonly BlockingCollection<string> FResponses = new BlockingCollection<string>();
        /// <summary>
        /// With a count of one, only one command and its answer are on the transport at a time, so
        /// each answer read belongs to the command just sent.
        /// </summary>
        private readonly SemaphoreSlim FSendLock = new SemaphoreSlim(1);
        /// <summary>
        /// Stop replaces this source after cancelling it, so the field is not readonly.
        /// </summary>
        private CancellationTokenSource FStop = new CancellationTokenSource();
        private IPluginProtocol FProtocol;
        /// <summary>
        /// This is the command edited on the Command page. SelectProtocol takes it from the
        /// protocol's saved CurrentCommand or creates and stores a new one.
        /// </summary>
        private IProtocolCommand FCommand;
        private IProtocolTransport FTransport;
        /// <summary>
        /// Rebuilt from the TID box on every edit and stamped on each command in SendAsync.
        /// </summary>
        private TerminalId FTerminalId = new TerminalId();
        private string FScriptPath;

        private readonly ComboBox FProtocolBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly ComboBox FPortMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
        private readonly HistoryCombo FAddress = new HistoryCombo { Width = 160 };
        private readonly StateTextbox FState = new StateTextbox { ReadOnly = true, Width = 220, DisabledColor = SystemColors.Control, ConnectingColor = Color.Khaki, ConnectedColor = Color.PaleGreen, ErrorColor = Color.LightPink };
        private readonly HistoryCombo FTid = new HistoryCombo { Width = 110 };
        private readonly TabControl FTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TabPage FCommandPage = new TabPage("Команда");
        private readonly TabPage FScriptPage = new TabPage("Скрипт");
        private readonly ScriptEditor FScript = new ScriptEditor { Dock = DockStyle.Fill };
        private readonly ObjectListView FTemplates = new ObjectListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly MessageLog FLog = new MessageLog { Dock = DockStyle.Fill };
        private readonly ToolStripStatusLabel FTransportState = new ToolStripStatusLabel();
        private readonly ToolStripStatusLabel FCommandText = new ToolStripStatusLabel();

        public FormMain(string configPath)
        {
            FConfig = new ConfigManager(configPath, FProtocols);
            FConfig.LoadConfigs();
            // Opened for appending, so the log grows across sessions. FormClosing closes it.
            FLog.LogFile = new StreamWriter(Path.Combine(configPath, "upc.log"), true);
            Text = "UPC " + BuildInfo.BuildId;
            Width = 1000;
            Height = 700;
            // KeyPreview lets OnHotKey see key presses before the focused control does.
            KeyPreview = true;

            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("Файл");
            file.DropDownItems.Add("Открыть скрипт...", null, OpenScript);
            file.DropDownItems.Add("Сохранить скрипт", null, SaveScript);
            file.DropDownItems.Add("Выход", null, (s, e) => Close());
            var script = new ToolStripMenuItem("Скрипт");
            script.DropDownItems.Add(new ToolStripMenuItem("Выполнить", null, RunScript, Keys.F5));
            script.DropDownItems.Add(new ToolStripMenuItem("Стоп", null, (s, e) => Stop(), Keys.Shift | Keys.F5));
            var templates = new ToolStripMenuItem("Шаблоны");
            templates.DropDownItems.Add("Сохранить команду в шаблон...", null, StoreTemplateClick);
            templates.DropDownItems.Add("Назначить горячую клавишу...", null, AssignHotKey);
            var tools = new ToolStripMenuItem("Инструменты");
            // Each tool gets its own menu item. The loop variable is scoped per iteration, so each
            // lambda runs its own tool.
            foreach (var tool in FTools.Plugins)
                tools.DropDownItems.Add(tool.MenuItem, null, (s, e) => tool.ExecutePlugin(this, this));
            menu.Items.AddRange(new ToolStripItem[] { file, script, templates, tools });

            var connect = new Button { Text = "Соединить", AutoSize = true };
            connect.Click += (s, e) => OpenConnection();
            var disconnect = new Button { Text = "Разъединить", AutoSize = true };
            disconnect.Click += (s, e) => CloseConnection();
            var send = new Button { Text = "Послать", AutoSize = true };
            send.Click += (s, e) => SendCommand(FCommand.Copy(), StopToken);
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true };
            bar.Controls.AddRange(new Control[] { FProtocolBox, FPortMode, FAddress, connect, disconnect, FState,
                new Label { Text = "TID", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, FTid, send });

            FTemplates.Columns.Add(new OlvColumn { Text = "Шаблоны", AspectName = "Name", Width = 220 });
            FTemplates.DoubleClick += (s, e) => SendTemplate();
            FTemplates.ItemDrag += (s, e) => FTemplates.DoDragDrop(new OLVDataObject(FTemplates.SelectedObjects), DragDropEffects.Link);
            FTabs.TabPages.Add(FCommandPage);
            FTabs.TabPages.Add(FScriptPage);
            FScriptPage.Controls.Add(FScript);
            var top = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 700 };
            top.Panel1.Controls.Add(FTabs);
            top.Panel2.Controls.Add(FTemplates);
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 380 };
            split.Panel1.Controls.Add(top);
            split.Panel2.Controls.Add(FLog);
            var status = new StatusStrip();
            status.Items.AddRange(new ToolStripItem[] { FTransportState, FCommandText });
            // The Fill split is first in the collection, so it is docked last and takes the space
            // that the bar, menu and status strip leave.
            Controls.AddRange(new Control[] { split, bar, menu, status });
            MainMenuStrip = menu;

            FAddress.SetHistory(FConfig.Upc.AddressHistory);
            FTid.TextChanged += (s, e) => FTerminalId = new TerminalId(FTid.Text);
            FTid.SetHistory(FConfig.Upc.TidHistory);
            FPortMode.Items.AddRange(new object[] { PortMode.Serial, PortMode.Lan });
            FPortMode.SelectedItem = FConfig.Upc.Settings.PortMode;
            // The port mode goes straight into the settings, where OpenConnection reads it.
            FPortMode.SelectedIndexChanged += (s, e) => FConfig.Upc.Settings.PortMode = (PortMode)FPortMode.SelectedItem;
            SetState(StateTextbox.ConnectionStates.Disabled);
            // The handler is attached before the items are filled, so selecting the saved protocol
            // below already runs SelectProtocol and builds the command page.
            FProtocolBox.SelectedIndexChanged += (s, e) => SelectProtocol((string)FProtocolBox.SelectedItem);
            FProtocolBox.Items.AddRange(FProtocols.Plugins.Select(p => (object)p.Name).ToArray());
            FProtocolBox.SelectedItem = FConfig.Upc.Settings.Protocol;
            // If the saved name is empty or not among the loaded plug-ins, nothing is selected,
            // and the first protocol is taken instead.
            if (FProtocolBox.SelectedIndex < 0 && FProtocolBox.Items.Count > 0) FProtocolBox.SelectedIndex = 0;

            KeyDown += OnHotKey;
            FormClosing += (s, e) =>
            {
                CloseConnection();
                FConfig.SaveConfigs(FProtocols);
                FLog.LogFile.Close();
            };
        }

        /// <summary>
        /// Switching protocol drops any open connection, because its transport came from the old
        /// protocol. First throws when no loaded plug-in has the name.
        /// </summary>
        private void SelectProtocol(string name)
        {
            CloseConnection();
            FConfig.SetCurrentProtocol(name);
            FConfig.Upc.Settings.Protocol = name;
            FProtocol = FProtocols.Plugins.First(p => p.Name == name);
            FCommand = FConfig.Plugin.CurrentCommand ?? (FConfig.Plugin.CurrentCommand = FProtocol.GetCommandInstance());
            var editor = FProtocol.GetEditorInstance();
            editor.OnCommandUpdated += text => FCommandText.Text = text;
            editor.SetCurrentCommand(FCommand);
            editor.Control.Dock = DockStyle.Fill;
            // The old editor is removed before the new one is added, so the page holds only the
            // new editor.
            FCommandPage.Controls.Clear();
            FCommandPage.Controls.Add(editor.Control);
            FTemplates.SetObjects(FConfig.Plugin.Commands);
        }

        private void SetState(StateTextbox.ConnectionStates state)
        {
            FState.State = state;
            FState.Text = FAddress.Text;
        }

        /// <summary>
        /// Invoke blocks a worker-thread caller until the action has run on the UI thread, so its
        /// effects are visible on return.
        /// </summary>
        private void Ui(Action action)
        {
            if (InvokeRequired) Invoke(action);
            else action();
        }

        #region IActionEndpoint

        public CancellationToken StopToken => FStop.Token;

        /// <summary>
        /// Cancels every token handed out so far, then starts a fresh source so later sends and
        /// runs are not born cancelled.
        /// </summary>
        public void Stop()
        {
            FStop.Cancel();
            FStop = new CancellationTokenSource();
        }

        /// <summary>
        /// Returns at once; commands are sent one at a time with this form's TID, and each answer is logged and queued
        /// for DequeueResponse.
        /// </summary>
        public void SendCommand(IProtocolCommand command, CancellationToken token)
        {
            _ = SendAsync(command, token);
        }

        /// <summary>
        /// Waits for the single-slot lock, then stamps the TID, logs and sends the command, awaits
        /// one answer, logs it and queues its text. Any exception is only logged. The finally block
        /// releases the lock so a failed send does not block later ones.
        /// </summary>
        private async Task SendAsync(IProtocolCommand command, CancellationToken token)
        {
            await FSendLock.WaitAsync();
            try
            {
                // A null transport means no open connection; the exception is caught below and
                // logged.
                var transport = FTransport ?? throw new InvalidOperationException("Нет соединения");
                command.SetTerminalId(FTerminalId);
                FLog.WriteLog(LogRecordType.Command, command.ToString());
                await transport.SendCommandAsync(command, token);
                // The answer is awaited without the token, so a cancel after sending does not drop
                // the reply.
                var response = await transport.ReadAnswerAsync();
                FLog.WriteLog(response);
                FResponses.Add(response.ToString());
            }
            catch (Exception ex)
            {
                FLog.WriteLog(LogRecordType.Error, ex.Message);
            }
            finally
            {
                FSendLock.Release();
            }
        }

        /// <summary>
        /// Sets the given parameters on a Copy of the named template's command and sends it. An
        /// unknown name throws before anything is sent.
        /// </summary>
        public void SendCommand(string templateName, Dictionary<string, string> tempateParams, CancellationToken token)
        {
            var template = FConfig.Plugin.Commands.FirstOrDefault(t => t.Name == templateName)
                ?? throw new PluginInteropException($"Нет шаблона {templateName}");
            var command = template.Command.Copy();
            if (tempateParams != null)
                foreach (var p in tempateParams)
                    command.SetParameter(p.Key, p.Value);
            SendCommand(command, token);
        }

        /// <summary>
        /// Blocks until an answer is queued. A cancelled token makes Take throw
        /// OperationCanceledException instead.
        /// </summary>
        public string DequeueResponse(CancellationToken token) => FResponses.Take(token);

        /// <summary>
        /// Marshaled to the UI thread because it reads the address box and updates the state box.
        /// </summary>
        public void OpenConnection() => Ui(() =>
        {
            CloseConnection();
            SetState(StateTextbox.ConnectionStates.Connecting);
            try
            {
                Stream stream;
                // Serial mode uses the address as the port name at the saved baud rate. LAN mode
                // splits the address into host and port.
                if (FConfig.Upc.Settings.PortMode == PortMode.Serial)
                {
                    var port = new SerialPortStream(FAddress.Text, FConfig.Upc.Settings.BaudRate);
                    port.Open();
                    stream = port;
                }
                else
                {
                    Utils.SplitAddres(FAddress.Text, out var host, out var port);
                    stream = new TcpClient(host, port).GetStream();
                }
                // FTransport is set only once the stream has opened. On failure it stays null from
                // CloseConnection above, so sends report no connection.
                FTransport = FProtocol.GetTransportInstance(this, stream);
                SetState(StateTextbox.ConnectionStates.Connected);
            }
            catch (Exception ex)
            {
                SetState(StateTextbox.ConnectionStates.Error);
                FLog.WriteLog(LogRecordType.Error, ex.Message);
            }
        });

        /// <summary>
        /// With no open connection, only the state is reset.
        /// </summary>
        public void CloseConnection() => Ui(() =>
        {
            FTransport?.Close();
            FTransport = null;
            SetState(StateTextbox.ConnectionStates.Disabled);
        });

        /// <summary>
        /// Runs a named action of the tool plug-in with the given name. An unknown plug-in throws
        /// PluginInteropException.
        /// </summary>
        public object ExecuteAction(string plugin, string name, object[] parameters)
        {
            var tool = FTools.Plugins.FirstOrDefault(t => t.Name == plugin)
                ?? throw new PluginInteropException($"Нет плагина {plugin}");
            return tool.ExecuteAction(name, parameters);
        }

        #endregion

        #region INotify

        public void WriteLog(string msg) => FLog.WriteLog(LogRecordType.Notification, msg);

        public void ReportTransportState(TransportState st) => Ui(() => FTransportState.Text = st.ToString());

        #endregion

        #region Templates and hot keys

        private CommandTemplate SelectedTemplate => FTemplates.SelectedObjects.OfType<CommandTemplate>().FirstOrDefault();

        private void SendTemplate()
        {
            if (SelectedTemplate != null) SendCommand(SelectedTemplate.Command.Copy(), StopToken);
        }

        private void StoreTemplateClick(object sender, EventArgs e)
        {
            string name;
            try
            {
                name = AskTemplateName();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                // StoreTemplate is a WPF dialog: where WPF can't be loaded (Mono) the name is asked here.
                name = Prompt("Сохранение команды в шаблон");
            }
            // A cancelled dialog or an empty name stores nothing.
            if (String.IsNullOrEmpty(name)) return;
            // The template keeps FCommand.Copy() taken at this moment. BuildList refreshes the
            // view because the collection changed underneath it.
            FConfig.Plugin.Commands.Add(new CommandTemplate { Name = name, Command = FCommand.Copy() });
            FTemplates.BuildList();
        }

        /// <summary>
        /// Kept out of line so that StoreTemplate is resolved only when this method is compiled,
        /// which happens inside the caller's try. Inlined, the load failure could surface outside
        /// the catch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string AskTemplateName()
        {
            var dlg = new StoreTemplate();
            // WPF ShowDialog returns bool?, so a dialog closed with false or null gives no name.
            return dlg.ShowDialog() == true ? dlg.Name : null;
        }

        private void AssignHotKey(object sender, EventArgs e)
        {
            var template = SelectedTemplate;
            if (template == null) return;
            // Stays None if the capture form is closed without a key, and then nothing is
            // assigned.
            var key = Keys.None;
            using (var form = new Form { Text = "Нажмите клавишу", Width = 300, Height = 80, KeyPreview = true, StartPosition = FormStartPosition.CenterParent })
            {
                form.KeyDown += (s, a) =>
                {
                    // Bare Ctrl, Shift or Alt presses are skipped, so a combination such as
                    // Ctrl+F2 is captured whole; KeyData carries the modifiers.
                    if (a.KeyCode == Keys.ControlKey || a.KeyCode == Keys.ShiftKey || a.KeyCode == Keys.Menu) return;
                    key = a.KeyData;
                    form.Close();
                };
                form.ShowDialog(this);
            }
            if (key == Keys.None) return;
            var action = new HotActionTemplate(template);
            // The key indexes the binding, so assigning a key already in use replaces its old
            // template.
            FConfig.Plugin.HotKeyContainers[key] = new HotKeyContainer { Key = key, CurrentAction = action };
            WriteLog(key + ": " + action.GetDescription());
        }

        private void OnHotKey(object sender, KeyEventArgs e)
        {
            // A key with no binding, or no protocol configuration, passes on to the focused
            // control.
            if (FConfig.Plugin == null || !FConfig.Plugin.HotKeyContainers.TryGetValue(e.KeyData, out var container)) return;
            // The endpoint is set just before Execute so the action works through this form.
            container.CurrentAction.Endpoint = this;
            container.CurrentAction.Execute();
            // Handled stops the key from also reaching the focused control.
            e.Handled = true;
        }

        private string Prompt(string title)
        {
            using (var form = new Form { Text = title, Width = 350, Height = 100, StartPosition = FormStartPosition.CenterParent })
            {
                var box = new TextBox { Dock = DockStyle.Top };
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.AddRange(new Control[] { box, ok });
                form.AcceptButton = ok;
                // The OK button's DialogResult closes the form, and AcceptButton maps Enter to it.
                // Closing the form any other way returns null.
                return form.ShowDialog(this) == DialogResult.OK ? box.Text : null;
            }
        }

        #endregion

        #region Scripts

        private void OpenScript(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // The path is kept so SaveScript writes back to the same file without asking.
                FScriptPath = dlg.FileName;
            }
            FScript.Text = File.ReadAllText(FScriptPath);
            FScript.Modified = false;
            FTabs.SelectedTab = FScriptPage;
        }

        private void SaveScript(object sender, EventArgs e)
        {
            // The save dialog appears only when no path is known yet, and cancelling it saves
            // nothing.
            if (FScriptPath == null)
                using (var dlg = new SaveFileDialog())
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    FScriptPath = dlg.FileName;
                }
            File.WriteAllText(FScriptPath, FScript.Text);
            FScript.Modified = false;
        }

        /// <summary>
        /// Runs the script in the editor on a worker thread; answers left from earlier sends are dropped first.
        /// </summary>
        private void RunScript(object sender, EventArgs e)
        {
            // The text is read on the UI thread before the worker starts.
            var text = FScript.Text;
            // Without this drain, a script's first DequeueResponse could return the reply to a
            // command sent before the run.
            while (FResponses.TryTake(out _)) { }
            var host = new ScriptHost(this, this);
            Task.Run(() =>
            {
                try
                {
                    host.Run(text);
                    WriteLog("Скрипт выполнен");
                }
                catch (ScriptCompileException ex)
                {
                    // Compile errors are logged as errors, and anything thrown while the script
                    // runs is logged as an exception record.
                    FLog.WriteLog(LogRecordType.Error, ex.Message);
                }
                catch (Exception ex)
                {
                    FLog.WriteLog(LogRecordType.Exception, ex.Message);
                }
            });
        }

        #endregion
    }
}
