/*
 * Drives the Zaltavex framing over a serial port from one background thread, which the constructor
 * starts. The thread reads with a 100 ms timeout and feeds each byte to the inherited state
 * machine. It sends a queued command only when a read times out, so output waits for the line to
 * go quiet. Callers queue commands with SendCommand and collect replies with ReadAnswer.
 */
using System;
using System.Threading;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using RJCP.IO.Ports;
using System.Collections.Concurrent;

namespace Zalnovel.Tools.Upc.Zaltavex
{
    class ZaltavexTransportRs232 : ZaltavexTransport
    {
        readonly SerialPortStream FPort;
        readonly Thread FPollThread;

        public ZaltavexTransportRs232(INotify notify)
            : base(notify)
        {
        }

        void PollThread()
        {
            while (true)
            {
                if (!FPort.IsOpen)
                    return;
                var inb = 0;
                try
                {
                    inb = FPort.ReadByte();
                }
                catch (TimeoutException)
                {
                    inb = -1;
                }
                catch (Exception)
                {
                    // An error while the port is still open ends the thread by rethrowing it. Once
                    // Close has shut the port, the thread simply returns.
                    if (FPort.IsOpen)
                        throw;
                    return;
                }

                if (inb >= 0)
                {
                    ReadPacketByByte(inb);
                }
                else
                {
                    if (!Commands.IsEmpty)
                    {
                        SendData();
                        // Pending is reported only when the transport enters the wait for ACK, not
                        // again for each further command sent while it is already waiting.
                        if (State != Modes.WaitAckResp)
                            Notify.ReportTransportState(TransportState.Pending);
                        State = Modes.WaitAckResp;
                    }
                }

            }
        }

        public ZaltavexTransportRs232(INotify n, SerialPortStream port)
            : base(n)
        {
            FPort = port;
            // The encoding and the response collection are set before the thread starts, because
            // the thread uses both as soon as bytes arrive.
            Cp1251 = System.Text.Encoding.GetEncoding(1251);
            port.ReadTimeout = 100;
            BlockingResponses = new BlockingCollection<IProtocolResponse>(Responses);
            FPollThread = new Thread(PollThread);
            FPollThread.Start();
        }

        /// <summary>
        /// Blocks until a full reply arrives, or until Close, which ends the wait with
        /// InvalidOperationException.
        /// </summary>
        public override IProtocolResponse ReadAnswer()
        {
            IProtocolResponse res = null;
            res = BlockingResponses.Take();
            return res;
        }
        public override void SendCommand(IProtocolCommand command)
        {
            Commands.Enqueue(command);
        }

        public override void Close()
        {
            // Closing the port makes the pending read fail, so the thread exits. CompleteAdding
            // comes after Join so that the thread can no longer add a response to a completed
            // collection.
            FPort.Close();
            FPollThread.Join();
            BlockingResponses.CompleteAdding();
        }

        protected override void WriteByte(int b)
        {
            FPort.WriteByte((byte)b);
        }

        protected override void Write(byte[] data)
        {
            FPort.Write(data, 0, data.Length);
        }
    }
}
