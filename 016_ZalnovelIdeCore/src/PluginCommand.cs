using System;

namespace Zalnovel.Ide.Core
{
    public class PluginCommand : IPluginCommand
    {
        public PluginCommand(string name, string icon, Action lambda)
        {
            Name = name;
            // The assembly of the object the delegate is bound to names the resource assembly, so
            // each plugin's icon resolves from its own resources.
            var assemblyName = lambda.Target.GetType().Assembly.GetName().Name;
            FIcon = "pack://application:,,,/" + assemblyName + ";component/" + icon + ".png";
            FRun = lambda;
        }


        public string Name { get; private set; }

        public string Icon
        {
            get { return FIcon; }
        }

        public void Run()
        {
            FRun();
        }

        private readonly string FIcon;
        private readonly Action FRun;
    }
}
