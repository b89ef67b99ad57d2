/*
 * Runs the EPI protocol over a serial port, with a background thread that does all the port I/O.
 * SendCommand only queues a command. The poll thread sends one queued command when a read times
 * out, placing its bytes between STX and ETX. Incoming bytes drive a state machine that collects
 * the text between STX and ETX, answers each frame with ACK and passes it to ReadAnswer through a
 * blocking collection. Close stops the thread by closing the port and then completes the
 * collection.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using RJCP.IO.Ports;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Common.Log;
using Zalnovel.Tools.Upc.Common;

namespace Zalnovel.Tools.Upc.Epi
{
  class EpiTransportRs232 : BaseTransport
  {
    /// <summary>
    /// Receive states: waiting for STX, collecting a frame, and after a send, dropping the next
    /// byte before going back to ReadStx.
    /// </summary>
    enum Modes
    {
      ReadStx,
      ReadResp,
      WaitAck
    }
    readonly ConcurrentQueue<IProtocolCommand> FCommands = new ConcurrentQueue<IProtocolCommand>();
    readonly ConcurrentQueue<IProtocolResponse> FResponses = new ConcurrentQueue<IProtocolResponse>();
    readonly BlockingCollection<IProtocolResponse> FBlockingResponses;
    Modes FState = Modes.ReadStx;
    EpiResponse FCurResp;
    readonly Encoding FCp1251;
    readonly SerialPortStream FPort;
    readonly Thread FPollThread;

    void PollThread()
    {
      while (true)
      {
        // A closed port ends the thread; Close depends on this so that Join can return.
        if (!FPort.IsOpen) return;
        var c = 0;
        try { c = FPort.ReadByte(); }
        catch (TimeoutException) { c = -1; }
        catch (Exception)
        {
          if (!FPort.IsOpen) return;
          throw;
        }
        switch (c)
        {
          // A -1 from a timeout means the line is idle for 100 ms, so at most one queued command
          // is sent.
          case -1:
            if (!FCommands.IsEmpty)
            {
              SendData();
              FState = Modes.WaitAck;
            }
            break;
          default:
            ReadPacketByByte(c);
            break;
        }
      }
    }

    private void ReadPacketByByte(int c)
    {
      switch (FState)
      {
        case Modes.ReadStx:
          if (c == STX)
          {
            FState = Modes.ReadResp;
            FCurResp = new EpiResponse();
          }
          break;
        case Modes.ReadResp:
          if (c == ETX)
          {
            FPort.WriteByte(ACK);
            FBlockingResponses.Add(FCurResp);
            FCurResp = null;
            FState = Modes.ReadStx;
          }
          else FCurResp.Response += FCp1251.GetString(new byte[] { (byte)c });
          break;
        case Modes.WaitAck:
          FState = EpiTransportRs232.Modes.ReadStx;
          break;
      }
    }

    private void SendData()
    {
      FPort.WriteByte(STX);
      IProtocolCommand cmd = null;
      if (FCommands.TryDequeue(out cmd))
      {
        byte[] bytes = cmd.ToBytes();
        FPort.Write(bytes, 0, bytes.Length);
      }
      FPort.WriteByte(ETX);
    }

    public EpiTransportRs232(INotify n, SerialPortStream port)
      : base(n)
    {
      FPort = port;
      FCp1251 = Encoding.GetEncoding(1251);
      port.ReadTimeout = 100;
      FBlockingResponses = new BlockingCollection<IProtocolResponse>(FResponses);
      FPollThread = new Thread(PollThread);
      FPollThread.Start();
    }

    public override IProtocolResponse ReadAnswer()
    {
      IProtocolResponse result = null;
      // Blocks until the poll thread delivers a frame; frames come out in arrival order. After
      // Close, a wait ends with InvalidOperationException.
      result = FBlockingResponses.Take();
      return result;
    }

    public override void SendCommand(IProtocolCommand command)
    {
      FCommands.Enqueue(command);
    }

    public override void Close()
    {
      FPort.Close();
      FPollThread.Join();
      FBlockingResponses.CompleteAdding();
    }
  }
}
