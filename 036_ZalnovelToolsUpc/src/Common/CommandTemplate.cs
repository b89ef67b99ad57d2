using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Common
{
  /// <summary>
  /// A stored command under the name the user gave it.
  /// </summary>
  [DataContract]
  public class CommandTemplate
  {
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public IProtocolCommand Command { get; set; }
  }
}
