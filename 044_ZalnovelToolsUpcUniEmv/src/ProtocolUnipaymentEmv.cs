/*
 * Plugs the Unipayment EMV protocol into the host's plugin interface as a factory. It hands out a
 * new command, command editor or TCP transport on each call, and reports fixed name, description
 * and version strings. Transports are bound to a stream the caller supplies, and only network
 * streams are accepted.
 */
using System.Collections.Generic;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using System.Net.Sockets;

namespace Zalnovel.Tools.Upc.UniEmv
{
    public class ProtocolUnipaymentEmv: IPluginProtocol 
    {

        #region Члены IPluginProtocol

        public string Name
        {
            get { return "Unipayment EMV Protocol"; }
        }


        public string Description
        {
            get { return "Основное назначение протокола Unipayment EMV — обмен данными между внешним кассовым ПО (ECR) и EMV-модулем платёжного сервиса uniPayment, реализующим предписания международного стандарта EMV для операций по банковским картам с чипом."; }
        }

        public string Version
        {
            get { return "1.0"; }
        }

        public IProtocolCommandEditor GetEditorInstance()
        {
            return new UemvCommandEditor();
        }

        public IProtocolTransport GetTransportInstance(INotify notifications, System.IO.Stream stream)
        {
            // Any other kind of stream, such as a file or memory stream, ends in a plain
            // System.Exception rather than a transport.
            if (stream is NetworkStream)
                return new UemvTransportTcp(notifications, stream as NetworkStream);
            throw new System.Exception("This stream is not supported");
        }

        public IProtocolCommand GetCommandInstance()
        {
            return new UemvCommand();
        }

        public IEnumerable<System.Type> GetStoragTypes()
        {
            // A new list is built on every call, pairing the command type with its parameter type.
            List<System.Type> list = new List<System.Type>();
            list.Add(typeof(UemvCommand));
            list.Add(typeof(UemvParameter));
            return list;
        }

        #endregion
    }
}
