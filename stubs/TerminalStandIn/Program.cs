// Stand-in for a payment terminal (a device): listens on loopback ports given as arguments (eftpos=PORT, uniemv=PORT) and answers each frame of that TCP protocol with a frame of the same class, code, terminal id and body.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TerminalStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (var arg in args)
            {
                var pair = arg.Split('=');
                var listener = new TcpListener(IPAddress.Loopback, int.Parse(pair[1]));
                listener.Start();
                Console.WriteLine($"{pair[0]} terminal on {listener.LocalEndpoint}");
                new Thread(() => Listen(listener, pair[0].ToLowerInvariant())).Start();
            }
        }

        private static void Listen(TcpListener listener, string protocol)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, protocol)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, string protocol)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var frame = protocol == "uniemv" ? ReadUniEmv(stream) : ReadEftpos(stream);
                        Console.WriteLine($"{protocol}: {Encoding.ASCII.GetString(frame)}");
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                // A frame whose length is not hex ends this connection only.
                catch (Exception e) when (e is IOException || e is FormatException)
                {
                }
            }
        }

        /// <summary>
        /// Class, code, ten characters of terminal id, two hex digits of body length (four for class 5 codes 7 and 9), body.
        /// </summary>
        private static byte[] ReadEftpos(Stream stream)
        {
            var head = Read(stream, 14);
            if (head[0] == '5' && (head[1] == '7' || head[1] == '9'))
                head = Concat(head, Read(stream, 2));
            return Concat(head, Read(stream, Hex(head, 12, head.Length - 12)));
        }

        /// <summary>
        /// Class, code, four hex digits of body length, body.
        /// </summary>
        private static byte[] ReadUniEmv(Stream stream)
        {
            var head = Read(stream, 6);
            return Concat(head, Read(stream, Hex(head, 2, 4)));
        }

        private static int Hex(byte[] buf, int offset, int count) =>
            int.Parse(Encoding.ASCII.GetString(buf, offset, count), NumberStyles.HexNumber);

        private static byte[] Concat(byte[] a, byte[] b)
        {
            var res = new byte[a.Length + b.Length];
            a.CopyTo(res, 0);
            b.CopyTo(res, a.Length);
            return res;
        }

        private static byte[] Read(Stream stream, int count)
        {
            var buf = new byte[count];
            for (int offset = 0, read; offset < count; offset += read)
                if ((read = stream.Read(buf, offset, count - offset)) <= 0)
                    throw new EndOfStreamException();
            return buf;
        }
    }
}
