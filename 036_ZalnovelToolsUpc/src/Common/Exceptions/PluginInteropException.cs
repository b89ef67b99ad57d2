/*
 * Exception that carries only a message and adds nothing to the base Exception.
 */
using System;

namespace Zalnovel.Tools.Upc.Common.Exceptions
{
  public class PluginInteropException : Exception
  {
    public PluginInteropException(string message) : base(message)
    {
    }
  }
}
