/*
 * Base for serializable hotkey actions; Endpoint is not a data member, so it must be set after
 * loading.
 */
using System.Runtime.Serialization;
using Zalnovel.Tools.Upc.Common;

namespace UPC2.Controls.HotActions
{
    [KnownType(typeof(HotActionTemplate))]
    [DataContract]
    public abstract class HotAction
    {
        public IActionEndpoint Endpoint;

        public abstract void Execute();
        public abstract string GetDescription();
    }
}
