/*
 * Builds the payload for one outgoing command. ToBytes writes the three header strings as ASCII
 * (type, then source, then destination), followed by the bytes of each enabled parameter in list
 * order. The transport then wraps this payload in its frame. With the defaults "0", "00", "00" and
 * no parameters, the result is the five bytes "00000". ToTemplateString decodes those same bytes
 * as ASCII, and Copy and AddEmptyParameter keep copies and new parameters of the Zaltavex types.
 */
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Eftpos;

namespace Zalnovel.Tools.Upc.Zaltavex
{
    [DataContract]
    public class ZaltavexCommand : EftposCommand
    {
        [DataMember(IsRequired = false)]
        public string ZaltavexType = "0";

        [DataMember(IsRequired = false)]
        public string ZaltavexSource = "00";

        [DataMember(IsRequired = false)]
        public string ZaltavexDest = "00";

        private static void Write(Stream stream, byte[] buf)
        {
            stream.Write(buf, 0, buf.Length);
        }

        public override byte[] ToBytes()
        {
            var os = new MemoryStream();
            // The lengths of these strings are not checked, but the response side reads the header
            // back at the fixed widths 1, 2 and 2.
            Write(os, Encoding.ASCII.GetBytes(ZaltavexType));
            Write(os, Encoding.ASCII.GetBytes(ZaltavexSource));
            Write(os, Encoding.ASCII.GetBytes(ZaltavexDest));
            foreach (EftposParameter p in Parameters)
            {
                // A disabled parameter adds no bytes at all, not even its trailing separator.
                if (!p.Enabled) continue;
                byte[] val = p.ToBytes();
                os.Write(val, 0, val.Length);
            }

            return os.ToArray();
        }

        public override string ToTemplateString()
        {
            return Encoding.ASCII.GetString(ToBytes());
        }

        public override IProtocolCommand Copy()
        {
            var res = new ZaltavexCommand();
            Copy(res);
            res.ZaltavexType = ZaltavexType;
            res.ZaltavexSource = ZaltavexSource;
            res.ZaltavexDest = ZaltavexDest;
            return res;
        }
        
        public override IProtocolParameter AddEmptyParameter()
        {
            var res = new ZaltavexParameter();
            Parameters.Add(res);
            return res;
        }
    }
}
