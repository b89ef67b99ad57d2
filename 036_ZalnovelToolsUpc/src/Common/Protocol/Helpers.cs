/*
 * Length rules for parameters, and a helper that sets a command parameter by name.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Zalnovel.Tools.Upc.Common.Protocol
{
  [DataContract]
  public enum ParameterLengthType
  {
    [EnumMember]
    Any,
    [EnumMember]
    Fixed,
    [EnumMember]
    Max
  }

  public static class ProtocolExtensions
  {
    /// <summary>
    /// Returns true only when a parameter with that name did not exist and was added. Either way,
    /// the new value then goes through CorrectAfterInput, so it may be truncated or zero-padded.
    /// </summary>
    public static bool SetParameter(this IProtocolCommand command, string name, string val)
    {
      bool res = false;
      // Only the first parameter with that exact name is updated if several share it.
      var param = command.ParametersEnumerable.FirstOrDefault(p => p.ParameterName == name);
      if (param == null)
      {
        param = command.AddEmptyParameter();
        param.ParameterName = name;
        res = true;
      }
      param.ParameterValue = val;
      param.CorrectAfterInput();
      return res;
    }
  }
}
