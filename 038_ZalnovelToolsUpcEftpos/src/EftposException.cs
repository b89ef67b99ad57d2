using System;

namespace Zalnovel.Tools.Upc.Eftpos
{
    /// <summary>
    /// Класс описывает ошибки, возникшие при работе с Eftpos
    /// </summary> 
    public class EftposException : Exception
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="msg">Описание ошибки</param>
        public EftposException(string msg) : base(msg)
        {
        }
    }
}
