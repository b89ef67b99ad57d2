// Stand-in for the maker's Zalnovel.Ide.Common library: a logging stream that forwards every call to its listeners (016 DocumentEditor, 028 CheckListViewer).
using System.Collections.Generic;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Controls
{
    public class IdeLoggingStream : IMetaTextLoggingStream
    {
        private readonly List<IMetaTextLoggingStream> FListeners = new List<IMetaTextLoggingStream>();
        private string FFileName;

        public void AddListener(IMetaTextLoggingStream listener)
        {
            lock (FListeners) FListeners.Add(listener);
        }

        public void RemoveListener(IMetaTextLoggingStream listener)
        {
            lock (FListeners) FListeners.Remove(listener);
        }

        private IMetaTextLoggingStream[] Listeners
        {
            get { lock (FListeners) return FListeners.ToArray(); }
        }

        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
        {
            foreach (var l in Listeners) l.RegisterMessage(s, mode, node, message, quickFix);
        }

        public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
        {
            foreach (var l in Listeners) l.RegisterMessage(s, line, start, stop, error, quickFix);
        }

        public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
        {
            foreach (var l in Listeners) l.RegisterMessage(s, error, quickFix);
        }

        public void RegisterMarker(int line, string message)
        {
            foreach (var l in Listeners) l.RegisterMarker(line, message);
        }

        public void RegisterRegion(int line, string message)
        {
            foreach (var l in Listeners) l.RegisterRegion(line, message);
        }

        public string FileName
        {
            get { return FFileName; }
            set
            {
                FFileName = value;
                foreach (var l in Listeners) l.FileName = value;
            }
        }
    }
}
