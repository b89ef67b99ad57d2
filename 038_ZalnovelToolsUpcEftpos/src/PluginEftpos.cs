using System;
using System.IO;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using RJCP.IO.Ports;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Zalnovel.Tools.Upc.Eftpos
{
    /// <summary>
    /// Класс описывает загружаемый модуль "Eftpos"
    /// </summary>
    public class PluginEftpos : IPluginProtocol
    {
        /// <summary>
        /// Имя загружаемого модуля
        /// </summary>
        public string Name
        {
            get
            {
                return "EFTPOS Protocol";
            }
        }

        /// <summary>
        /// Описание загружаемого модуля
        /// </summary>
        public string Description
        {
            get
            {
                return "Проткол EFTPOS для управления платежным ПО";
            }
        }

        /// <summary>
        /// Версия загружаемого модуля
        /// </summary>
        public string Version
        {
            get
            {
                return "1.3";
            }
        }

        /// <summary>
        /// Получить экземпляр объекта редактирования команды
        /// </summary>
        /// <returns>Возвращает созданный объект при успешном выполнении, иначе null</returns>
        public IProtocolCommandEditor GetEditorInstance()
        {
            return new CommandEditor();
        }

        /// <summary>
        /// Создает экземпляр объекта транспортного уровня
        /// </summary>
        /// <param name="notifications">Сервис обрабаток log-ов и уведомлений</param>
        /// <param name="stream">Транспортный уровень(поток). Передается в загружаемый модуль</param>
        /// <returns>Возвращает созданный объект при успешном выполнении, иначе null</returns>
        public IProtocolTransport GetTransportInstance(INotify notifications, Stream stream)
        {
            // The transport is chosen by the stream's runtime type; any other stream is rejected.
            if (stream is SerialPortStream)
                return new EftposTransportRs232(notifications, (SerialPortStream)stream);
            else if (stream is NetworkStream)
                return new EftposTransportTcp(notifications, (NetworkStream)stream);
            else
                throw new Exception("Требуется передавать либо SerialPortStream, либо NetworkStream!");
        }

        /// <summary>
        /// Создает экземпляр объекта протокола связи
        /// </summary>
        /// <returns>Возвращает созданный объект при успешном выполнении, иначе null</returns>
        public IProtocolCommand GetCommandInstance()
        {
            return new EftposCommand();
        }

        /// <summary>
        /// Получить типы всех объектов, которые используются плагином
        /// </summary>
        public IEnumerable<Type> GetStoragTypes()
        {
            var stTypes = new List<Type>();
            // These types are listed so the host serializer can store and load commands, including
            // header and parameters.
            stTypes.Add(typeof(EftposCommand));
            stTypes.Add(typeof(EftposHeader));
            stTypes.Add(typeof(EftposParameter));
            return stTypes;
        }
    }
}
