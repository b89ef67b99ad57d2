/*
 * Enums for the port mode and connection state; only PortMode is marked for data-contract
 * serialization.
 */
using System.Runtime.Serialization;

namespace Zalnovel.Ide.Plugins.Upc
{
	[DataContract]
	public enum PortMode
	{
		[EnumMember]
		Serial,
		[EnumMember]
		Lan
	}

	public enum TransportStates
	{
		Disconnected,
		Connecting,
		Connected,
	}
}
