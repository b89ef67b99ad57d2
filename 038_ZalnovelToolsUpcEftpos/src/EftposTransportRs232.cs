/*
 * Serves serial commands and responses from one background thread that reads the port byte by byte
 * and drives a handshake state machine held in FState. In idle, an incoming ENQ is answered with
 * ACK and a DLE-framed response is read, parsed into an EftposResponse and added to a blocking
 * collection that ReadAnswer takes from. SendCommand only queues; when a read times out with a
 * command pending, the thread sends ENQ, waits for ACK, writes the framed command and ends with
 * EOT on the second ACK. Close must stop the port before the thread can end.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Threading;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using RJCP.IO.Ports;

namespace Zalnovel.Tools.Upc.Eftpos
{
    /// <summary>
    /// Класс описывает транспорт между УПТС и EFTPOS по RS232
    /// </summary>
    public class EftposTransportRs232 : BaseTransport
    {
        /// <summary>
        /// Filled by SendCommand on any thread and drained by SendData on the poll thread, one
        /// command per completed ENQ/ACK handshake.
        /// </summary>
        private readonly ConcurrentQueue<IProtocolCommand> FCommands = new ConcurrentQueue<IProtocolCommand>();
        private readonly ConcurrentQueue<IProtocolResponse> FResponses = new ConcurrentQueue<IProtocolResponse>();
        /// <summary>
        /// Wraps FResponses, so Add on the poll thread and the blocking Take in ReadAnswer share
        /// that one queue.
        /// </summary>
        private readonly BlockingCollection<IProtocolResponse> FBlockingResponses;
        private readonly SerialPortStream FPort;
        private readonly Thread FPollThread;
        public EftposTransportRs232(INotify n, SerialPortStream port) : base(n)
        {
            FPort = port;
            // The 100 ms timeout is what makes the loop see an idle line: only a read timeout lets
            // it start sending a queued command.
            FPort.ReadTimeout = 100;
            FBlockingResponses = new BlockingCollection<IProtocolResponse>(FResponses);
            FPollThread = new Thread(PollThread);
            // The thread starts reading immediately, so the port must already be open, or the loop
            // ends on its first pass.
            FPollThread.Start();
        }

        
        /// <summary>
        /// Класс внутренних состояний rs232
        /// </summary>
        public enum Modes
        {
            /// <summary>
            /// Чтение подтверждения приёма
            /// </summary>
            ReadEnq,        

            /// <summary>
            /// Чтение данных
            /// </summary>
            ReadResp,       

            /// <summary>
            /// Приём подтверждения окончания работы
            /// </summary>
            ReadEot,        

            /// <summary>
            /// Передача подтверждения
            /// </summary>
            WaitFirstAck,   

            /// <summary>
            /// Передача подтверждения окончания работы
            /// </summary>
            WaitSecondAck,  
        }

        /// <summary>
        /// Внутреннее состояние транспорта
        /// </summary>
        private Modes FState = Modes.ReadEnq;

        private void PollThread()
        {
            while (true)
            {
                // Closing the port is the only exit besides a non-timeout read error; Close relies
                // on this for Join to return.
                if (!FPort.IsOpen)
                    break;

                var b = 0;
                try
                {
                    b = FPort.ReadByte();
                }
                catch (TimeoutException)
                {
                    b = -1;
                }
                catch (Exception)
                {
                    // timeout во время close
                    break;
                }

                try
                {
                    if (b >= 0)
                        ReadPacketByByte(b);
                    else if (!FCommands.IsEmpty)
                    {
                        // While no ACK arrives, ENQ is resent on every idle timeout; TcoStart is
                        // reported only on the first one because the state is already WaitFirstAck
                        // afterwards.
                        FPort.WriteByte(ENQ);
                        if (FState != Modes.WaitFirstAck)
                            Notify.ReportTransportState(TransportState.TcoStart);
                        FState = Modes.WaitFirstAck;
                    }
                }
                catch (Exception)
                {
                    // Any I/O error abandons the current exchange; the loop returns to waiting
                    // for ENQ and keeps serving queued commands.
                    FState = Modes.ReadEnq;
                }
            }
        }

        private void ReadPacketByByte(int b)
        {
            switch (FState)
            {
                // In idle any byte other than ENQ is dropped without a reply.
                case Modes.ReadEnq:
                    if (b == ENQ)
                    {
                        FPort.WriteByte(ACK);
                        FState = Modes.ReadResp;
                    }
                    break;
                case Modes.ReadResp:
                    // Right after the ACK to an ENQ the next byte must be DLE; anything else gets
                    // NAK and the exchange restarts.
                    if (b == DLE)
                    {
                        ReadResponse(); // after that 3 bytes are stripped
                        // These three bytes are discarded unchecked, and ACK goes out only once
                        // all three reads return.
                        FPort.ReadByte();
                        FPort.ReadByte();
                        FPort.ReadByte();
                        FPort.WriteByte(ACK);
                        FState = Modes.ReadEot;
                    }
                    else
                    {
                        FPort.WriteByte(NAK);
                        FState = Modes.ReadEnq;
                    }
                    break;
                // Whatever byte arrives here ends the incoming exchange.
                case Modes.ReadEot:
                    FState = Modes.ReadEnq;
                    break;

                // A non-ACK reply leaves the command in the queue, so it is offered again with ENQ
                // on the next idle timeout.
                case Modes.WaitFirstAck:
                    if (b == ACK)
                    {
                        SendData();
                        FState = Modes.WaitSecondAck;

                        Notify.ReportTransportState(TransportState.TcoRsDataSend);
                    }
                    else
                    {
                        FState = Modes.ReadEnq;
                    }
                    break;
                // The command has already been dequeued here, so a non-ACK reply still ends the
                // exchange and the command is not resent.
                case Modes.WaitSecondAck:
                    if (b == ACK)
                    {
                        FPort.WriteByte(EOT);
                    }
                    Notify.ReportTransportState(TransportState.TcoStop);
                        FState = Modes.ReadEnq;
                    break;
            }
        }

        /// <summary>
        /// Frame is DLE STX, command bytes, DLE ETX, checksum; the checksum XORs only the command
        /// bytes, e.g. 0x31 and 0x30 give 0x01. With an empty queue an empty frame with checksum 0
        /// is sent.
        /// </summary>
        private void SendData()
        {
            byte checksum = 0;

            FPort.WriteByte(DLE);
            FPort.WriteByte(STX);

            IProtocolCommand cmd = null;
            if (FCommands.TryDequeue(out cmd))
            {
                var buf = cmd.ToBytes();
                foreach (byte b in buf)
                {
                    checksum ^= b;
                }
                FPort.Write(buf,0,buf.Length);
            }
            
            FPort.WriteByte(DLE);
            FPort.WriteByte(ETX);
            FPort.WriteByte(checksum);
        }

        private void ReadResponse()
        {
            // Skips the byte that follows the DLE before the fixed 14-byte header.
            FPort.ReadByte();

            var buf = new byte[14];
            ReadExact(buf);

            var hdr = EftposHeader.Parse(buf);

            // For these codes the length has four hex digits: the header's two become the high
            // byte and two more the low byte, e.g. "01" and "2C" give 0x012C = 300.
            if (hdr.CmdClass == '5' && (hdr.Code == '7' || hdr.Code == '9'))
            {
                var buf1 = new byte[2];
                ReadExact(buf1);
                string sStr = Encoding.ASCII.GetString(buf1);
                short sLen = Int16.Parse(sStr, NumberStyles.AllowHexSpecifier);

                hdr.Length = (short)((hdr.Length << 8) | sLen);

            }

            // A high byte of 0x80 or more wraps the short negative, which is rejected here.
            if (hdr.Length < 0)
                throw new EftposException("Неправильная длина данных");

            var data = new byte[hdr.Length];
            ReadExact(data);

            var resp = EftposResponse.Parse(hdr, data);

            // After Close has completed the collection this Add throws, and the poll loop's catch
            // resets the state.
            FBlockingResponses.Add(resp);
        }

        private void ReadExact(byte[] buf)
        {
            var cursor = 0;
            while (cursor < buf.Length)
            {
                // Read may return fewer bytes than asked, so the loop advances the cursor until
                // the buffer is full.
                var rb = FPort.Read(buf, cursor, buf.Length - cursor);
                // A closed port gives no more bytes.
                if (rb <= 0 && !FPort.IsOpen)
                    throw new System.IO.EndOfStreamException();
                cursor += rb;
            }
        }

        /// <summary>
        /// Получить ответ eftpos
        /// </summary>
        /// <returns></returns>
        public override IProtocolResponse ReadAnswer()
        {
            IProtocolResponse resp = null;
            // Blocks until the poll thread queues a response; no timeout. After Close, a wait ends
            // with InvalidOperationException.
            resp =  FBlockingResponses.Take();
            return resp;
        }

        /// <summary>
        /// Отправить команду в eftpos
        /// </summary>
        /// <param name="command">Команда</param>
        public override void SendCommand(IProtocolCommand command)
        {
            // The command is only written later by the poll thread, after the next read timeout
            // and handshake.
            FCommands.Enqueue(command);
        }

        /// <summary>
        /// Отключается от транспорта
        /// </summary>
        public override void Close()
        {
            // Order matters: closing the port ends the poll loop, Join waits for it, and only then
            // is adding completed so no response is added afterwards.
            FPort.Close();
            FPollThread.Join();
            FBlockingResponses.CompleteAdding();
        }
    }
}
