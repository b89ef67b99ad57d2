/*
 * Generates a checklist for one scenario file as a two-stage background action. Run passes the
 * scenario and a protocol file to the console host, which writes its output into a temp folder.
 * Each scenario's checklist is then copied next to that folder, and the folder is deleted. If no
 * protocol.utx sits beside the scenario, a short one is written before the host runs and deleted
 * right after.
 */
using System;
using System.IO;
using System.Linq;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;

namespace Zalnovel.Ide.Plugins.DocumentationManagement.Actions
{
  internal class MakeCheckListAction : BackgroundActionBase
  {
    private readonly string FEnvPath;
    private readonly string FName;
    private readonly string FPath;

    public MakeCheckListAction(string path, IIdeController controller)
    {
      FPath = path;
      base.Name = "Генерация чек-листа";
      base.StagesCount = 2;
      this.FEnvPath = controller.QueryOption("EnvPath");
      FName = path;
    }

    protected override void Run()
    {
      var hostPath = Path.Combine(FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
      
      // Goes three directory levels up from the scenario and adds \temp. For C:\a\b\c\s.utx this
      // gives C:\a\temp, so the \..\checklist.utx paths below resolve to C:\a\checklist.utx.
      var scenariosBuffer = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(FName))) + "\\temp";
      if (!Directory.Exists(scenariosBuffer)) Directory.CreateDirectory(scenariosBuffer);

      var protocol = Path.GetDirectoryName(FPath) + "\\protocol.utx";
      var scenarios = Protocol.GetProtocolUri(protocol, FName);
      var protocolIsNull = false;
      // When the protocol file is missing, First needs at least one entry from GetProtocolUri. The
      // temporary protocol is a header line plus the first scenario name, with underscores turned
      // into colons.
      if (!File.Exists(protocol))
      {
        protocolIsNull = true;
        File.WriteAllText(protocol, "<root>: Kernel/Protocols\r\n"+ scenarios.First().ScenarioName.Replace("_", ":"));
      }

      var arguments = "  -host Eldavel.Framework.Kernel.UniDoc -protocol \"" + protocol + "\""
                    + " -scenario \""+FName+"\""
                    + " -out \"" + scenariosBuffer + "\"";

      RunCommandLine(hostPath, arguments, FEnvPath);
      if (protocolIsNull)
        File.Delete(protocol);

      foreach (var scenario in scenarios)
      {
        // File.Copy is called without overwrite, so any existing checklist.utx is removed first or
        // the copy would throw.
        if (File.Exists(scenariosBuffer + "\\..\\checklist.utx"))
          File.Delete(scenariosBuffer + "\\..\\checklist.utx");
        File.Copy(scenariosBuffer + "\\" + scenario.ScenarioName + "_checklist.utx", scenariosBuffer + "\\..\\checklist.utx");
      }
      if (Directory.Exists(scenariosBuffer))
        Directory.Delete(scenariosBuffer, true);

    }
  }
}
