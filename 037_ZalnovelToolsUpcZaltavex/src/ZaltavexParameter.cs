/*
 * Serializes one parameter as its Value in ASCII. When EscapeSymbol is set, it appends a single
 * byte 28, so "12" becomes three bytes.
 */
using System;
using Zalnovel.Tools.Upc.Common.Protocol;
using Zalnovel.Tools.Upc.Eftpos;
using System.Text;

namespace Zalnovel.Tools.Upc.Zaltavex
{
    public class ZaltavexParameter : EftposParameter
    {
        protected override CommonParameter CreateCopy()
        {
            return new ZaltavexParameter();
        }

        public override byte[] ToBytes()
        {
            byte[] res = Encoding.ASCII.GetBytes(Value);
            if (!EscapeSymbol) return res;
            Array.Resize(ref res, res.Length + 1);
            res[res.Length - 1] = 28;
            return res;
        }
    }
}
