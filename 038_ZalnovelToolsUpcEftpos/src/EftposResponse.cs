using System.Collections.Generic;
using Zalnovel.Tools.Upc.Common.Log;
using Zalnovel.Tools.Upc.Common.Protocol;
using System.Text;

namespace Zalnovel.Tools.Upc.Eftpos
{
    /// <summary>
    /// Класс описывает типизированную информацию ответа eftpos
    /// </summary> 
    public class EftposResponse : BaseResponse
    {
        /// <summary>
        /// Заголовок ответа eftpos
        /// </summary>
        public EftposHeader Header;
        /// <summary>
        /// Строка с данными
        /// </summary>
        public string Data;

        /// <summary>
        /// Создание объекта ответа, разборка из массива байт ответа
        /// </summary>
        /// <param name="hdr">Заголовок ответа от еффтпос</param>
        /// <param name="data">Данные ответа</param>
        /// <returns>объект для получения информации в удобном виде</returns>
        public static EftposResponse Parse(EftposHeader hdr, byte[] data)
        {
            var resp = new EftposResponse();
            resp.Header = hdr;
            // The body is decoded as Windows-1251 (Cyrillic), unlike the ASCII header.
            resp.Data = Encoding.GetEncoding(1251).GetString(data);
            return resp;
        }

        /// <summary>
        /// Преобразует ответ в строку
        /// </summary>
        /// <returns>ответ в строковом виде</returns>
        public override string ToString()
        {
            // Header is re-serialized from its fields, not the received bytes; for 16-byte headers
            // the length text is four digits.
            return Encoding.ASCII.GetString(Header.ToBytes()) + Data;
        }

        public override List<LogFormatRecord> LogString
        {
            get
            {
                var prompt = new List<LogFormatRecord>();

                var str = Encoding.ASCII.GetString(Header.ToBytes());
                // The split below assumes the 14-byte layout: class, code, ten-character terminal
                // id, two length digits.
                if (str.Length >= 14)
                {
                    prompt.Add(new LogFormatRecord(LogFormatTypes.Response, str.Substring(0, 1)));
                    prompt.Add(new LogFormatRecord(LogFormatTypes.Function, str.Substring(1, 1)));
                    prompt.Add(new LogFormatRecord(LogFormatTypes.Default, str.Substring(2, 10)));
                    // These two characters are the length field, though they are logged with the
                    // Crc style.
                    prompt.Add(new LogFormatRecord(LogFormatTypes.Crc, str.Substring(12, 2)));
                    prompt.Add(new LogFormatRecord(LogFormatTypes.Default, " "));
                }
                else
                {
                    prompt.Add(new LogFormatRecord(LogFormatTypes.Default, str));
                }

                prompt.Add(new LogFormatRecord(LogFormatTypes.Default, Data));

                return prompt;
            }
        }
    }
}
