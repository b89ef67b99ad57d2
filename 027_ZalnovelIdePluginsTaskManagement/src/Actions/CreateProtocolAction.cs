/*
 * Creates a protocol component. The base class creates and checks out the goal, then Generate runs
 * the archetype generator through the console host in UtcProtocol mode, writing into the goal
 * folder. Generate returns true so the base then checks the result in.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    using System;
    using Zalnovel.Ide.Core;
    using Zalnovel.Meta;

    internal class CreateProtocolAction : CreateComponentAction
    {
        private readonly string FProtocolId;

        private readonly string FUnitName;

        public string ProtocolName
        {
            get
            {
                // Drops the "Eldavel.InterchangeFormats." prefix (27 characters); a name shorter than
                // that throws ArgumentOutOfRangeException.
                return ComponentName.Substring(27);
            }
        }

        public CreateProtocolAction(string componentName, string goal, string unitName, string protocolId, IIdeController controller)
            : base(componentName, goal, controller)
        {
            Name = "Создание заготовки протокола";
            FUnitName = unitName;
            FProtocolId = protocolId;
        }

        protected override bool Generate(string tool)
        {
            // Сгенерировать заготовку
            string workSpace = Workspace;
            if(workSpace.EndsWith("\\"))
                workSpace = workSpace.Substring(0, workSpace.Length - 1);
            // Output folder is the workspace without its trailing backslash, then the name's dots
            // as folders, then the goal. For example, W\ with A.B and G1 gives W\A\B\G1.
            var output = workSpace + "\\" + ComponentName.Replace('.', '\\') +
                "\\" + Goal;

            var cmdLine = "-main Eldavel.ComponentBuilder.Archetype.Cli -templates \"config\\archetype.config\" " +
                "-name \"{0}\" -goal \"{1}\" -out \"{2}\" -mode \"UtcProtocol\" -ProtocolId {3} " +
                "-Namespace \"{4}\" -ProtocolName \"{5}\" -ProjectGuid \"{6}\"";
// ReSharper disable LocalizableElement
            var line = String.Format(cmdLine, ComponentName, Goal, output, FProtocolId, FUnitName.Replace(".", "::"),
                                     ProtocolName, Guid.NewGuid().ToString("B"));
            Details = "Создание протокола";
            LoggingStream.RegisterMessage(Severity.Verbose, "Создание протокола:" + line);
            RunCommandLine(tool, line, EnvPath);
            return true;
        }
    }
}
