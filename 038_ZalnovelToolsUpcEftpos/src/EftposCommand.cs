using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Zalnovel.Tools.Upc.Eftpos
{
    /// <summary>
    /// Класс описывает типизированную информацию запроса Eftpos
    /// </summary>
    [DataContract]
    public class EftposCommand : IProtocolCommand
    {
        /// <summary>
        /// Заголовок запроса
        /// </summary>
        [DataMember]
        public EftposHeader Header = new EftposHeader('0', '0', new TerminalId(), 0);

        /// <summary>
        /// Список параметров пакета
        /// </summary>
        [DataMember]
        public List<EftposParameter> Parameters = new List<EftposParameter>();

        /// <summary>
        /// Получить клон текущего запроса
        /// </summary>
        public virtual IProtocolCommand Copy()
        {
            var cmd = new EftposCommand();
            Copy(cmd);
            return cmd;
        }

        /// <summary>
        /// выдать параметры
        /// </summary>
        public IReadOnlyList<IProtocolParameter> ParametersEnumerable => Parameters;

        /// <summary>
        /// добавить пустой параметр, вернуть его же
        /// </summary>
        public virtual IProtocolParameter AddEmptyParameter()
        {
            var parm = new EftposParameter();
            Parameters.Add(parm);
            return parm;
        }

        /// <summary>
        /// удалить параметры по признаку
        /// </summary>
        public void RemoveParameters(Predicate<IProtocolParameter> match)
        {
            Parameters.RemoveAll(match);
        }

        /// <summary>
        /// Копировать текущие данные в выбранный запрос
        /// </summary>
        /// <param name="dest">Команда, в которую надо скопировать данные</param>
        protected virtual void Copy(EftposCommand dest)
        {
            // Header is copied as a new object with its own TerminalId, so editing the clone's
            // header leaves the source untouched.
            dest.Header = Header.Copy();
            foreach (var parameter in Parameters)
            {
                // Each parameter is copied through its own Copy, so the clone shares no parameter
                // objects with the source.
                dest.Parameters.Add((EftposParameter)parameter.Copy());
            }
        }

        /// <summary>
        /// Преобразовать команду в последовательность байтов
        /// </summary>
        /// <returns></returns>
        public virtual byte[] ToBytes()
        {
            // Вычисляем длину всех параметров
            Header.Length = 0;
            // Length counts only enabled parameters, the same ones written below, so the header
            // always matches the body it precedes.
            foreach (EftposParameter parameter in Parameters)
            {
                if (!parameter.Enabled)
                    continue;
                // Each addition is cast to short; a body longer than 32767 wraps to a negative
                // length.
                Header.Length += (short)parameter.Length;
            }

            // The header is serialized after Length is recomputed, so it must come after the loop
            // above; ToBytes therefore mutates Header as a side effect.
            var result = Header.ToBytes();
            var ms = new MemoryStream();
            ms.Write(result, 0, result.Length);

            // This loop must skip exactly the parameters the length loop skipped, or the header
            // length and the body disagree.
            foreach (EftposParameter parameter in Parameters)
            {
                if (!parameter.Enabled)
                    continue;
                var buf = parameter.ToBytes();
                ms.Write(buf, 0, buf.Length);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Преобразовать команду в строку
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // UTF-8 decoding of the raw packet; bytes that are not valid UTF-8 become replacement
            // characters, so this string is for display only.
            return Encoding.UTF8.GetString(ToBytes());
        }


        /// <summary>
        /// Установить терминал ID в команду
        /// </summary>
        /// <param name="terminalId">TerminalId</param>
        public void SetTerminalId(TerminalId terminalId)
        {
            Header.TerminalId = terminalId;
        }

        /// <summary>
        /// Получить шаблон для генерации документации при печати
        /// </summary>
        /// <returns></returns>
        /// <remarks>Заменяет TID и length на константы</remarks>
        public virtual string ToTemplateString()
        {
            var str = Encoding.UTF8.GetString(ToBytes());
            // Keeps the two class/code characters, replaces the ten terminal-id characters with a
            // placeholder and keeps the rest from index 12 (length field and body). Strings of 12
            // characters or fewer are returned unchanged.
            return str.Length > 12 ? str.Substring(0, 2) + "<TID>" + str.Substring(12, str.Length - 12) : str;
        }
    }
}
