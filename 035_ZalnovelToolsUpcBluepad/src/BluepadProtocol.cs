/*
 * Registers the Bluepad protocol as a plugin, giving its name, description and version and
 * creating the command editor, empty commands and the serial transport. It also lists the command
 * and parameter types, the two classes whose fields are marked as data members for storage.
 */
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using RJCP.IO.Ports;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using UPCBundle_Bluepad;

namespace Zalnovel.Tools.Upc.Bluepad
{
    public class BluepadProtocol : IPluginProtocol
    {
        public string Name => "Bluepad Protocol";

        public string Description => @"Протокол управления устройствами Bluepad50 и MPED400";

        public string Version => "1.1";

        public IProtocolCommandEditor GetEditorInstance()
        {
            return new BluepadCommandEditor();
        }

        /// <summary>
        /// Only a SerialPortStream is accepted; any other stream throws, so this protocol runs over
        /// serial ports alone.
        /// </summary>
        public IProtocolTransport GetTransportInstance(INotify notifications, Stream stream)
        {
            if (stream is SerialPortStream serialStream)
            {
                return new BluepadTransportRs232(notifications, serialStream);
            }

            throw new Exception("This stream is not supported");
        }

        public IProtocolCommand GetCommandInstance()
        {
            return new BluepadCommand();
        }

        /// <summary>
        /// Both types are listed because a stored command holds a list of parameters.
        /// </summary>
        public IEnumerable<Type> GetStoragTypes()
        {
            var list = new List<Type>();
            list.Add(typeof(BluepadCommand));
            list.Add(typeof(BluepadParameter));
            return list;
        }
    }
}
