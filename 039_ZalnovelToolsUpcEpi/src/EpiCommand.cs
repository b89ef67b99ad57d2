/*
 * Turns an Eftpos command into raw bytes: first the class byte, then the code byte, then the bytes
 * of each enabled parameter in list order. No STX/ETX framing is added here. ToTemplateString
 * shows the same bytes as ASCII text, Copy clones through the base class, and AddEmptyParameter
 * appends a new EpiParameter.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Eftpos;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Epi
{
  [DataContract]
  public class EpiCommand : EftposCommand
  {
    public override byte[] ToBytes()
    {
      MemoryStream stream = new MemoryStream();
      // Cmd Class
      stream.WriteByte(Convert.ToByte(Header.CmdClass));
      // Cmd Code
      stream.WriteByte(Convert.ToByte(Header.Code));
      foreach (EftposParameter parameter in Parameters)
      {
        // Disabled parameters are skipped entirely, so they add no bytes to the output.
        if (!parameter.Enabled) continue;
        byte[] param = parameter.ToBytes();
        stream.Write(param, 0, param.Length);
      };
      return stream.ToArray();
    }

    public override string ToTemplateString()
    {
      return Encoding.ASCII.GetString(this.ToBytes());
    }

    public override IProtocolCommand Copy()
    {
      EpiCommand result = new EpiCommand();
      base.Copy(result);
      return result;
    }

    public override IProtocolParameter AddEmptyParameter()
    {
      EpiParameter result = new EpiParameter();
      this.Parameters.Add(result);
      return result;
    }
  }
}
