/*
 * Runs the EPI protocol over a TCP stream, synchronously on the caller's thread. SendCommand
 * writes the command bytes without STX/ETX framing. ReadAnswer reads one byte at a time as ASCII
 * until it gets ETX, then replies with ACK.
 */
using System.Text;
using Zalnovel.Tools.Upc.Common.Protocol;
using System.Net.Sockets;
using Zalnovel.Tools.Upc.Common.Log;
using Zalnovel.Tools.Upc.Common;

namespace Zalnovel.Tools.Upc.Epi
{
  public class EpiTransportTcp : BaseTransport
  {
    private readonly NetworkStream FStream;

    public EpiTransportTcp(INotify notify, NetworkStream stream)
      : base(notify)
    {
      FStream = stream;
    }

    public override IProtocolResponse ReadAnswer()
    {
      EpiResponse result = new EpiResponse() { Response = "" };
      // Читаем до ETX
      byte[] buffer = { 0 };
      while (buffer[0] != ETX)
      {
        int size = FStream.Read(buffer, 0, buffer.Length);
        // A closed connection returns 0 and raises EndOfStreamException instead of looping
        // forever; the ETX byte itself stays in Response.
        if (size <= 0) throw new System.IO.EndOfStreamException();
        if (size > 0) result.Response += Encoding.ASCII.GetString(buffer);
      }
      // Пишем ACK
      buffer[0] = ACK;
      FStream.Write(buffer, 0, buffer.Length);
      return result;
    }

    public override void SendCommand(IProtocolCommand command)
    {
      byte[] data = command.ToBytes();
      FStream.Write(data, 0, data.Length);
    }

    public override void Close()
    {
      if (FStream != null) FStream.Close();
    }
  }
}
