/*
 * Publishes a scenario to a wiki as a two-stage background action. The console host first renders
 * the scenario into a temp folder, just as the checklist action does. WikiJet.exe is then called
 * once per generated page, with the page URI, the quoted file path and the stored credentials as
 * arguments. Each scenario's checklist is copied out beside the temp folder, and the folder is
 * deleted at the end. A temporary protocol.utx is written and removed when none exists next to the
 * scenario.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.ProjectMetaData;

namespace Zalnovel.Ide.Plugins.DocumentationManagement.Actions
{
  public class UploadScenarioAction : BackgroundActionBase
  {
    private readonly string FEnvPath;
    private readonly string FCreditionals;
    private readonly string FName;
    private readonly string FPath;

    public UploadScenarioAction(string path, IIdeController controller)
    {
      FPath = path;
      base.Name = "Публикация сценария";
      base.StagesCount = 2;
      this.FEnvPath = controller.QueryOption("EnvPath");
      // Both options are quoted and joined with a leading space, so the result can be appended
      // directly to every WikiJet argument string.
      FCreditionals = " " + QuoteArgument(controller.QueryOption("WikiUser")) + " " + QuoteArgument(controller.QueryOption("WikiPassword"));
      FName = path;
    }

    /// <summary>
    /// Wraps a value in double quotes using the Windows command-line escaping rules, and treats
    /// null as empty. Backslashes that come before a quote are doubled and the quote is escaped, so
    /// a\"b becomes a\\\"b. Trailing backslashes are doubled so they don't escape the closing
    /// quote: c:\d\ becomes "c:\d\\".
    /// </summary>
    private static string QuoteArgument(string value)
    {
      var escaped = Regex.Replace(value ?? string.Empty, "(\\\\*)\"", "$1$1\\\"");
      escaped = Regex.Replace(escaped, "(\\\\+)$", "$1$1");
      return "\"" + escaped + "\"";
    }

    protected override void Run()
    {
      var hostPath = Path.Combine(FEnvPath, "Eldavel.Framework.Kernel.ConsoleHost.exe");
      var wikiPath = FEnvPath + Path.DirectorySeparatorChar + "WikiJet.exe";
      
      // Resolves to the directory three levels above the scenario plus \temp; the checklist copy
      // below lands one level above that.
      var scenariosBuffer = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(FName))) + "\\temp";
      if (!Directory.Exists(scenariosBuffer)) Directory.CreateDirectory(scenariosBuffer);

      var protocol = Path.GetDirectoryName(FPath) + "\\protocol.utx";
      var scenarios = Protocol.GetProtocolUri(protocol, FName);
      var protocolIsNull = false;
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
        // A regular scenario file publishes its scheme page and the scheme's :exceptions page. The
        // scenarios.utx file instead publishes the page at ScenarioUri.
        if (Path.GetFileName(FName) != "scenarios.utx")
        { 
          arguments = scenario.SchemeUri+" \"" + scenariosBuffer + "\\"+scenario.ScenarioName+".wiki\"" + FCreditionals;
          RunCommandLine(wikiPath, arguments, scenariosBuffer);
          arguments = scenario.SchemeUri + ":exceptions \"" + scenariosBuffer + "\\" + scenario.ScenarioName + "-exceptions.wiki\"" + FCreditionals;
          RunCommandLine(wikiPath, arguments, scenariosBuffer);
        }
        else
        {
          arguments = scenario.ScenarioUri + " \"" + scenariosBuffer + "\\" + scenario.ScenarioName + ".wiki\"" + FCreditionals;
          RunCommandLine(wikiPath, arguments, scenariosBuffer);
        }
        // These pages are published for both kinds of file, each from the matching file the host
        // wrote into the temp folder.
        arguments = scenario.SchemeUri + ":comments \"" + scenariosBuffer + "\\" + scenario.ScenarioName + "-comments.wiki\"" + FCreditionals;
        RunCommandLine(wikiPath, arguments, scenariosBuffer);
        arguments = scenario.SchemeUri + ":checks \"" + scenariosBuffer + "\\" + scenario.ScenarioName + "-checks.wiki\""+ FCreditionals;
        RunCommandLine(wikiPath, arguments, scenariosBuffer);
        arguments = scenario.CheckListUri+" \"" + scenariosBuffer + "\\"+scenario.ScenarioName+"_checklist.wiki\"" + FCreditionals;
        RunCommandLine(wikiPath, arguments, scenariosBuffer);

        // The copy does not overwrite, so an existing checklist.utx is deleted first.
        if (File.Exists(scenariosBuffer + "\\..\\checklist.utx"))
          File.Delete(scenariosBuffer + "\\..\\checklist.utx");
        File.Copy(scenariosBuffer + "\\" + scenario.ScenarioName + "_checklist.utx", scenariosBuffer + "\\..\\checklist.utx");
      }
      if (Directory.Exists(scenariosBuffer))
        Directory.Delete(scenariosBuffer, true);

    }
  }
}
