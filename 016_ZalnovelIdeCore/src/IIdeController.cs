/*
 * This is the IDE surface that plugins and editors call into. It hosts docked documents and
 * panels, menus, the main progress bar and status text, options, plugins and background actions.
 * Editing and running handlers are registered against a mask and fetched back with a mask, which
 * links file kinds to an IIdeEditorFactory or an IBackgroundActionFactory. RunInUiThread takes a
 * delegate to execute on the UI thread.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Model;


namespace Zalnovel.Ide.Core
{
    public interface IIdeController
    {
        void AddDocument(LayoutDocument doc);
        EditorInfo AddDocument(string fileName, IIdeEditorFactory factory);
        void AddPanel(string perspectives, LayoutAnchorable doc, bool bUp);
        void ShowToUser(LayoutDocument doc);
        MenuItem QueryNamedMenuItem(string name);
        ILoggingStream MainLoggingStream { get; }
        /// <summary>
        /// ShowMainProgress takes the maximum, SetMainProgress then sets a value within it, and
        /// HideMainProgress ends the display.
        /// </summary>
        void ShowMainProgress(int max);
        void HideMainProgress();
        void SetMainProgress(int value);
        void SetStatusText(string s);
        IEnumerable<IIdePlugIn> Plugins { get; }
        string QueryOption(string name);
        MetaTextLine QueryOptions();
        void SetOption(string name, string value);
        void AddBackgroundAction(IBackgroundAction action);
        string QueryTemporaryFileName(string ext);
        IIdePlugIn QueryPlugin(string name);
        void RegisterPluginCommand(IPluginCommand command);
        void AddToRecentFileList(IRecentFile file);
        void RegisterEditingHandler(string mask, IIdeEditorFactory handler);
        void RegisterRunningHandler(string mask, IBackgroundActionFactory handler);
        IIdeEditorFactory QueryEditingHandler(string mask);
        IBackgroundActionFactory QueryRunningHandler(string mask);
        IIdeObserver Observer { get; }
        void SaveAll();
        void ShowBackgroundActionsPanel();
        void AddAction(IBackgroundAction action, ILoggingStream stream);
        void RunInUiThread(System.Action d);
    }
}
