using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.SCService
{
    /// <summary>
    /// This is an editable, serializable template parameter whose value is held as a hex string.
    /// </summary>
    public class ScsParameter : IProtocolParameter
    {
        /// <summary>
        /// Имя параметра
        /// </summary>
        [DataMember]
        public string ParameterName { get; set; }

        /// <summary>
        /// Значение, в виде HEX строки
        /// </summary>
        [DataMember]
        public string ParameterValue { get; set; }

        /// <summary>
        /// Если параметр надо автоматически откорректировать после ввода значения, то надо этот метод реализовать
        /// например для дополнения до 32 байтов
        /// </summary>
        public bool CorrectAfterInput()
        {
            return false;
        }
        /// <summary>
        /// Длина для проверки
        /// </summary>
        [DataMember]
        public int LengthLimit { get; set; }

        /// <summary>
        /// Тип длины
        /// </summary>
        [DataMember]
        public ParameterLengthType LengthLimitType { get; set; }

        /// <summary>
        /// A member-wise clone is enough here because every member is a string, an int or an enum.
        /// </summary>
        public ScsParameter Copy()
        {
            return (ScsParameter)this.MemberwiseClone();
        }
    }
}
