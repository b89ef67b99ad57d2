/*
 * Base for protocol responses. Subclasses build the log records, and this class only stores a
 * settable broken flag.
 */
using System.Collections.Generic;
using Zalnovel.Tools.Upc.Common.Log;

namespace Zalnovel.Tools.Upc.Common.Protocol
{
  public abstract class BaseResponse : IProtocolResponse
  {
    /// <summary>
    /// Backing field for IsBroken; false until something sets it.
    /// </summary>
    private bool FBroken;

    protected BaseResponse()
    {
    }
    public abstract List<LogFormatRecord> LogString { get; }
    public bool IsBroken
    {
      get { return FBroken; }
      set { FBroken = value; }
    }
  }
}
