/*
 * Sends ScsCommand frames over a TCP NetworkStream and reads reply frames from it. ReadAnswer
 * skips to the start byte, reads the big-endian length, that many body bytes and two CRC bytes,
 * and returns them as spaced hex. A reply whose body starts with 0x05 makes it send command 0x85
 * with parameter 0x02 before returning.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using UPCBundle_SCService;

namespace Zalnovel.Tools.Upc.SCService
{
    public class ScsTransportTcp : BaseTransport
    {
        private readonly NetworkStream FStream;

        public ScsTransportTcp(INotify notify, NetworkStream stream) : base(notify)
        {
            FStream = stream;
        }

        public override IProtocolResponse ReadAnswer()
        {
            int retVal;

            // Bytes before the start byte are dropped; if the stream ends first,
            // EndOfStreamException is thrown.
            do
            {
                retVal = FStream.ReadByte();
                if (retVal < 0)
                    throw new EndOfStreamException();
            } while (retVal != SOH);

            // The captured frame holds the length bytes, body and CRC bytes, but not the start
            // byte.
            var stream = new MemoryStream();

            var len = 0;
            var lenByte = FStream.ReadByte();
            stream.WriteByte((byte)lenByte);
            len += lenByte << 8;

            lenByte = FStream.ReadByte();
            stream.WriteByte((byte)lenByte);
            len += lenByte;
            var buff = new byte[len];

            var offset = 0;
            // Read may return fewer bytes than asked, so it loops until the body is full or the
            // stream yields nothing.
            while (offset < buff.Length)
            {
                var read = FStream.Read(buff, offset, buff.Length - offset);
                if (read <= 0)
                    break;
                offset += read;
            }

            stream.Write(buff, 0, buff.Length);
            stream.WriteByte((byte)FStream.ReadByte());//CSC
            stream.WriteByte((byte)FStream.ReadByte());


            var result = new ScsResponse();

            if (buff.Length > 0 && buff[0] == 0x05)
            {
                var command = new ScsCommand(0x85, new byte[] { 0x02 });
                
                Notify.WriteLog($@"Отправляем команду: {command.ToString()}");
                this.SendCommand(command);
            }

            result.Response = BitConverter.ToString(stream.ToArray()).Replace("-", " ");
            return result;
        }

        public override void SendCommand(IProtocolCommand command)
        {
            var data = command.ToBytes();

            FStream.Write(data, 0, data.Length);

        }

        public override void Close()
        {
            FStream?.Close();
        }
    }
}
