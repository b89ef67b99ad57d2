/*
 * Builds the byte frame for one Bluepad command: a 0x3E start byte, the Class byte, three bytes
 * whose last two hold the parameter length, the bytes of each enabled parameter in list order, and
 * a one-byte XOR checksum. The parameter list is edited through AddEmptyParameter and
 * RemoveParameters, and Copy duplicates it parameter by parameter. The Code byte is copied but is
 * not written into the frame.
 */
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Zalnovel.Tools.Upc.Bluepad
{
    public class BluepadCommand : IProtocolCommand
    {
        [DataMember]
        public List<BluepadParameter> Parameters = new List<BluepadParameter>();
        [DataMember]
        public byte Class;
        [DataMember]
        public byte Code;

        /// <summary>
        /// Has no effect, since the frame carries no terminal id.
        /// </summary>
        public void SetTerminalId(TerminalId terminalId)
        {
        }

        /// <summary>
        /// Gives the frame as spaced hex pairs, for example "3E 01 00 00 01 AA 94".
        /// </summary>
        public string ToTemplateString()
        {
            var b = ToBytes();
            return BitConverter.ToString(b).Replace("-", " ");
        }

        public override string ToString()
        {
            return ToTemplateString();
        }

        /// <summary>
        /// Example: Class 0x01 with one enabled parameter AA gives checksum 0x01^0x3E=0x3F,
        /// ^0xAA=0x95, ^0x00 (hi) ^0x01 (lo)=0x94, so the frame is 3E 01 00 00 01 AA 94.
        /// </summary>
        public byte[] ToBytes()
        {
            var result = new MemoryStream();
            result.WriteByte(0x3E);
            result.WriteByte(Class);
            result.WriteByte(00);
            result.WriteByte(00);
            // These three bytes are placeholders; the length is patched into the last two once the
            // parameters are counted, and the zero byte leaves the checksum unchanged.
            result.WriteByte(00); // length

            // checksum
            var checksum = (byte)(Class ^ 0x3E);

            // collect params
            int paramsLength = 0;

            foreach (var param in Parameters)
            {
                // Disabled parameters add nothing to the length or the checksum.
                if (!param.Enabled)
                    continue;

                var subparam = param.ToBytes();
                paramsLength += subparam.Length;
                result.Write(subparam, 0, subparam.Length);
                foreach (var b in subparam)
                    checksum ^= b;
            }

            // The length is stored big-endian, and only its low 16 bits are kept.
            var hi = (byte)(paramsLength >> 8);
            var lo = (byte)paramsLength;
            checksum ^= hi;
            checksum ^= lo;

            result.WriteByte(checksum);

            var arr = result.ToArray();
            arr[3] = hi;
            arr[4] = lo;

            return arr;
        }

        /// <summary>
        /// Each parameter is copied through its own Copy, so editing the copy leaves this command's
        /// parameters unchanged.
        /// </summary>
        public IProtocolCommand Copy()
        {
            var obj = new BluepadCommand();
            obj.Class = Class;
            obj.Code = Code;
            foreach (var param in Parameters)
            {
                obj.Parameters.Add((BluepadParameter)param.Copy());
            }
            return obj;
        }

        public IReadOnlyList<IProtocolParameter> ParametersEnumerable => Parameters;

        public IProtocolParameter AddEmptyParameter()
        {
            var param = new BluepadParameter();
            Parameters.Add(param);
            return param;
        }

        public void RemoveParameters(Predicate<IProtocolParameter> match)
        {
            Parameters.RemoveAll(match);
        }
    }
}
