/*
 * Holds one received EPI frame as text; ToString returns that text, and LogString wraps it as a
 * single Data log record.
 */
using System.Collections.Generic;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Common.Log;

namespace Zalnovel.Tools.Upc.Epi
{
  public class EpiResponse : BaseResponse
  {
    public string Response;

    public override string ToString()
    {
      return Response;
    }

	public override List<LogFormatRecord> LogString
	{
	  get { return new List<LogFormatRecord>() { new LogFormatRecord(LogFormatTypes.Data, Response) }; }
	}
  }
}
