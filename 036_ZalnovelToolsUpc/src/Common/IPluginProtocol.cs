/*
 * Contract a protocol plugin implements. It supplies its own command editor, command objects, and
 * a transport bound to a given stream. GetStoragTypes lists the types ProtocolLoader collects as
 * known types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Common
{
  public interface IPluginProtocol
  {
    string Name { get; }
    string Description { get; }
    string Version { get; }

    IProtocolCommandEditor GetEditorInstance();
    IProtocolTransport GetTransportInstance(INotify notifications, Stream stream);
    IProtocolCommand GetCommandInstance();
    IEnumerable<Type> GetStoragTypes();
  }
}
