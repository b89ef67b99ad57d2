/*
 * Text document controller that exposes its lines as MetaTextLine items; ReduceIndent's factor
 * defaults to 2.
 */
using System.Collections.Generic;
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
    public interface IMetaTextDocumentController : ITextDocumentController
    {
        IList<MetaTextLine> DocumentLines { get; }
        void ReduceIndent(MetaTextLine l, int factor = 2);
    }
}
