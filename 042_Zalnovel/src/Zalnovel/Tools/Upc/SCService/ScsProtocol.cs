/*
 * Plugs the SC service protocol into the host through IPluginProtocol, handing out a new command
 * editor, an empty ScsCommand, a TCP transport and the types listed by GetStoragTypes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.SCService
{
    public class ScsProtocol : IPluginProtocol
    {
        public string Name => "SC Service Protocol";

        public string Description =>
            "Протокол для взаимодействия с сервисом CardReaderSrv. "+
                                            "Этот сервис вместе с драйвером PCSC позволяют разделить ресурс считывателя между несколькими клиентами.";

        public string Version => "1.3";

        public IProtocolCommandEditor GetEditorInstance()
        {
            return new ScsCommandEditor();
        }

        public IProtocolTransport GetTransportInstance(INotify notifications, Stream stream)
        {
            // Only a NetworkStream gets a transport; any other stream, including null, reaches the
            // exception.
            if (stream is NetworkStream)
                return new ScsTransportTcp(notifications, (NetworkStream)stream);

            throw new Exception("This stream is not supported");
        }

        public IProtocolCommand GetCommandInstance()
        {
            return new ScsCommand();
        }

        public IEnumerable<Type> GetStoragTypes()
        {
            // A new list is built on every call and holds the command type and its parameter type.
            var types = new List<Type>();

            types.Add( typeof(ScsCommand) );
            types.Add( typeof(ScsParameter) );
            
            return types;
        }
    }
}
