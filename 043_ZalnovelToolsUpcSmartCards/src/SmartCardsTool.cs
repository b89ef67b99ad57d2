/*
 * Shows the smart-card window when the plugin is opened, and answers the "SendApdu" action by
 * passing its one string argument to that window. Wrong action names, argument counts or types,
 * and a missing or closed window all raise PluginInteropException.
 */
using Zalnovel.Tools.Upc.Common;
using Zalnovel.Tools.Upc.Common.Exceptions;
using System;

namespace Zalnovel.Tools.Upc.SmartCards
{
    public class SmartCardsTool : IPluginTool
    {
        private FormPcsc FFormPcsc;

        public void ExecutePlugin(IActionEndpoint endpoint, INotify notifier)
        {
            // A closed form is disposed and cannot be shown again, so a new one is made; while a
            // form lives, later endpoint and notifier arguments are ignored.
            if (FFormPcsc == null || FFormPcsc.IsDisposed)
                FFormPcsc = new FormPcsc(endpoint, notifier);

            if (FFormPcsc.Visible)
                FFormPcsc.Focus();
            else
                FFormPcsc.Show();
        }

        public object ExecuteAction(string name, object[] parameters)
        {
            if (name == "SendApdu")
            {
                if (parameters.Length != 1)
                    throw new PluginInteropException($"Неправильное количество параметров для {name} в плагине {Name}");
                // A null or non-string argument becomes null here and is rejected below.
                var apdu = parameters[0] as String;
                if (apdu == null)
                    throw new PluginInteropException($"Неправильный тип параметра для {name} в плагине {Name}");
                // The reader is chosen in the tool window, so the window has to be open.
                if (FFormPcsc == null || FFormPcsc.IsDisposed)
                    throw new PluginInteropException($"Окно плагина {Name} не открыто");
                return FFormPcsc.SendApdu(apdu);
            }
            else
                throw new PluginInteropException($"Нет такого действия {name} в плагине {Name}");
        }


        #region IPluginTool Members

        public string Icon { get { return "smartcard"; } }

        public String MenuItem { get { return "Смарт-карты"; } }

        public String Name { get { return "SmartCard"; } }

        #endregion
    }
}
