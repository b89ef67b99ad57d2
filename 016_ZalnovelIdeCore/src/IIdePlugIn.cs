using System.Collections.Generic;
using Zalnovel.Diagnostics;
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
    /// <summary>
    /// A plug-in loaded by the main window.
    /// </summary>
    public interface IIdePlugIn
    {
        string Name { get; }
        string Copyright { get; }
        string Version { get; }
        /// <summary>
        /// Names of plug-ins this one relies on.
        /// </summary>
        IEnumerable<string> Dependencies { get; }

        /// <summary>
        /// Receives the controller, which the plug-in uses to register its handlers, commands and
        /// panels.
        /// </summary>
        void Load(IIdeController controller, ILoggingStream log);
        void Unload();

        MetaTextLine QueryChangesLog();
        string QuerySplashImage();
        MetaTextLine QuerySettingsDescriptor();
    }
}
