using System.Collections.Generic;
using System.IO;
using System.Threading;
using Zalnovel.Tools.Syretia.Scripter;
using Zalnovel.Tools.Upc.Common;

namespace Zalnovel.Tools.Syretia.ScriptRunner
{
    /// <summary>
    /// Runs scripts with their IScript delegates bound to the host's IActionEndpoint; Print goes to the notifier.
    /// </summary>
    public class ScriptHost
    {
        private readonly IActionEndpoint FEndpoint;
        private readonly INotify FNotify;
        /// <summary>
        /// Parameters set by SetParam, handed to every following Call.
        /// </summary>
        private readonly Dictionary<string, string> FParams = new Dictionary<string, string>();
        /// <summary>
        /// Scripts loaded by LoadScript, by file name without extension, for CallScript.
        /// </summary>
        private readonly Dictionary<string, string> FScripts = new Dictionary<string, string>();

        public ScriptHost(IActionEndpoint endpoint, INotify notify)
        {
            FEndpoint = endpoint;
            FNotify = notify;
        }

        public void Run(string text)
        {
            var script = ScriptCompiler.Compile(text);
            script.Call = name => FEndpoint.SendCommand(name, FParams, FEndpoint.StopToken);
            script.Sleep = ms => Thread.Sleep(ms);
            script.Print = FNotify.WriteLog;
            script.Read = () => FEndpoint.DequeueResponse(FEndpoint.StopToken);
            script.SendApdu = apdu => FEndpoint.ExecuteAction("SmartCard", "SendApdu", new object[] { apdu })?.ToString();
            script.SetParam = (name, val) => FParams[name] = val;
            script.OpenConnection = FEndpoint.OpenConnection;
            script.CloseConnection = FEndpoint.CloseConnection;
            script.LoadScript = path => FScripts[Path.GetFileNameWithoutExtension(path)] = File.ReadAllText(path);
            script._CallScript = (name, args) => { Run(FScripts[name]); return null; };
            script.Run();
        }
    }
}
