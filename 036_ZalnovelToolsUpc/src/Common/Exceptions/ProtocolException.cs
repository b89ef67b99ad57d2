/*
 * Internal exception that carries only a message; TerminalId throws it when there are too few
 * input bytes.
 */
using System;

namespace Zalnovel.Tools.Upc.Common.Exceptions
{
  internal class ProtocolException : Exception
  {
    public ProtocolException(string message)
        : base(message)
    {
    }
  }
}
