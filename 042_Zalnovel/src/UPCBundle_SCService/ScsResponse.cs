/*
 * Wraps the hex text of one received frame, returned by ToString and as a single Response log
 * record.
 */
using System.Collections.Generic;
using Zalnovel.Tools.Upc.Common.Log;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace UPCBundle_SCService
{
    public class ScsResponse : IProtocolResponse
    {
        public string Response;

        public override string ToString()
        {
            return Response;
        }

        #region Члены IProtocolResponse

        /// <summary>
        /// Сломан ли ответ
        /// </summary>
        public bool IsBroken { get; private set; }

        /// <summary>
        /// Each read builds a fresh one-item list, so callers changing it do not affect the
        /// response.
        /// </summary>
        public List<LogFormatRecord> LogString => new List<LogFormatRecord> { new LogFormatRecord(LogFormatTypes.Response, this.Response) };

        #endregion
    }
}
