/*
 * Carries Unipayment EMV frames over an already opened TCP network stream. Commands go out as
 * their raw bytes in a single write. Answers are read as a six-byte ASCII header followed by a
 * body whose length the header gives in hex.
 */
using System;
using System.Net.Sockets;

using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using System.Text;
using System.Globalization;

namespace Zalnovel.Tools.Upc.UniEmv
{
    public class UemvTransportTcp : BaseTransport
    {
        private readonly NetworkStream FStream;
		
		public UemvTransportTcp (INotify notify, NetworkStream stream): base(notify)
		{
            FStream = stream;
        }

		#region BaseTransport implementation
		
		public override IProtocolResponse ReadAnswer ()
		{
            UemvResponse resp = new UemvResponse();
            byte[] bHeader = new byte[6];
            
            ReadExact(FStream, bHeader);
            resp.Response = Encoding.ASCII.GetString(bHeader);

            // The four characters after the first two hold the body length in hex: a header ending
            // in "0010" reads 16 more bytes, and non-hex text raises a FormatException.
            int length = int.Parse(resp.Response.Substring(2), NumberStyles.HexNumber);
            byte[] bResp = new Byte[length];
            ReadExact(FStream, bResp);
            resp.Response += Encoding.ASCII.GetString(bResp);
            
            return resp;
		}
		
		public override void SendCommand (IProtocolCommand command)
		{
            byte[] bCommand = command.ToBytes();
            FStream.Write(bCommand, 0, bCommand.Length);
		}

		#endregion

		#region BaseTransport overrides

		public override void Close ()
		{
			FStream?.Close();
		}

        #endregion
	}
}
