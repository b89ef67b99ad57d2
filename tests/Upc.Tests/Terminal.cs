/*
 * Test ends for the Upc transport: TerminalPort is a serial port backed by two byte queues, Notify
 * queues the transport states reported to it, and TcpPair is a connected loopback socket pair.
 * Each waiting read gives up after 5 seconds with a TimeoutException or an empty read, so a stuck
 * transport fails a test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RJCP.IO.Ports;
using Zalnovel.Tools.Upc.Common;

namespace Upc.Tests
{
    /// <summary>
    /// The terminal's end of a serial line: bytes put in In are what the port reads, bytes the
    /// transport writes land in Out.
    /// </summary>
    class TerminalPort : SerialPortStream
    {
        public readonly BlockingCollection<byte> In = new BlockingCollection<byte>();
        public readonly BlockingCollection<byte> Out = new BlockingCollection<byte>();
        private bool FOpen = true;

        public override bool IsOpen => FOpen;

        /// <summary>
        /// Hands over at most one byte per call, waiting ReadTimeout milliseconds, or 5000 when
        /// ReadTimeout is negative; it returns 0 when nothing arrives in time.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!In.TryTake(out var b, ReadTimeout < 0 ? 5000 : ReadTimeout)) return 0;
            buffer[offset] = b;
            return 1;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            foreach (var b in buffer.Skip(offset).Take(count)) Out.Add(b);
        }

        public override void Close()
        {
            // Cleared before the base close, so IsOpen reports false from then on.
            FOpen = false;
            base.Close();
        }

        public void Send(params byte[] bytes)
        {
            foreach (var b in bytes) In.Add(b);
        }

        public byte[] Receive(int count)
        {
            var res = new byte[count];
            // The 5-second limit applies to each byte in turn, not to the whole read.
            for (var i = 0; i < count; i++)
                if (!Out.TryTake(out res[i], 5000)) throw new TimeoutException();
            return res;
        }
    }

    class Notify : INotify
    {
        public readonly BlockingCollection<TransportState> States = new BlockingCollection<TransportState>();

        public void WriteLog(string msg)
        {
        }

        public void ReportTransportState(TransportState st)
        {
            States.Add(st);
        }

        public TransportState Next()
        {
            if (!States.TryTake(out var st, 5000)) throw new TimeoutException();
            return st;
        }
    }

    /// <summary>
    /// A connected loopback pair: Client goes to the transport, Terminal is the test's end.
    /// </summary>
    class TcpPair
    {
        public readonly NetworkStream Client;
        public readonly NetworkStream Terminal;

        public TcpPair()
        {
            // Port 0 lets the system pick a free port; the listener stops once its one connection
            // is accepted, which leaves that connection open.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var terminal = listener.AcceptTcpClient();
            listener.Stop();
            terminal.ReceiveTimeout = 5000;
            Client = client.GetStream();
            Terminal = terminal.GetStream();
        }

        public byte[] Receive(int count)
        {
            var res = new byte[count];
            for (var n = 0; n < count;)
            {
                var read = Terminal.Read(res, n, count - n);
                if (read <= 0) throw new TimeoutException();
                n += read;
            }
            return res;
        }

        public void Send(string ascii)
        {
            var b = System.Text.Encoding.ASCII.GetBytes(ascii);
            Terminal.Write(b, 0, b.Length);
        }
    }
}
