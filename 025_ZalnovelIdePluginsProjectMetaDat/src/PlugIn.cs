/*
 * Entry point of the project-metadata plug-in for the IDE. Load keeps the controller, reads the
 * workspace root option and loads the workspace data from it, then records the folder of the
 * external tool that Update and Commit start. The most recently loaded object is exposed through
 * the static Instance until Unload clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalnovel.Ide.Core;
using Zalnovel.Model;
using Zalnovel.Diagnostics;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
    public class PlugIn:IIdePlugIn
    {
        private static PlugIn FInstance;
        private IIdeController FController;
        string FRoot;
        string FSvnPath;
        #region Properties
        public string Name {get {return "Контроллер метаданных проекта";}}
        public string Copyright {get {return "® Петров С.В., 2013-2017";}}
        public string Version {get {return BuildInfo.BuildId;}}
        /// <summary>
        /// Returns a new empty list on each call, so this plug-in declares no dependencies.
        /// </summary>
        public IEnumerable<string> Dependencies {get {return new List<string>();}}
            
            
        public MetaTextLine QueryChangesLog() => MetaTextParser.Parse(System.Reflection.Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.ProjectMetaData.MetaText.changelog", Terminator.Instance);

        #endregion
        #region Functions
        public void Load(IIdeController controller,ILoggingStream log)
        {
            FInstance = this;
            FController = controller;
            // The obsolete-components list is loaded from the root before WorkspaceData.Load reads
            // the workspace.
            FRoot = controller.QueryOption("Workspace");
            WorkspaceData.LoadObsoleteComponentsList(FRoot);
            WorkspaceData.Load(controller, FRoot,log);
            // Only the directory of the SvnPath option is kept; Update and Commit append the
            // executable name for each command.
            FSvnPath = Path.GetDirectoryName(controller.QueryOption("SvnPath"));
        }

        public static PlugIn Instance
        {
            get
            {
                return FInstance;
            }
        }

        public void Update(string p)
        {
            var pt = FSvnPath+"\\TortoiseProc.exe";
            // Double quotes are removed from the path so that it stays inside the single quoted
            // /path argument. A null path becomes an empty one.
            System.Diagnostics.Process.Start(pt, "/command:update /path:\"" + (p ?? "").Replace("\"", "") + "\"");
        }

        public void Commit(string p)
        {
            var pt = FSvnPath + "\\TortoiseProc.exe";
            System.Diagnostics.Process.Start(pt, "/command:commit /path:\"" + (p ?? "").Replace("\"", "") + "\"");
        }

        public void Unload()
        {
            FInstance = null;
        }

        public string QuerySplashImage()
        {
            return string.Empty;
        }

        public MetaTextLine QuerySettingsDescriptor()
        {
            return MetaTextParser.Parse(System.Reflection.Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.ProjectMetaData.MetaText.settings", Terminator.Instance);
        }


        #endregion
    }
}
