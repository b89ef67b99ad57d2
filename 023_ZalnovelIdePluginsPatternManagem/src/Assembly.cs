/*
 * Registers an IDE plug-in that reports fixed metadata, keeps the controller passed to Load, and
 * builds its settings layout by parsing a text resource embedded in this assembly. Load publishes
 * the instance through a static field and Unload clears it, so that field holds the plug-in only
 * between those two calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zalnovel.Diagnostics;
using Zalnovel.Ide.Core;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.PatternManagement
{
	internal static class BuildInfo
	{
		public static String BuildId { get { return "20180111215155"; } }
	}

    public class PlugIn : IIdePlugIn
    {
		/// <summary>
		/// Shared by the whole process, not per controller; a second Load replaces the earlier
		/// instance.
		/// </summary>
		private static PlugIn FInstance;
        private IIdeController FController;
        private String FRoot;

        // -------------

        public String Name
        {
            get { return "Редактор шаблонов для валидаторов"; }
        }

        public String Copyright
        {
            get { return "® Renralix И.Е., 2016-2017"; }
        }

        public String Version
        {
			get { return BuildInfo.BuildId; }
        }

        public IEnumerable<String> Dependencies
        {
            // A new empty list on each read, so the plug-in declares no dependencies.
            get { return new List<String>(); }
        }

        // -------------

        public void Load(IIdeController controller, ILoggingStream log)
        {
			FInstance = this;
            FController = controller;
        }

        public void Unload()
        {
			FInstance = null;
        }

        // ---------------------------------------------------------------------

        public MetaTextLine QueryChangesLog()
        {
            return null;
        }

        public String QuerySplashImage()
        {
            return String.Empty;
        }

        public MetaTextLine QuerySettingsDescriptor()
        {
            // The resource is found by its full manifest name in the assembly running this code.
            return MetaTextParser.Parse(Assembly.GetExecutingAssembly(), "Zalnovel.Ide.Plugins.PatternManagement.MetaText.settings", Terminator.Instance);
        }
    }
}
