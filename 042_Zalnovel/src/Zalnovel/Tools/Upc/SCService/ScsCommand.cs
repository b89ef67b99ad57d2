/*
 * Builds SC service request frames from a command byte, raw parameter bytes, hex-string parameters
 * edited in a list, and an optional length-prefixed APDU block. ToBytes calls BuildParameters to
 * join the payload. It then frames the payload as SOH, a two-byte big-endian length, the command,
 * the payload and a two-byte CRC. ToTemplateString shows that frame as spaced hex, and Copy
 * duplicates every part so editing a copy leaves the source alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.SCService
{
    [DataContract]
    public class ScsCommand : IProtocolCommand
    {
        [DataMember] public byte Command;

        [DataMember]
        private readonly List<ScsParameter> FParameters = new List<ScsParameter>();

        [DataMember] public byte[] Parameters = { };

        /// <summary>
        /// Параметр, содержащий полный блок для APDU команды
        /// </summary>
        [DataMember]
        public byte[] ApduParameters = { };

        public ScsCommand()
        {
        }

        public ScsCommand(byte cmd, byte[] prms)
        {
            Command = cmd;
            Parameters = prms;
        }

        #region Члены IProtocolCommand

        public void SetTerminalId(TerminalId terminalId)
        {

        }

        /// <summary>
        /// Строка ккоманды для шаблона для отображение в программе
        /// </summary>
        public string ToTemplateString()
        {
            var cmd = this.ToBytes();

            return BitConverter.ToString(cmd).Replace("-", " ");
        }

        public override string ToString()
        {
            return this.ToTemplateString();
        }

        /// <summary>
        /// Payload order is fixed: raw Parameters first, then list values, then the APDU block; the
        /// length and CRC in ToBytes cover exactly this output.
        /// </summary>
        private byte[] BuildParameters()
        {
            var stream = new MemoryStream();

            stream.Write(Parameters, 0, Parameters.Length);

            // The parameters edited in the list follow, each hex string as its bytes.
            foreach (var param in FParameters)
            {
                var bytes = Stuff.HexToArray(param.ParameterValue ?? "");
                stream.Write(bytes, 0, bytes.Length);
            }

            // An empty APDU block adds nothing, not even its length byte; a 3-byte block adds 03
            // followed by the three bytes.
            if (ApduParameters.Length > 0)
            {
                stream.WriteByte((byte)this.ApduParameters.Length);
                stream.Write(ApduParameters, 0, ApduParameters.Length);
            }

            return stream.ToArray();
        }

        public byte[] ToBytes()
        {
            var stream = new MemoryStream();

            var prms = this.BuildParameters();

            // The length counts the command byte plus payload but not SOH, the length bytes or the
            // CRC; for example Command 0x85 with Parameters {0x02} gives len 2 and frame 01 00 02
            // 85 02 followed by two CRC bytes.
            var len = prms.Length + 1;

            //SOH
            stream.WriteByte((byte)1);
            //Content length
            stream.WriteByte( (byte)((len >> 8) & 0xFF));
            stream.WriteByte( (byte)(len & 0xFF));

            //Команда
            stream.WriteByte(Command);

            stream.Write(prms, 0, prms.Length);

            // The CRC input is the command byte followed by the payload, the same bytes the length
            // counts.
            var data = new byte[len];

            data[0] = Command;
            for (var i = 0; i < prms.Length; i++)
                data[i+1] = prms[i];

            var crc = Crc(data);
            stream.Write(crc, 0, crc.Length);

            return stream.ToArray();
        }

        private static byte[] Crc(byte[] cmd)
        {
            var crc = Crc16.ComputeChecksum(cmd);

            // The 16-bit checksum is sent high byte first.
            return new[] { (byte)(crc >> 8), (byte)(crc & 0xFF) };
        }

        public IProtocolCommand Copy()
        {
            var newObj = new ScsCommand();
            newObj.Command = this.Command;
            // The arrays are cloned and each parameter is copied, so the copy shares no mutable
            // state with this command.
            newObj.Parameters = (byte[])this.Parameters.Clone();
            newObj.ApduParameters = (byte[])this.ApduParameters.Clone();
            foreach (var param in this.FParameters)
            {
                var newParam = param.Copy();
                newObj.FParameters.Add(newParam);
            }

            return newObj;
        }

        /// <summary>
        /// Для перечисления параметров, для отображения шаблонов команд в программе
        /// </summary>
        public IReadOnlyList<IProtocolParameter> ParametersEnumerable => this.FParameters;

        /// <summary>
        /// Добавить пустой параметр со значениями по умолчанию
        /// </summary>
        public IProtocolParameter AddEmptyParameter()
        {
            var result = new ScsParameter();
            this.FParameters.Add(result);
            return result;
        }

        /// <summary>
        /// Удалить параметры, для которых сработает предикат
        /// </summary>
        public void RemoveParameters(Predicate<IProtocolParameter> match)
        {
            this.FParameters.RemoveAll(match);
        }

        #endregion
    }
}
