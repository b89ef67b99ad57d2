/*
 * Contract for one open editor: it loads, saves and validates a file, runs background actions
 * against it, and jumps to a line and column. ModificationStateChanged and CloseRequest let the
 * host react. CloseRequest carries an EditorInfo, which is the same type the host keeps in Tag.
 */
using System;
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
    public interface IIdeEditor
    {
        string PageName { get; }
        string FileName { get; set; }
        IIdeController Controller { get; set; }
        bool IsChanged { get; }
        
        bool CanClose();
        
        void LoadFile(string name);
        /// <summary>
        /// Force defaults to false in both overloads; this one takes the log to write results into.
        /// </summary>
        void Validate(IMetaTextLoggingStream log, bool force = false);
        void Validate(bool force = false);
        DocumentPage Page { get; }
        void ConnectObserver(IIdeObserver observer);
        void Run(IBackgroundAction action);
        event Action<string> ModificationStateChanged;
        void Save();
        void Locate(int line, int column);
        void AutoFix();
        void Execute(IQuickFixAction action);
        event Action<EditorInfo> CloseRequest;
        EditorInfo Tag { get; set; }
        void Close();
    }
}
