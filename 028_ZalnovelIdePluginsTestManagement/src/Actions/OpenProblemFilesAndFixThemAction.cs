/*
 * Opens each listed file for editing and calls AutoFix on its editor, advancing Stage by one per
 * file.
 */
using System.Collections.Generic;
using Zalnovel.Ide.Plugins.ProjectMetaData;
using Zalnovel.Ide.Core;
using System.Windows.Forms;
using Zalnovel.Parsing;
using Zalnovel.Meta;

namespace Zalnovel.Ide.Plugins.TestManagement.Actions
{
    class OpenProblemFilesAndFixThemAction : BackgroundActionBase
    {
        private readonly IList<string> FToProcess;

        public OpenProblemFilesAndFixThemAction(IList<string> toprocess)
        {
            Image = "pack://application:,,,/Zalnovel.Ide.Plugins.TestManagement;component/robot.png";
            FToProcess = toprocess;
            StagesCount = toprocess.Count;
            Stage = 0;
        }

        protected override void Run()
        {
            int processed = 0;
            Details = "Code Warrior thinking what to do..";
            foreach(var trg in FToProcess)
            {
                // Lets the UI process pending messages between files, since the work happens
                // inside the loop.
                Application.DoEvents();
                var edit = WorkspaceData.ExecuteOpenForEditing(trg);
                // Files that do not open are skipped but still counted toward Stage.
                if (edit != null)
                {
                    edit.Editor.AutoFix();
                }
                processed++;
                Stage = processed;
            }
        }
    }
}
