/*
 * Plugin entry point for the EPI protocol: it reports a fixed name, description and version, and
 * creates the editor, command and transport objects. The transport is picked by the runtime stream
 * type, TCP for NetworkStream and serial for SerialPortStream; any other stream throws.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using RJCP.IO.Ports;

namespace Zalnovel.Tools.Upc.Epi
{
  public class ProtocolEpi : IPluginProtocol
  {
    #region IPluginProtocol Members

    public string Name
    {
      get { return "Epi Protocol"; }
    }

    public string Description
    {
      get { return "Протокол для кассы SkiData"; }
    }

    public string Version
    {
      get { return "1.3"; }
    }

    public IProtocolCommandEditor GetEditorInstance()
    {
      return new EpiCommandEditor();
    }

    public IProtocolTransport GetTransportInstance(INotify notifications, System.IO.Stream stream)
    {
      if (stream is NetworkStream) return new EpiTransportTcp(notifications, (NetworkStream)stream);
      else if (stream is SerialPortStream) return new EpiTransportRs232(notifications, (SerialPortStream)stream);
      else throw new Exception("This stream is not supported");
    }

    public IProtocolCommand GetCommandInstance()
    {
      return new EpiCommand();
    }

	/// <summary>
	/// Returns the two DataContract types of this plugin, EpiCommand and EpiParameter, in a new
	/// list on each call.
	/// </summary>
	public IEnumerable<Type> GetStoragTypes()
	{
	  List<Type> result = new List<Type>();
	  result.Add(typeof(EpiCommand));
	  result.Add(typeof(EpiParameter));
	  return result;
	}

	#endregion
  }
}
