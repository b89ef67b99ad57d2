/*
 * Holds a reply as one hex string with no separators and splits it into labelled pieces for the
 * log.
 */
using System.Collections.Generic;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Common.Log;

namespace Zalnovel.Tools.Upc.Bluepad
{
    public class BluepadResponse : BaseResponse
    {
        public string Response;

        public override string ToString()
        {
            return Response;
        }

        /// <summary>
        /// The string is sliced by the frame layout the transport reads: chars 0–1 are the start
        /// byte, 2–3 and 4–5 the next two bytes, 6–9 the two length bytes, and the rest the body.
        /// Replies shorter than 10 chars are logged whole.
        /// </summary>
        public override List<LogFormatRecord> LogString
        {
            get
            {
                if (Response.Length < 10)
                {
                    return new List<LogFormatRecord> { new LogFormatRecord(LogFormatTypes.Response, Response) };
                }

                return new List<LogFormatRecord> {
                    new LogFormatRecord(LogFormatTypes.Response, Response.Substring(0, 2)),
                    new LogFormatRecord(LogFormatTypes.Data, Response.Substring(2, 2)),
                    new LogFormatRecord(LogFormatTypes.Response, Response.Substring(4, 2)),
                    new LogFormatRecord(LogFormatTypes.Command, Response.Substring(6, 4)),
                    new LogFormatRecord(LogFormatTypes.Response, Response.Substring(10)),
                };
            }
        }
    }
}
