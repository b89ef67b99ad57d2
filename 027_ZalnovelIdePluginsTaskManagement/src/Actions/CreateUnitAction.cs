/*
 * Creates a module component. After the base class creates and checks out the goal, Generate runs
 * the archetype generator through the console host with a mode chosen by how many dot-separated
 * parts the name has. The parts fill the naming slots company, product, subsystem, unit and part
 * in order, and any unused slot is passed empty. Names with fewer than two or more than five parts
 * match no case, so nothing is generated, but true is still returned and the base still checks in.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    using System;
    using Zalnovel.Ide.Core;
    using Zalnovel.Meta;

    internal class CreateUnitAction : CreateComponentAction
    {
        private readonly string FProtocolId;

        /// <summary>
        /// Full protocol component name; ProtocolName strips its prefix when the command lines are
        /// built.
        /// </summary>
        private readonly string FProtocolName;

        public string ProtocolName
        {
            get
            {
                // Drops the "Eldavel.InterchangeFormats." prefix (27 characters); a shorter name throws.
                return FProtocolName.Substring(27);
            }
        }

        public CreateUnitAction(string componentName, string goal, string protocolName, string protocolId, IIdeController controller)
            : base(componentName, goal, controller)
        {
            FProtocolId = protocolId;
            FProtocolName = protocolName;
        }

        protected override bool Generate(string tool)
        {
            // Сгенерировать заготовку
            var workSpace = Workspace;
            if (workSpace.EndsWith("\\"))
                workSpace = workSpace.Substring(0, workSpace.Length - 1);

            var output = workSpace + "\\" + ComponentName.Replace('.', '\\') +
                             "\\" + Goal;

            // The part count picks the Module2 to Module5 mode. For example, A.B.C has three parts
            // and gives Company A, ProductName B, SubsystemName C, and empty UnitName and
            // PartName. ProtocolName is only evaluated inside a matching case, so a too-short
            // protocol name throws only for names with two to five parts.
            var parts = ComponentName.Split('.');
            switch(parts.Length)
            {
                case 2:
                    {
                        // Namespace is the name with dots as ::, ModuleName is the full name, and
                        // Description is the Russian word for module followed by the name. All
                        // modes below follow the same pattern.
                        var cmdLine = "-main Eldavel.ComponentBuilder.Archetype.Cli -templates \"config\\archetype.config\" " +
                            "-name \"{0}\" -goal \"{1}\" -out \"{2}\" -mode \"Module2\" -ModuleId {3} -Namespace \"{4}\" -ModuleName \"{5}\" " +
                            "-ProjectGuid \"{6}\" -Company \"{7}\" -ProductName \"{8}\" -SubsystemName \"\" -UnitName \"\" -PartName \"\" " +
                            "-Description \"{9}\" -ProtocolName \"{10}\"";
                        // ReSharper disable LocalizableElement
                        var line = String.Format(cmdLine, ComponentName, Goal, output, FProtocolId, ComponentName.Replace(".", "::"),
                            ComponentName, Guid.NewGuid().ToString("B"), parts[0], parts[1], "Модуль " + ComponentName, ProtocolName);
                        RunCommandLine(tool, line, EnvPath);
                    }
                    break;
                case 3:
                    {
                        var cmdLine = "-main Eldavel.ComponentBuilder.Archetype.Cli -templates \"config\\archetype.config\" " +
                            "-name \"{0}\" -goal \"{1}\" -out \"{2}\" -mode \"Module3\" -ModuleId {3} -Namespace \"{4}\" -ModuleName \"{5}\" " +
                            "-ProjectGuid \"{6}\" -Company \"{7}\" -ProductName \"{8}\" -SubsystemName \"{9}\" -UnitName \"\" -PartName \"\" " +
                            "-Description \"{10}\" -ProtocolName \"{11}\"";
                        // ReSharper disable LocalizableElement
                        var line = String.Format(cmdLine, ComponentName, Goal, output, FProtocolId, ComponentName.Replace(".", "::"),
                            ComponentName, Guid.NewGuid().ToString("B"), parts[0], parts[1], parts[2], "Модуль " + ComponentName, ProtocolName);
                        RunCommandLine(tool, line, EnvPath);
                    }
                    break;
                case 4:
                    {
                        // Same layout as Module3, with UnitName taken from the fourth part.
                        var cmdLine = "-main Eldavel.ComponentBuilder.Archetype.Cli -templates \"config\\archetype.config\" " +
                            "-name \"{0}\" -goal \"{1}\" -out \"{2}\" -mode \"Module4\" -ModuleId {3} -Namespace \"{4}\" -ModuleName \"{5}\" " +
                            "-ProjectGuid \"{6}\" -Company \"{7}\" -ProductName \"{8}\" -SubsystemName \"{9}\" -UnitName \"{10}\" -PartName \"\" " +
                            "-Description \"{11}\" -ProtocolName \"{12}\"";
                        // ReSharper disable LocalizableElement
                        var line = String.Format(cmdLine, ComponentName, Goal, output, FProtocolId, ComponentName.Replace(".", "::"),
                            ComponentName, Guid.NewGuid().ToString("B"), parts[0], parts[1], parts[2], parts[3], "Модуль " + ComponentName, ProtocolName);
                        RunCommandLine(tool, line, EnvPath);
                    }
                    break;
                case 5:
                    {
                        // All five slots are filled; PartName takes the last part.
                        var cmdLine = "-main Eldavel.ComponentBuilder.Archetype.Cli -templates \"config\\archetype.config\" " +
                            "-name \"{0}\" -goal \"{1}\" -out \"{2}\" -mode \"Module5\" -ModuleId {3} -Namespace \"{4}\" -ModuleName \"{5}\" " +
                            "-ProjectGuid \"{6}\" -Company \"{7}\" -ProductName \"{8}\" -SubsystemName \"{9}\" -UnitName \"{10}\" -PartName \"{11}\" " +
                            "-Description \"{12}\" -ProtocolName \"{13}\"";
                        // ReSharper disable LocalizableElement
                        var line = String.Format(cmdLine, ComponentName, Goal, output, FProtocolId, ComponentName.Replace(".", "::"),
                            ComponentName, Guid.NewGuid().ToString("B"), parts[0], parts[1], parts[2], parts[3], parts[4], "Модуль " + ComponentName, ProtocolName);
                        RunCommandLine(tool, line, EnvPath);
                    }
                    break;
            }
            // Also reached when no case matched.
            return true;
        }
    }
}
