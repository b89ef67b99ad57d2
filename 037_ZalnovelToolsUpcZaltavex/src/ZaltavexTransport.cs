/*
 * Runs the serial framing in both directions, one byte at a time, on whichever thread the subclass
 * drives it from. ReadPacketByByte is a state machine kept in State. It collects STX, a number,
 * text, ETX and two checksum bytes into a ZaltavexResponse, queues the result and answers with ACK
 * and the number. After a send, it expects ACK and a number from the peer instead. The subclass
 * provides the raw writes and must set Cp1251 and BlockingResponses before any byte arrives.
 */
using System.IO;
using System.Text;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using System.Collections.Concurrent;

namespace Zalnovel.Tools.Upc.Zaltavex
{
    public abstract class ZaltavexTransport : BaseTransport
    {
        protected enum Modes
        {
            ReadStx,
            WaitNum,
            WaitEtx,
            WaitCrc1,
            WaitCrc2,
            WaitAckResp,
            WaitNumResp
        }
        protected BlockingCollection<IProtocolResponse> BlockingResponses;
        protected ZaltavexResponse CurResp;
        protected MemoryStream MemStream;
        protected Encoding Cp1251;
        protected readonly ConcurrentQueue<IProtocolCommand> Commands = new ConcurrentQueue<IProtocolCommand>();
        protected readonly ConcurrentQueue<IProtocolResponse> Responses = new ConcurrentQueue<IProtocolResponse>();
        protected Modes State = Modes.ReadStx;
        /// <summary>
        /// Sequence number for the next frame. The first frame carries 255, then 32, 33 and so on
        /// up to 254, after which it wraps back to 32.
        /// </summary>
        private int FLastNum = 255;

        protected ZaltavexTransport(INotify notify)
            : base(notify)
        {
        }
        protected void ReadPacketByByte(int c)
        {
            switch (State)
            {
                case Modes.ReadStx:
                    if (c == STX)
                    {
                        CurResp = new ZaltavexResponse();
                        MemStream = new MemoryStream();
                        State = Modes.WaitNum;
                        Notify.WriteLog("Got STX");
                    }
                    break;
                case Modes.WaitNum:
                    CurResp.Num = (byte)c;
                    State = Modes.WaitEtx;
                    Notify.WriteLog(string.Format("Got NUM: {0}", c));
                    break;
                case Modes.WaitEtx:
                    // Every byte before ETX counts as payload, so the text itself cannot contain
                    // the ETX value.
                    if (c == ETX)
                    {
                        State = Modes.WaitCrc1;
                        CurResp.SetResponse(Cp1251.GetString(MemStream.ToArray()));
                        Notify.WriteLog("Got ETX");
                    }
                    else
                    {
                        MemStream.WriteByte((byte)c);
                    }
                    break;
                case Modes.WaitCrc1:
                    CurResp.Crc1 = (byte)c;
                    State = Modes.WaitCrc2;
                    break;
                case Modes.WaitCrc2:
                    CurResp.Crc2 = (byte)c;
                    // The response is queued before the ACK is written, so a reader blocked on the
                    // collection can wake as soon as the frame is complete.
                    BlockingResponses.Add(CurResp);
                    WriteByte(ACK);
                    WriteByte(CurResp.Num);

                    Notify.WriteLog(string.Format("Завершено чтение ответа, посылаем ACK NUM ({0})", CurResp.Num));
                    CurResp = null;
                    State = Modes.ReadStx;
                    break;
                case Modes.WaitAckResp:
                    // Any byte other than ACK, even an STX, is dropped here and the transport is
                    // reported as Idle.
                    if (c != ACK)
                    {
                        State = Modes.ReadStx;
                        Notify.WriteLog("ACK Expected");
                        Notify.ReportTransportState(TransportState.Idle);
                    }
                    else
                        State = Modes.WaitNumResp;
                    break;
                case Modes.WaitNumResp:
                    // This byte is consumed without being compared to the number that was sent.
                    Notify.WriteLog("Acknowledged by remote peer");
                    Notify.ReportTransportState(TransportState.Success);
                    State = Modes.ReadStx;
                    break;
            }
        }
        protected void SendData()
        {
            IProtocolCommand curcom = null;
            if (!Commands.TryDequeue(out curcom))
                return;
            var os = new MemoryStream();
            // The frame is STX, then the number, payload and ETX, then a CRC over those bytes (not
            // including STX), written low byte first.
            os.WriteByte((byte)FLastNum);
            byte[] dat = curcom.ToBytes();
            os.Write(dat, 0, dat.Length);
            os.WriteByte(ETX);
            dat = os.ToArray();
            var crc = Crc16.ComputeChecksum(dat);
            WriteByte(STX);
            Write(dat);
            WriteByte((byte)(crc & 0xFF));
            WriteByte((byte)(crc >> 8));
            FLastNum++;
            if (FLastNum >= 255) FLastNum = 32;
        }
        protected abstract void WriteByte(int b);
        protected abstract void Write(byte[] data);
    }
}
