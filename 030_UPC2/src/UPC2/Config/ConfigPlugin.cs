/*
 * Serializable plugin settings: active command, protocol name, saved command templates and hotkey
 * bindings, all stored through data contract serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Protocol;
using UPC2.Controls;
using System.Windows.Forms;

namespace UPC2.Config
{
    [DataContract]
    public class ConfigPlugin
    {
        [DataMember] public IProtocolCommand CurrentCommand = null;
        /// <summary>
        /// Optional in stored data, so input that lacks it still deserializes.
        /// </summary>
        [DataMember(IsRequired = false)] public string ProtocolName = "";
        [DataMember] public List<CommandTemplate> Commands = new List<CommandTemplate>();
        [DataMember] public Dictionary<Keys, HotKeyContainer> HotKeyContainers = new Dictionary<Keys, HotKeyContainer>();
    }
}
