/*
 * Shared base for protocol transports. It defines the control bytes that subclasses use for
 * framing and keeps the notification sink. It also wraps the abstract synchronous read and send in
 * thread-pool tasks to meet the async interface.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Zalnovel.Tools.Upc.Common.Protocol
{
  public abstract class BaseTransport : IProtocolTransport
  {
    protected readonly Byte SOH = 0x01;
    protected readonly Byte STX = 0x02;
    protected readonly Byte ETX = 0x03;
    protected readonly Byte EOT = 0x04;
    protected readonly Byte ENQ = 0x05;
    protected readonly Byte ACK = 0x06;
    protected readonly Byte NAK = 0x15;
    protected readonly Byte DLE = 0x10;
    protected readonly Byte ESC = 0x1B;

    protected INotify Notify;

    protected BaseTransport(INotify notify)
    {
      Notify = notify;
    }

    /// <summary>
    /// The read runs on the thread pool with no cancellation token, so a blocked ReadAnswer cannot
    /// be cancelled through this call.
    /// </summary>
    public Task<IProtocolResponse> ReadAnswerAsync()
    {
      return Task.Run(() => ReadAnswer());
    }

    public Task SendCommandAsync(IProtocolCommand command, CancellationToken token)
    {
      // The token only stops the task from starting if it is already cancelled; SendCommand itself
      // never sees the token.
      return Task.Run(() => SendCommand(command), token);
    }

    /// <summary>
    /// Stream.Read may return fewer bytes than asked for, so this loops until buf is full. For
    /// example, a 10-byte buffer may fill as 6 bytes then 4. A read of 0 means the stream ended
    /// before the buffer filled, and this throws EndOfStreamException. An empty buffer returns at
    /// once.
    /// </summary>
    protected static void ReadExact(Stream stream, byte[] buf)
    {
      int offset = 0;
      while (offset < buf.Length)
      {
        int read = stream.Read(buf, offset, buf.Length - offset);
        if (read <= 0)
          throw new EndOfStreamException();
        offset += read;
      }
    }

    public abstract IProtocolResponse ReadAnswer();

    public abstract void SendCommand(IProtocolCommand command);

    public abstract void Close();
  }
}
