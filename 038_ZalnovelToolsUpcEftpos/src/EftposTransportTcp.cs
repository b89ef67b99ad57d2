/*
 * Runs the protocol over TCP on the caller's thread, without a handshake or background reader.
 * SendCommand writes the command bytes directly, and ReadAnswer reads a 14-byte header, two more
 * length digits for class 5 with code 7 or 9, then exactly that many data bytes.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using System.Globalization;

namespace Zalnovel.Tools.Upc.Eftpos
{
    public class EftposTransportTcp : BaseTransport
    {
        private readonly NetworkStream FStream;

        public EftposTransportTcp(INotify n, NetworkStream tcpStream) : base(n)
        {
            FStream = tcpStream;
        }


        public override IProtocolResponse ReadAnswer()
        {

            var buf = new byte[14];

            ReadExact(FStream, buf);

            var hdr = EftposHeader.Parse(buf);

            if (hdr.CmdClass == '5' && (hdr.Code == '7' || hdr.Code == '9'))
            {
                var buf1 = new byte[2];
                ReadExact(FStream, buf1);
                string sStr = Encoding.ASCII.GetString(buf1);
                short sLen = Int16.Parse(sStr, NumberStyles.AllowHexSpecifier);

                // Extends the length to four hex digits, e.g. "01" then "2C" gives 300; a wrapped
                // negative value is rejected below.
                hdr.Length = (short)((hdr.Length << 8) | sLen);

            }

            if (hdr.Length < 0)
                throw new EftposException("Неправильная длина данных");

            var data = new byte[hdr.Length];
            ReadExact(FStream, data);

            var resp = EftposResponse.Parse(hdr, data);

            return resp;
        }

        public override void SendCommand(IProtocolCommand command)
        {
            // Unlike the serial transport, no DLE framing or checksum is added.
            var cmd = command.ToBytes();
            FStream.Write(cmd, 0, cmd.Length);
        }

        public override void Close()
        {
            if (FStream != null)
                FStream.Close();
        }
    }
}
