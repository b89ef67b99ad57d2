using System;
using System.Runtime.Serialization;
using System.Text;
using Zalnovel.Tools.Upc.Common;

namespace Zalnovel.Tools.Upc.Eftpos
{
    /// <summary>
    /// Класс описывает заголовок запроса/ответа Eftpos
    /// </summary>
    [DataContract(Name = "Header", Namespace = "http://www.eldavel.ru")]
    public class EftposHeader
    {
        /// <summary>
        /// Класс команды (control class)
        /// </summary>
        [DataMember]
        public char CmdClass;
        /// <summary>
        /// Код команды (command code)
        /// </summary>
        [DataMember]
        public char Code;
        /// <summary>
        /// Идентификатор терминала агента
        /// </summary>
        [DataMember]
        public TerminalId TerminalId;
        /// <summary>
        /// Длина блока данных
        /// </summary>
        [DataMember]
        public short Length;

        /// <summary>
        /// Конструктор
        /// </summary>
        public EftposHeader()
        {
            CmdClass = '0';
            Code = '0';
            TerminalId = new TerminalId();
        }

        public EftposHeader(char cmdclass, char code, TerminalId terminalId, short length)
        {
            CmdClass = cmdclass;
            Code = code;
            TerminalId = terminalId;
            Length = length;
        }

        /// <summary>
        /// Создать копию с теми же значениями полей
        /// </summary>
        /// <returns></returns>
        public EftposHeader Copy()
        {
            // The terminal id is rebuilt from its string form so the copy does not share the
            // TerminalId instance.
            return new EftposHeader(CmdClass, Code, new TerminalId(TerminalId.ToString()), Length);
        }

        /// <summary>
        ///     Разбор ответа Eftpos
        /// </summary>
        /// <param name="data">Данные</param>
        /// <returns>Объект типа eftposHeader</returns>
        /// <remarks>Класс фиксированного размера (14 байт)</remarks>
        public static EftposHeader Parse(byte[] data)
        {
            // Only the first 14 bytes are read; longer arrays are accepted and the rest is
            // ignored.
            if (data.Length < 14)
                throw new EftposException("Неправильная длина заголовка");

            // Конвертируем длину данных в строку
            var lens = Encoding.ASCII.GetString(data, 12, 2);
            // Layout: byte 0 class, byte 1 code, bytes 2..11 terminal id, bytes 12..13 length as
            // two hex ASCII digits, e.g. "1F" gives 31.
            var hdr = new EftposHeader(Convert.ToChar(data[0]), Convert.ToChar(data[1]), new TerminalId(data, 2),
                           short.Parse(lens, System.Globalization.NumberStyles.AllowHexSpecifier));
            return hdr;
        }

        /// <summary>
        /// Конвертирует заголовок в последовательность байтов
        /// </summary>
        /// <returns>Массив байт</returns>
        public byte[] ToBytes()
        {
            byte[] result;
            // Class '5' with code '7' or '9' uses a 16-byte header with a four-hex-digit length;
            // the readers expect the extra two digits for these same codes.
            if(CmdClass=='5'&&(Code=='7'||Code=='9'))
            {
                result = new byte[16];
                // Example: Length 300 formats as "12C" and is padded to "012C".
                string lengthStr = $"{Length:X2}".PadLeft(4, '0');
                byte[] length = Encoding.ASCII.GetBytes(lengthStr);                
                result[12] = length[0];
                result[13] = length[1];                                
                result[14] = length[2];
                result[15] = length[3];
            }
            else
            {
                result = new byte[14];
                // Two hex digits hold at most 255.
                if (Length > 255)
                    throw new EftposException("Неправильная длина данных");
                var len = Encoding.ASCII.GetBytes($"{Length:X2}");
                result[12] = len[0];
                result[13] = len[1];
            }

            

            result[0] = Convert.ToByte(CmdClass);
            result[1] = Convert.ToByte(Code);
            // Exactly ten bytes of terminal id are copied into offsets 2..11.
            Array.Copy(TerminalId.ToBytes(), 0, result, 2, 10);

            return result;
        }
    }
}
