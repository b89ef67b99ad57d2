/*
 * Holds an editor together with its LayoutDocument page as two plain settable properties with no
 * checks, so either may be null.
 */
using System.Windows.Controls;
using Zalnovel.Controls.FastColoredTextBox;
using Zalnovel.Diagnostics;
using Zalnovel.Docking.Layout;
using Zalnovel.Ide.Common;
using Zalnovel.Model;
using Zalnovel.Parsing;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Core
{
    public class EditorInfo
    {
        IIdeEditor editor;
        LayoutDocument page;

        public IIdeEditor Editor { get => editor; set => editor = value; }
        public LayoutDocument Page { get => page; set => page = value; }
    }
}
