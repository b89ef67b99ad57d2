/*
 * Serializable top-level storage for the tool: a storage version, an opaque byte blob for the
 * templates list state, settings and two input histories.
 */
using System.Runtime.Serialization;
using Zalnovel.Ide.Plugins.Upc;
using UPC2.Controls;

namespace UPC2.Config
{
    [DataContract]
    public class ConfigUpc
    {
        [DataMember] public int StorageVersion = 1;
        [DataMember] public byte[] TemplatesListState;
        [DataMember] public StorageSettings Settings = new StorageSettings();
        [DataMember] public History TidHistory = new History();
        [DataMember] public History AddressHistory = new History();
    }
}
