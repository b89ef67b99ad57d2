/*
 * Serializes a command into the Unipayment EMV wire frame. The frame is one byte each for the
 * command class and code, then four ASCII hex digits giving the summed length of the enabled
 * parameters, then each enabled parameter's bytes in list order. Copying and adding parameters
 * keep the concrete types UemvCommand and UemvParameter.
 */
using System.IO;
using System.Text;
using System.Linq;
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Eftpos;

namespace Zalnovel.Tools.Upc.UniEmv
{
    [DataContract]
    public class UemvCommand : EftposCommand
    {
        #region Члены EftposCommand

        public override byte[] ToBytes()
        {
            MemoryStream mem = new MemoryStream();
            mem.WriteByte(System.Convert.ToByte(Header.CmdClass));
            mem.WriteByte(System.Convert.ToByte(Header.Code));
            // A disabled parameter counts toward neither the length nor the body. For example,
            // enabled lengths 10 and 16 sum to 26, written as "001A".
            string length = Parameters.Where(p => p.Enabled).Sum(p => p.Length).ToString("X4");
            byte[] bL = Encoding.ASCII.GetBytes(length);
            mem.Write(bL, 0, bL.Length);
            foreach (EftposParameter param in Parameters)
            {
                if (!param.Enabled) continue;
                byte[] bP = param.ToBytes();
                mem.Write(bP, 0, bP.Length);
            }
            byte[] bA = mem.ToArray();
            return bA;
        }

        public override string ToTemplateString()
        {
            var bCommand = ToBytes();
            // Under ASCII decoding, any frame byte above 127 becomes '?', so this string is a
            // readable view of the frame and not an exact copy.
            string res = Encoding.ASCII.GetString(bCommand);
            return res;
		}

        public override IProtocolCommand Copy()
        {
            UemvCommand cmd = new UemvCommand();
            Copy(cmd);
            return cmd;
        }

        public override IProtocolParameter AddEmptyParameter()
        {
            UemvParameter param = new UemvParameter();
            Parameters.Add(param);
            return param;
        }

        #endregion
    }
}
