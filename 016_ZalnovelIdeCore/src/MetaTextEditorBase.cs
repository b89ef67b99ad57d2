/*
 * Keeps an array that maps line numbers to parsed meta-text lines, rebuilt from a root node, and
 * can shift nested lines left.
 */
using System.Collections.Generic;
using System.Linq;
using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Core
{
	public class MetaTextEditorBase : TextEditorBase, IMetaTextDocumentController
	{
		protected MetaTextLine[] FLines;

		protected void BuildIndex(MetaTextLine root)
		{
			FLines[root.Index] = root;
			foreach(var n in root.Nodes) BuildIndex(n);
		}

		protected void UpdateIndex(MetaTextLine root)
		{
			// Sized by LinesCount, so every node's Index must be below it or BuildIndex throws.
			FLines = new MetaTextLine[LinesCount];
			BuildIndex(root);
		}

		public IList<MetaTextLine> DocumentLines
		{
			get { return FLines; }
		}

		public void ReduceIndent(MetaTextLine l, int factor = 2)
		{
			foreach(var n in l.Nodes)
			{
				// Drops the first factor characters (default 2); a shorter line makes Substring
				// throw.
				ReplaceText(0, n.Index, n.Value.Length, n.Index, n.Value.Substring(factor));
				ReduceIndent(n, factor);
			}
		}
	}
}
