/*
 * Plugin loader for protocol plugins that gathers every storage type the loaded plugins report
 * into one list.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.Tools.Upc.Common
{
  public class ProtocolLoader : PluginLoader<IPluginProtocol>
  {
    public readonly List<Type> KnownTypes = new List<Type>();

    public ProtocolLoader()
    {
      // KnownTypes is filled once here, from the plugins present when the object is built.
      GetKnownTypes();
    }
    
    private void GetKnownTypes()
    {
      foreach (var protocol in Plugins)
      {
        KnownTypes.AddRange(protocol.GetStoragTypes());
      }
    }
  }
}
