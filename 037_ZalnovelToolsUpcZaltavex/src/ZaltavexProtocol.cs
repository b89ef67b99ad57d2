/*
 * Plugin entry point that reports the protocol's name, description and version and hands out the
 * Zaltavex command, editor and transport objects.
 */
using System;
using System.Collections.Generic;
using RJCP.IO.Ports;
using System.IO;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Zaltavex
{
    public class ZaltavexProtocol : IPluginProtocol
    {
        public string Name
        {
            get { return "Zaltavex Protocol"; }
        }

        public string Description
        {
            get { return "Протокол для Zaltavex"; }
        }

        public string Version
        {
            get { return "1.2"; }
        }

        public IProtocolCommandEditor GetEditorInstance()
        {
            return new ZaltavexCommandEditor();
        }

        public IProtocolTransport GetTransportInstance(INotify notifications, Stream stream)
        {

            // Only a SerialPortStream is accepted, and it goes to the RS-232 transport, which
            // starts its own reader thread at once. Any other stream, including null, raises an
            // exception.
            var s = stream as SerialPortStream;
            if (s != null)
                return new ZaltavexTransportRs232(notifications, s);
            throw new Exception("This stream is not supported");
        }

        public IProtocolCommand GetCommandInstance()
        {
            return new ZaltavexCommand();
        }

        public IEnumerable<Type> GetStoragTypes()
        {
            // Lists the two types that make up a stored command: the command itself and its
            // parameter.
            var res = new List<Type>();
            res.Add(typeof(ZaltavexCommand));
            res.Add(typeof(ZaltavexParameter));
            return res;
        }
    }
}
