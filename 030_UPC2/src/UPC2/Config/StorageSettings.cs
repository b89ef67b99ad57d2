using System.Runtime.Serialization;
using Zalnovel.Ide.Plugins.Upc;

namespace UPC2.Config
{
    /// <summary>
    /// The connection and protocol chosen last, restored at the next start.
    /// </summary>
    [DataContract]
    public class StorageSettings
    {
        [DataMember] public PortMode PortMode = PortMode.Lan;
        [DataMember] public int BaudRate = 9600;
        [DataMember] public string Protocol;
    }
}
