/*
 * Hotkey action that sends a stored command template through its endpoint with the endpoint's stop
 * token, or shows a warning when no template is set.
 */
using System.Runtime.Serialization;
using Zalnovel.Ide.Core;
using Zalnovel.Tools.Upc.Common;

namespace UPC2.Controls.HotActions
{
    [DataContract]
    public class HotActionTemplate : HotAction
    {
        [DataMember]
        private CommandTemplate FTemplate;

        public HotActionTemplate(CommandTemplate template)
        {
            FTemplate = template;
        }

        public override void Execute()
        {
            if (FTemplate != null)
                Endpoint.SendCommand(FTemplate.Command.Copy(), Endpoint.StopToken);
            else
                IdeIntrospection.Warning("Команда не присвоена!");
        }

        public override string GetDescription()
        {
            // With no template, ?. yields null and only the header line remains.
            return "Команда:\n" + FTemplate?.Name;
        }
    }
}
