/*
 * Serializable terminal identifier kept as a 10-character ASCII string. Only FData is serialized.
 */
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common.Exceptions;

namespace Zalnovel.Tools.Upc.Common
{
  [DataContract(Name="TerminalID", Namespace="http://www.eldavel.ru")]
  public class TerminalId
  {
    [DataMember]
    private string FData;
    public TerminalId()
    {
      FData = "0000000000";
    }
    
    /// <summary>
    /// Longer input keeps its first 10 characters; shorter input is left-padded with zeros, so
    /// "123" becomes "0000000123".
    /// </summary>
    public TerminalId(string str)
    {
      FData = str.Length > 10 ? str.Substring(0,10) : str.PadLeft(10, '0');
    }
    
    /// <summary>
    /// Reads exactly 10 bytes starting at offset, and throws ProtocolException if the array is too
    /// short.
    /// </summary>
    public TerminalId(byte[] input, int offset)
    {
      if (input.Length < offset + 10)
        throw new ProtocolException("Неправильная длина terminal ID");
      
      FData = System.Text.Encoding.ASCII.GetString(input, offset, 10);
    }

    public byte[] ToBytes()
    {
      // Pads the stored value to 10 digits before encoding.
      FData = FData.PadLeft(10, '0');
      return System.Text.Encoding.ASCII.GetBytes(FData);
    }

    public override string ToString()
    {
      return FData;
    }
  }
}
