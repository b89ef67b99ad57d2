/*
 * Test doubles for the validators. RecordingStream keeps every logged message so tests can compare
 * its Problems or run the quick fixes a message offers. LinesController stands in for the editor
 * those fixes change, holding the text as a list of lines plus a cursor.
 */
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace TestManagement.Tests
{
    /// <summary>Keeps every message with its file, line, severity and quick fixes.</summary>
    public class RecordingStream : IMetaTextLoggingStream
    {
        public readonly List<(string File, int Line, Severity Severity, string Message, IQuickFixAction[] Fixes)> Messages = new List<(string, int, Severity, string, IQuickFixAction[])>();
        /// <summary>
        /// Node messages take their line from node.Index; messages given no line are stored with
        /// -1.
        /// </summary>
        public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix) => Messages.Add((FileName, node.Index, s, message, quickFix));
        public void RegisterMessage(Severity s, int line, int start, int stop, string message, params IQuickFixAction[] quickFix) => Messages.Add((FileName, line, s, message, quickFix));
        public void RegisterMessage(Severity s, string message, params IQuickFixAction[] quickFix) => Messages.Add((FileName, -1, s, message, quickFix));
        public void RegisterMarker(int line, string message) { }
        public void RegisterRegion(int line, string message) { }
        public string FileName { get; set; }

        /// <summary>Errors and warnings, as "line code".</summary>
        public string[] Problems => Messages.Where(m => m.Severity == Severity.Error || m.Severity == Severity.Warning).Select(m => m.Line + " " + m.Message.Split(' ')[0]).ToArray();

        /// <summary>
        /// Single throws when no message, or more than one, starts with the code.
        /// </summary>
        public (string File, int Line, Severity Severity, string Message, IQuickFixAction[] Fixes) Find(string code) => Messages.Single(m => m.Message.StartsWith(code));
    }

    /// <summary>An editor over a list of lines, as the IDE's text editor is for quick fixes.</summary>
    public class LinesController : ITextDocumentController
    {
        public readonly List<string> Text;
        public int CursorLine, CursorColumn;
        /// <summary>
        /// Carriage returns are dropped before splitting, so "a\r\nb" and "a\nb" both give two
        /// lines.
        /// </summary>
        public LinesController(string text) { Text = new List<string>(text.Replace("\r", "").Split('\n')); }
        public override string ToString() => string.Join("\n", Text);
        /// <summary>
        /// Takes both columns before the line and forwards to the general overload, with that one
        /// line as both start and end.
        /// </summary>
        public void ReplaceText(int x1, int x2, int line, string text) => ReplaceText(x1, line, x2, line, text);
        public void ReplaceText(int x1, int y1, int x2, int y2, string text)
        {
            var before = Text[y1].Substring(0, x1) + text;
            var lines = (before + Text[y2].Substring(x2)).Split('\n');
            Text.RemoveRange(y1, y2 - y1 + 1);
            Text.InsertRange(y1, lines);
            var caret = before.Split('\n');
            CursorLine = y1 + caret.Length - 1;
            CursorColumn = caret[caret.Length - 1].Length;
        }
        public void InsertTextAt(int x, int y, string text) => ReplaceText(x, y, x, y, text);
        public void InsertText(string text) => ReplaceText(CursorColumn, CursorLine, CursorColumn, CursorLine, text);
        public void DeleteLine(int line) => Text.RemoveAt(line);
        public void SetCursorTo(int line, int column) { CursorLine = line; CursorColumn = column; }
        public void BringPositionToView(int line, int offset = 0) { }
        public void InsertLineAfter(int x, string p) => Text.Insert(x + 1, p);
        public void InsertTextToTheEnd(MetaTextLine line, string text) => Text[line.Index] += text;
        public void RemoveLines(int lFrom, int lTo) => Text.RemoveRange(lFrom, lTo - lFrom);
        public IList<string> Lines => Text;
    }
}
