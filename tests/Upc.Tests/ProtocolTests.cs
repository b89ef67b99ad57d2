/*
 * Exercises each protocol plugin found by ProtocolLoader from end to end: it builds a command
 * through the plugin, sends it through that plugin's transport over a loopback TCP pair or a
 * simulated serial port, and checks the exact bytes the terminal side receives. Each test then has
 * the terminal side reply and checks the parsed answer through its log entries, the state reports
 * collected by Notify, or the error raised when the link closes. The helpers wait at most five
 * seconds on each asynchronous call, so a hung transport fails the test rather than blocking it.
 * Further tests cover header length limits and the EFTPOS command editor.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalnovel.Tools.Upc.Bluepad;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Eftpos;
using Zalnovel.Tools.Upc.Epi;
using Zalnovel.Tools.Upc.SCService;
using Zalnovel.Tools.Upc.Zaltavex;

// Windows Forms and GDI+ under Mono are not safe across threads: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Upc.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Standard ASCII control codes used for framing and handshakes on the serial links.
        /// </summary>
        private const byte STX = 2, ETX = 3, EOT = 4, ENQ = 5, ACK = 6, DLE = 0x10, NAK = 0x15;
        /// <summary>
        /// Shared by every test in the class, which is workable because test parallelization is
        /// turned off for the assembly.
        /// </summary>
        private static readonly ProtocolLoader Loader = new ProtocolLoader();

        /// <summary>
        /// Single throws unless exactly one loaded plugin has this name.
        /// </summary>
        private static IPluginProtocol Plugin(string name) => Loader.Plugins.Single(p => p.Name == name);

        /// <summary>
        /// Turns each log entry into "FormatType:Text", so the answer's field split and labels can
        /// be compared as plain strings.
        /// </summary>
        private static string[] Log(IProtocolResponse r) => r.LogString.Select(x => x.FormatType + ":" + x.Text).ToArray();

        private static byte[] Bytes(string ascii) => Encoding.ASCII.GetBytes(ascii);

        /// <summary>
        /// Wait returns false on timeout, so a send that never completes fails the assertion.
        /// </summary>
        private static void Send(IProtocolTransport t, IProtocolCommand c) => Assert.True(t.SendCommandAsync(c, CancellationToken.None).Wait(5000));

        private static IProtocolResponse Answer(IProtocolTransport t)
        {
            var task = t.ReadAnswerAsync();
            Assert.True(task.Wait(5000));
            return task.Result;
        }

        /// <summary>Closing the transport ends a wait for an answer with an error.</summary>
        private static void CloseWhileWaiting(IProtocolTransport t)
        {
            var task = t.ReadAnswerAsync();
            t.Close();
            // Wait rethrows the faulted read wrapped in AggregateException.
            Assert.Throws<AggregateException>(() => task.Wait(5000));
        }

        /// <summary>
        /// Values are set by index as "P0", "P1" and so on; the cast throws if the plugin's command
        /// type differs from T, as with Unipayment EMV, which yields EftposCommand.
        /// </summary>
        private static T Command<T>(string protocol, params string[] parameters) where T : IProtocolCommand
        {
            var cmd = Plugin(protocol).GetCommandInstance();
            for (var i = 0; i < parameters.Length; i++) cmd.SetParameter("P" + i, parameters[i]);
            return (T)cmd;
        }

        [Fact]
        public void LoaderFindsProtocolPlugins()
        {
            Assert.Equal(new[] { "Bluepad Protocol", "EFTPOS Protocol", "Epi Protocol", "SC Service Protocol", "Unipayment EMV Protocol", "Zaltavex Protocol" },
                Loader.Plugins.Select(p => p.Name).OrderBy(n => n));
            Assert.Contains(typeof(ScsParameter), Loader.KnownTypes);
        }

        [Fact]
        public void EftposTcp()
        {
            var tcp = new TcpPair();
            var t = Plugin("EFTPOS Protocol").GetTransportInstance(new Notify(), tcp.Client);
            var cmd = Command<EftposCommand>("EFTPOS Protocol", "AB", "C");
            cmd.Header.CmdClass = '1';
            cmd.Header.Code = '2';
            cmd.Parameters[0].EscapeSymbol = true;
            cmd.SetTerminalId(new TerminalId("12345"));
            Send(t, cmd);
            // 18 bytes: class '1', code '2', terminal id zero-padded to ten digits, hex length
            // "04" and then "AB", the 0x1B added by EscapeSymbol, and "C" (2+1+1 = 4).
            Assert.Equal("12000001234504AB\u001bC", Encoding.ASCII.GetString(tcp.Receive(18)));
            tcp.Send("12000001234503XYZ");
            // The reply uses the same layout, and the parsed answer splits it into labelled
            // fields, with an extra "Default: " entry before the data.
            Assert.Equal(new[] { "Response:1", "Function:2", "Default:0000012345", "Crc:03", "Default: ", "Default:XYZ" }, Log(Answer(t)));
        }

        [Fact]
        public void EpiTcp()
        {
            var tcp = new TcpPair();
            var t = Plugin("Epi Protocol").GetTransportInstance(new Notify(), tcp.Client);
            var cmd = Command<EpiCommand>("Epi Protocol", "12");
            cmd.Header.CmdClass = 'A';
            cmd.Header.Code = 'B';
            Send(t, cmd);
            // Over TCP the command goes out without STX/ETX, unlike the serial Epi test.
            Assert.Equal("AB12", Encoding.ASCII.GetString(tcp.Receive(4)));
            tcp.Send("\u0002OK\u0003");
            Assert.Equal(new[] { "Data:\u0002OK\u0003" }, Log(Answer(t)));
            // After accepting the answer, the transport acknowledges it with a single ACK.
            Assert.Equal(new[] { ACK }, tcp.Receive(1));
        }

        [Fact]
        public void UniEmvTcp()
        {
            var tcp = new TcpPair();
            var t = Plugin("Unipayment EMV Protocol").GetTransportInstance(new Notify(), tcp.Client);
            var cmd = Command<EftposCommand>("Unipayment EMV Protocol", "ABC");
            cmd.Header.Code = '1';
            Send(t, cmd);
            // "03" is the hex length of the three characters "ABC".
            Assert.Equal("010003ABC", Encoding.ASCII.GetString(tcp.Receive(9)));
            // "0A" announces ten characters, matched by "0123456789"; the whole frame is logged as
            // one Code field.
            tcp.Send("01000A0123456789");
            Assert.Equal(new[] { "Code:01000A0123456789" }, Log(Answer(t)));
        }

        [Fact]
        public void ScsTcp()
        {
            var tcp = new TcpPair();
            var t = Plugin("SC Service Protocol").GetTransportInstance(new Notify(), tcp.Client);
            var cmd = Command<ScsCommand>("SC Service Protocol", "02");
            cmd.Command = 0x85;
            Send(t, cmd);
            // The payload is command 0x85 followed by the parameter byte 0x02, with the 2 ahead of
            // it counting those two bytes.
            Assert.Equal(new byte[] { 1, 0, 2, 0x85, 2, 0xD9, 0x20 }, tcp.Receive(7));
            // Written straight to the terminal socket, bypassing TcpPair.Send.
            tcp.Terminal.Write(new byte[] { 1, 0, 1, 0x90, 0xAA, 0xBB }, 0, 6);
            var answer = Answer(t);
            Assert.Equal(new[] { "Response:00 01 90 AA BB" }, Log(answer));
            // ToString gives the same hex text as the log.
            Assert.Equal("00 01 90 AA BB", answer.ToString());
        }

        [Theory]
        [InlineData("EFTPOS Protocol")]
        [InlineData("Epi Protocol")]
        [InlineData("Unipayment EMV Protocol")]
        [InlineData("SC Service Protocol")]
        public void TcpAnswerEndsWhenTerminalHangsUp(string protocol)
        {
            var tcp = new TcpPair();
            var t = Plugin(protocol).GetTransportInstance(new Notify(), tcp.Client);
            tcp.Terminal.Close();
            // Closing the remote end faults the pending read with EndOfStreamException, which Wait
            // wraps in AggregateException.
            var ex = Assert.Throws<AggregateException>(() => t.ReadAnswerAsync().Wait(5000));
            Assert.IsType<EndOfStreamException>(ex.InnerException);
        }

        [Fact]
        public void EftposHeaderLength()
        {
            var cmd = Command<EftposCommand>("EFTPOS Protocol", new string('x', 300));
            // A 300-character parameter is rejected while the header is still at its defaults.
            Assert.Throws<EftposException>(() => cmd.ToBytes());
            cmd.Header.CmdClass = '5';
            cmd.Header.Code = '7';
            // With class and code set, the four-character length field at offset 12 is hex: 300 =
            // 0x12C, shown as "012C".
            Assert.Equal("012C", Encoding.ASCII.GetString(cmd.ToBytes(), 12, 4));
        }

        [Fact]
        public void BluepadRs232()
        {
            var port = new TerminalPort();
            var t = Plugin("Bluepad Protocol").GetTransportInstance(new Notify(), port);
            var cmd = Command<BluepadCommand>("Bluepad Protocol", "0102");
            cmd.Class = 0x10;
            cmd.Parameters[0].EscapeSymbol = true;
            Send(t, cmd);
            // Class 0x10, then 3 as the data length: bytes 1 and 2 parsed from "0102" plus the
            // escape byte 0x1B.
            Assert.Equal(new byte[] { 0x3E, 0x10, 0, 0, 3, 1, 2, 0x1B, 0x35 }, port.Receive(9));
            port.Send(0x3E, 0x90, 0, 0, 2, 0xAA, 0xBB, 0x55);
            // The trailing byte 0x55 of the reply does not appear in the log.
            Assert.Equal(new[] { "Response:3E", "Data:90", "Response:00", "Command:0002", "Response:AABB" }, Log(Answer(t)));
        }

        [Fact]
        public void EftposRs232()
        {
            var port = new TerminalPort();
            var notify = new Notify();
            var t = Plugin("EFTPOS Protocol").GetTransportInstance(notify, port);
            var cmd = Command<EftposCommand>("EFTPOS Protocol", "C");
            cmd.Header.CmdClass = '1';
            cmd.Header.Code = '2';
            Send(t, cmd);
            // The serial exchange opens with ENQ, and data follows only after the terminal answers
            // ACK.
            Assert.Equal(ENQ, port.Receive(1)[0]);
            port.Send(ACK);
            // ENQ repeats on each idle tick until the ACK is read.
            byte first;
            while ((first = port.Receive(1)[0]) == ENQ) { }
            Assert.Equal(DLE, first);
            // 19 bytes: STX, the 15-character payload (terminal id all zeros, since none was set),
            // DLE ETX and one trailing byte.
            Assert.Equal(new[] { STX }.Concat(Bytes("12000000000001C")).Concat(new byte[] { DLE, ETX, 0x41 }), port.Receive(19));
            port.Send(ACK);
            Assert.Equal(new[] { EOT }, port.Receive(1));
            // The send reports start, data sent and stop, in that order.
            Assert.Equal(new[] { TransportState.TcoStart, TransportState.TcoRsDataSend, TransportState.TcoStop }, new[] { notify.Next(), notify.Next(), notify.Next() });

            // A terminal-initiated exchange mirrors the send: ENQ is answered with ACK, the frame
            // with ACK, and EOT completes the answer.
            port.Send(ENQ);
            Assert.Equal(new[] { ACK }, port.Receive(1));
            port.Send(new byte[] { DLE, STX }.Concat(Bytes("12000000000002OK")).Concat(new byte[] { DLE, ETX, 0x05 }).ToArray());
            Assert.Equal(new[] { ACK }, port.Receive(1));
            port.Send(EOT);
            Assert.Equal(new[] { "Response:1", "Function:2", "Default:0000000000", "Crc:02", "Default: ", "Default:OK" }, Log(Answer(t)));

            // A frame with a bad hex length abandons that exchange only.
            port.Send(ENQ);
            Assert.Equal(new[] { ACK }, port.Receive(1));
            // "ZZ" sits where the hex length belongs; the next ENQ is still acknowledged, so the
            // transport recovers for new exchanges.
            port.Send(new byte[] { DLE, STX }.Concat(Bytes("57000000000000ZZ")).ToArray());
            port.Send(ENQ);
            Assert.Equal(new[] { ACK }, port.Receive(1));
            CloseWhileWaiting(t);
        }

        [Fact]
        public void EpiRs232()
        {
            var port = new TerminalPort();
            var t = Plugin("Epi Protocol").GetTransportInstance(new Notify(), port);
            var cmd = Command<EpiCommand>("Epi Protocol", "12");
            cmd.Header.CmdClass = 'A';
            cmd.Header.Code = 'B';
            Send(t, cmd);
            // On the serial link Epi frames the same payload between STX and ETX.
            Assert.Equal(new[] { STX }.Concat(Bytes("AB12")).Concat(new[] { ETX }), port.Receive(6));
            // The ACK confirms the command, and the framed "OK" that follows is then acknowledged
            // by the transport.
            port.Send(ACK, STX, (byte)'O', (byte)'K', ETX);
            Assert.Equal(new[] { ACK }, port.Receive(1));
            Assert.Equal(new[] { "Data:OK" }, Log(Answer(t)));
            CloseWhileWaiting(t);
        }

        [Fact]
        public void ZaltavexRs232()
        {
            var port = new TerminalPort();
            var notify = new Notify();
            var t = Plugin("Zaltavex Protocol").GetTransportInstance(notify, port);
            var cmd = Command<ZaltavexCommand>("Zaltavex Protocol", "X1");
            cmd.ZaltavexType = "1";
            cmd.ZaltavexSource = "AB";
            cmd.ZaltavexDest = "02";
            cmd.Parameters[0].EscapeSymbol = true;
            Send(t, cmd);
            // 13 bytes: STX, 0xFF, type "1", source "AB", dest "02", "X1" with 0x1C appended by
            // EscapeSymbol, ETX and two trailing bytes.
            Assert.Equal(new byte[] { STX, 0xFF }.Concat(Bytes("1AB02X1\u001c")).Concat(new byte[] { ETX, 0xE1, 0x8C }), port.Receive(13));
            // The acknowledgement carries the same second byte, 0xFF, as the frame it confirms.
            port.Send(ACK, 0xFF);
            Assert.Equal(new[] { TransportState.Pending, TransportState.Success }, new[] { notify.Next(), notify.Next() });

            port.Send(new byte[] { STX, 0x20 }.Concat(Bytes("1BA00OK")).Concat(new byte[] { ETX, 0, 0 }).ToArray());
            // The transport's ACK echoes the 0x20 from the terminal's frame.
            Assert.Equal(new byte[] { ACK, 0x20 }, port.Receive(2));
            Assert.Equal(new[] { "ResponseHeader:1", "ZaltavexSource:BA", "ZaltavexDest:00", "ResponseParameters:OK" }, Log(Answer(t)));

            // A refused frame is no success.
            Send(t, cmd);
            // The next frame's second byte is 32 (0x20), the value from the terminal's last frame.
            Assert.Equal(32, port.Receive(13)[1]);
            port.Send(NAK);
            // NAK ends the send in Idle instead of Success.
            Assert.Equal(new[] { TransportState.Pending, TransportState.Idle }, new[] { notify.Next(), notify.Next() });
            CloseWhileWaiting(t);
        }

        [Fact]
        public void EditorWritesCommand()
        {
            var plugin = Plugin("EFTPOS Protocol");
            var editor = plugin.GetEditorInstance();
            var cmd = Command<EftposCommand>("EFTPOS Protocol", "C");
            string text = null;
            editor.OnCommandUpdated += s => text = s;
            editor.SetCurrentCommand(cmd);
            // The first TextBox in the flow panel edits the command class, so "1" replaces the
            // leading '0' of the serialized command.
            editor.Control.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<TextBox>().First().Text = "1";
            Assert.Equal("10000000000001C", text);
            // The list keeps a blank last row for typing a new parameter.
            Assert.Equal(2, cmd.Parameters.Count);

            // Escape in the value cell abandons the typed text.
            var list = editor.Control.Controls.OfType<ParametersList>().Single();
            var grid = list.Controls.OfType<BrightIdeasSoftware.ObjectListView>().Single();
            list.EditFirstParam();
            // Tab moves the editor from the first cell to the value cell.
            PressKey(grid.Controls.OfType<TextBox>().Single(), Keys.Tab);
            var cell = grid.Controls.OfType<TextBox>().Single();
            cell.Text = "X";
            text = null;
            // Escape drops the typed "X", so OnCommandUpdated is not raised and the command text
            // stays unchanged.
            PressKey(cell, Keys.Escape);
            Assert.Null(text);
            Assert.Equal("10000000000001C", cmd.ToString());
        }

        /// <summary>
        /// OnKeyDown is protected, so reflection is used to raise it directly without a real
        /// keyboard event.
        /// </summary>
        private static void PressKey(Control control, Keys key) =>
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
    }
}
