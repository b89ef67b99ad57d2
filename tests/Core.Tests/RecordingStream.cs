using System.Collections.Generic;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Core.Tests
{
    /// <summary>Keeps every message a validator or the parser reports, with its line.</summary>
    public class RecordingStream : IMetaTextLoggingStream
    {
        public readonly List<(int Line, string Message, IQuickFixAction[] Fixes)> Messages = new List<(int, string, IQuickFixAction[])>();
        /// <summary>
        /// A message tied to a parsed node is stored under that node's Index, so it compares with
        /// the same line numbers as the positional overload below.
        /// </summary>
        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix) => Messages.Add((node.Index, message, quickFix));
        public void RegisterMessage(Severity s, int line, int start, int stop, string message, params IQuickFixAction[] quickFix) => Messages.Add((line, message, quickFix));
        public void RegisterMessage(Severity s, string message, params IQuickFixAction[] quickFix) => Messages.Add((-1, message, quickFix));
        public void RegisterMarker(int line, string message) { }
        public void RegisterRegion(int line, string message) { }
        public string FileName { get; set; }
    }

    /// <summary>An editor over a list of lines, as the IDE's text editor is for quick fixes.</summary>
    public class LinesController : ITextDocumentController
    {
        public readonly List<string> Text;
        /// <summary>
        /// Splits on '\n' only, so a text with "\r\n" keeps a trailing '\r' on every line except
        /// the last.
        /// </summary>
        public LinesController(string text) { Text = new List<string>(text.Split('\n')); }
        /// <summary>
        /// Replaces columns x1 up to but not including x2 on one line; for "abcd" with x1 = 1, x2 =
        /// 3 and text "Z" the line becomes "aZd".
        /// </summary>
        public void ReplaceText(int x1, int x2, int line, string text) => Text[line] = Text[line].Substring(0, x1) + text + Text[line].Substring(x2);
        public void ReplaceText(int x1, int y1, int x2, int y2, string text) => throw new System.NotSupportedException();
        public void InsertTextAt(int x, int y, string text) => Text[y] = Text[y].Insert(x, text);
        public void InsertText(string text) => throw new System.NotSupportedException();
        public void DeleteLine(int line) => Text.RemoveAt(line);
        public void SetCursorTo(int line, int column) { }
        public void BringPositionToView(int line, int offset = 0) { }
        /// <summary>
        /// Inserts after index x; x = -1 puts the new line first.
        /// </summary>
        public void InsertLineAfter(int x, string p) => Text.Insert(x + 1, p);
        public void InsertTextToTheEnd(MetaTextLine line, string text) => Text[line.Index] += text;
        public void RemoveLines(int lFrom, int lTo) => Text.RemoveRange(lFrom, lTo - lFrom);
        /// <summary>
        /// Returns the same list as Text rather than a copy, so edits made through either one show
        /// in both.
        /// </summary>
        public IList<string> Lines => Text;
    }
}
