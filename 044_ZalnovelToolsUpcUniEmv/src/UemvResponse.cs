/*
 * Holds a received frame as one ASCII string with header and body together. It returns that string
 * unchanged from ToString, and also as the single Code record in the log output.
 */
using System.Collections.Generic;
using Zalnovel.Tools.Upc.Common.Log;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.UniEmv
{
    public class UemvResponse : BaseResponse
    {
        public string Response;

        public override string ToString()
        {
            return Response;
        }

        #region IProtocolResponse Members

        public override List<LogFormatRecord> LogString
        {
            get
            {
                return new List<LogFormatRecord>()
	            {
	                new LogFormatRecord(LogFormatTypes.Code, Response)
	            };
            }
        }

        #endregion
    }
}
