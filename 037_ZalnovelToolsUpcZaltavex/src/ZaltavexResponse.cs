/*
 * Holds one received frame. The transport sets Num and the two checksum bytes as they arrive, and
 * calls SetResponse with the decoded text found between the frame markers. SetResponse cuts that
 * text at fixed widths into a one-character type, a two-character source, a two-character
 * destination and the remainder. ToString joins these back together, and LogString returns the
 * same four parts for the log.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common.Log;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Zaltavex
{
    [DataContract(IsReference = true)]
    public class ZaltavexResponse : BaseResponse
    {
        public byte Num = 0;
        public byte Crc1 = 0;
        public byte Crc2 = 0;
        public string ZaltavexType;
        public string ZaltavexSource;
        public string ZaltavexDest;
        public string Rest;

        public void SetResponse(string resp)
        {
            ZaltavexType = Rest = ZaltavexSource = ZaltavexDest = "";
            // Each field is filled only if the text is long enough. For example, "10102OK" gives
            // "1", "01", "02" and "OK", while "101" leaves the destination and Rest empty.
            if(resp.Length >= 1)
                ZaltavexType = resp.Substring(0, 1);
            if (resp.Length >= 3)
                ZaltavexSource = resp.Substring(1, 2);
            if (resp.Length >= 5)
                ZaltavexDest = resp.Substring(3, 2);
            if (resp.Length > 5)
                Rest = resp.Substring(5, resp.Length - 5);
        }

        public override string ToString()
        {
            return string.Format("{0}{1}{2}{3}", ZaltavexType, ZaltavexSource, ZaltavexDest, Rest);
        }
        public override List<LogFormatRecord> LogString
        {
            get
            {
                return new List<LogFormatRecord>
                {
                    new LogFormatRecord(LogFormatTypes.ResponseHeader, ZaltavexType),
                    new LogFormatRecord(LogFormatTypes.ZaltavexSource, ZaltavexSource),
                    new LogFormatRecord(LogFormatTypes.ZaltavexDest, ZaltavexDest),
                    new LogFormatRecord(LogFormatTypes.ResponseParameters, Rest)
                };
            }
        }
    }
}
