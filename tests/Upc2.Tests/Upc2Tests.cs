/*
 * Checks the UPC2 application layer: configs for every protocol plugin survive a save to disk and
 * a reload, addresses split into host and port, scripts run against an action endpoint, and the
 * SmartCard tool plugin answers APDUs. The Endpoint fake stands in for both IActionEndpoint and
 * INotify; it records template sends and log lines in one list and returns a fixed answer for each
 * read, so a test can check both the order and the content of what a script or tool did.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using UPC2;
using UPC2.Controls.HotActions;
using Xunit;
using Zalnovel.Ide.Plugins.Upc;
using Zalnovel.Ide.Plugins.Upc.Config;
using Zalnovel.Tools.Syretia.Scripter;
using Zalnovel.Tools.Syretia.ScriptRunner;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Exceptions;
using Zalnovel.Tools.Upc.Common.Protocol;

// Windows Forms and GDI+ under Mono are not safe across threads: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Upc2.Tests
{
    public class Upc2Tests
    {
        [Fact]
        public void ConfigsOfAllProtocolsComeBackFromDisk()
        {
            // A fresh directory named by a GUID keeps each run from picking up configs left by an
            // earlier one.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var loader = new ProtocolLoader();
            var config = new ConfigManager(dir, loader);
            config.LoadConfigs();
            config.Upc.AddressHistory.Insert("127.0.0.1:10401");
            foreach (var protocol in loader.Plugins)
            {
                var command = protocol.GetCommandInstance();
                command.SetParameter("P1", "0102");
                // The template holds a copy, so current command and template are stored as
                // separate objects.
                var template = new CommandTemplate { Name = "T", Command = command.Copy() };
                var plugin = config.GetProtocolConfig(protocol.Name);
                plugin.CurrentCommand = command;
                plugin.Commands.Add(template);
                plugin.HotKeyContainers[Keys.F2] = new HotKeyContainer { Key = Keys.F2, CurrentAction = new HotActionTemplate(template) };
            }
            // Everything is written once here and read back through a separate ConfigManager, so
            // only what reached disk can pass the checks.
            config.SaveConfigs(loader);

            var loaded = new ConfigManager(dir, loader);
            loaded.LoadConfigs();
            Assert.Equal("127.0.0.1:10401", loaded.Upc.AddressHistory.Items.Single());
            Assert.Equal(6, loader.Plugins.Count);
            foreach (var protocol in loader.Plugins)
            {
                var before = config.GetProtocolConfig(protocol.Name);
                var after = loaded.GetProtocolConfig(protocol.Name);
                // Comparing serialized bytes checks each protocol's own field values, whatever its
                // command type.
                Assert.Equal(before.CurrentCommand.ToBytes(), after.CurrentCommand.ToBytes());
                Assert.Equal(before.Commands[0].Command.ToBytes(), after.Commands.Single().Command.ToBytes());
                // The hot key action must still point to the template by name, which ends the
                // description.
                Assert.Equal("Команда:\nT", after.HotKeyContainers[Keys.F2].CurrentAction.GetDescription());
            }
        }

        [Fact]
        public void SplitAddresGivesHostAndPort()
        {
            Utils.SplitAddres("127.0.0.1:10401", out var host, out var port);
            Assert.Equal(("127.0.0.1", 10401), (host, port));
            Utils.SplitAddres("terminal", out host, out port);
            // Without a colon, the whole text is the host and the port defaults to 10400.
            Assert.Equal(("terminal", 10400), (host, port));
        }

        [Theory]
        [InlineData("")]
        [InlineData("a:1:2")]
        [InlineData("host:port")]
        public void SplitAddresRejectsBadAddress(string address)
        {
            // Empty text, more than one colon, and a port that is not a number all throw
            // SplitAddresException.
            Assert.Throws<SplitAddresException>(() => Utils.SplitAddres(address, out _, out _));
        }

        [Fact]
        public void ScriptSendsTemplatesAndReadsAnswersThroughTheEndpoint()
        {
            var endpoint = new Endpoint();
            new ScriptHost(endpoint, endpoint).Run("SetParam(\"Amount\", \"000555\");\nCall(\"Sale\");\nPrint(\"answer \" + Read());");
            // SetParam collects parameters that Call passes with the template, Read returns the
            // endpoint's "42", and Print goes through WriteLog, all into the one ordered log.
            Assert.Equal(new[] { "Sale Amount=000555", "answer 42" }, endpoint.Log);
        }

        [Fact]
        public void ScriptWithSyntaxErrorIsNotRun()
        {
            var ex = Assert.Throws<ScriptCompileException>(() => ScriptCompiler.Compile("Print(\"x\";"));
            Assert.StartsWith("(1,", ex.Message);
        }

        [Fact]
        public void SmartCardToolSendsApdusToTheCard()
        {
            var tool = new PluginLoader<IPluginTool>().Plugins.Single(t => t.Name == "SmartCard");
            var endpoint = new Endpoint();
            // The reader is chosen in the tool's window, which is not open yet.
            Assert.Throws<PluginInteropException>(() => tool.ExecuteAction("SendApdu", new object[] { "00A4040000" }));
            tool.ExecutePlugin(endpoint, endpoint);
            // Each APDU returns the card's status word as hex text.
            Assert.Equal("9000", tool.ExecuteAction("SendApdu", new object[] { "00A4040000" }));
            Assert.Equal("6D00", tool.ExecuteAction("SendApdu", new object[] { "00B0000000" }));
        }

        private class Endpoint : IActionEndpoint, INotify
        {
            /// <summary>
            /// One list records both template sends and written messages in call order.
            /// </summary>
            public readonly List<string> Log = new List<string>();

            public CancellationToken StopToken => CancellationToken.None;
            public void SendCommand(string templateName, Dictionary<string, string> tempateParams, CancellationToken token) =>
                Log.Add(templateName + " " + string.Join(",", tempateParams.Select(p => p.Key + "=" + p.Value)));
            /// <summary>
            /// Every read gets the same answer, whatever the token.
            /// </summary>
            public string DequeueResponse(CancellationToken token) => "42";
            public void WriteLog(string msg) => Log.Add(msg);
            /// <summary>
            /// Members the tests do not use throw NotImplementedException, so any call to them
            /// fails the test.
            /// </summary>
            public void Stop() => throw new NotImplementedException();
            public void SendCommand(IProtocolCommand command, CancellationToken token) => throw new NotImplementedException();
            public void OpenConnection() => throw new NotImplementedException();
            public void CloseConnection() => throw new NotImplementedException();
            public object ExecuteAction(string plugin, string name, object[] parameters) => throw new NotImplementedException();
            public void ReportTransportState(TransportState st) => throw new NotImplementedException();
        }
    }
}
