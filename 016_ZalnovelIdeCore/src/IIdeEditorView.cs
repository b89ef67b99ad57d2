/*
 * A view inside an editor that is itself an IMetaTextLoggingStream, so it can be passed as the log
 * to Validate. It keeps its own changed flag and raises events around saving and closing. It holds
 * the LayoutDocument page it sits in.
 */
using System;
using Zalnovel.Docking.Layout;
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
    public interface IIdeEditorView : IMetaTextLoggingStream
    {
        string ViewName { get; }
        bool IsChanged { get; set; }
        bool CanClose();
        bool ValidationNeeded { get; }
        IIdeEditor Editor { get; set; }
        void ConnectObserver(IIdeObserver observer);
        event Action<bool> ModificationStateChanged;
        event Action BeforeSave;
        event Action AfterSave;
        event Action CloseRequest;
        void Validate(IMetaTextLoggingStream log, bool force = false);
        void Save();
        LayoutDocument Page { get; set; }
    }
}
