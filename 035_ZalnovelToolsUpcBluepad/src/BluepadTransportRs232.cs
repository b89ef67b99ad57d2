/*
 * Writes command frames to a serial stream and reads each reply as a 5-byte header, a body whose
 * length the header gives, and one trailing byte.
 */
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using RJCP.IO.Ports;
using System;

namespace Zalnovel.Tools.Upc.Bluepad
{
    class BluepadTransportRs232 : BaseTransport
    {
        readonly SerialPortStream FStream;

        public BluepadTransportRs232(INotify notifications, SerialPortStream stream) : base(notifications)
        {
            FStream = stream;
        }

        public override IProtocolResponse ReadAnswer()
        {
            // allocate container to write answer
            byte[] answer = new byte[5];
            ReadExact(FStream, answer);

            // Bytes 3 and 4 are a big-endian length, e.g. 00 02 gives a 2-byte body.
            int len = (answer[3] << 8) + answer[4];

            byte[] body = new byte[len];
            ReadExact(FStream, body);

            // The trailing byte, in the place of the checksum in sent frames, is read and dropped
            // without checking.
            FStream.ReadByte();

            // The hex omits the trailing byte, so BluepadResponse sees only the header and the
            // body.
            return new BluepadResponse { Response = (BitConverter.ToString(answer) + BitConverter.ToString(body)).Replace("-","") };
        }

        public override void SendCommand(IProtocolCommand command)
        {
            var bytes = command.ToBytes();
            FStream.Write(bytes, 0, bytes.Length);
        }

        public override void Close()
        {
            FStream.Close();
        }
    }
}
