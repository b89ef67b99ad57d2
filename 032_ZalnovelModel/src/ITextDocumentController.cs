/*
 * Lets code edit an open text document. It can replace, insert and delete text and whole lines,
 * move the cursor, scroll a position into view and read the document's current lines.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.Model
{

	public interface ITextDocumentController
	{
		void ReplaceText(int x1, int x2, int line, string text);
		void ReplaceText(int x1, int y1, int x2, int y2, String text);
		void InsertTextAt(int x, int y, string text);
		void InsertText(String text);
		void DeleteLine(int line);
		void SetCursorTo(int line, int column);
		void BringPositionToView(int line, int offset = 0);
		void InsertLineAfter(int x, String p);
		void InsertTextToTheEnd(MetaTextLine line, string text);
		void RemoveLines(int lFrom, int lTo);
		IList<string> Lines { get; }
	}
}
