/*
 * Pairs a piece of log text with the kind of field it represents.
 */
namespace Zalnovel.Tools.Upc.Common.Log
{
  public class LogFormatRecord
  {
    public LogFormatTypes FormatType;
    public string Text;

    public LogFormatRecord(LogFormatTypes formatType, string text)
    {
      FormatType = formatType;
      Text = text;
    }
  }
}
