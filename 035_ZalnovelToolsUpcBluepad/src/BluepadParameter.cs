/*
 * Turns a parameter's hex-string Value into bytes, appending a 0x1B byte when EscapeSymbol is set,
 * and supplies a fresh BluepadParameter when the base class makes a copy.
 */
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using System;

namespace Zalnovel.Tools.Upc.Bluepad
{
    public class BluepadParameter : CommonParameter
    {
        protected override CommonParameter CreateCopy()
        {
            return new BluepadParameter();
        }

        public override byte[] ToBytes()
        {
            var result = Stuff.HexToArray(Value);
            if (!EscapeSymbol)
                return result;

            // For example, Value "AA" with EscapeSymbol set gives AA 1B.
            Array.Resize(ref result, result.Length + 1);
            result[result.Length - 1] = 0x1B; // esq
            return result;
        }
    }
}
