/*
 * Kinds of field that a LogFormatRecord can tag in a log line.
 */
namespace Zalnovel.Tools.Upc.Common.Log
{
  public enum LogFormatTypes
  {
    Class,
    Code,
    Length,
    Text,
    Response,
    Data,
    Command,
    ResponseHeader,
    ZaltavexSource,
    ZaltavexDest,
    ResponseParameters,
    Function,
    Default,
    Crc
  }
}
