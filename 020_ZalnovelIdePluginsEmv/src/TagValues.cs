using System.Windows.Media;

namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// One row of the comparer: a tag with its value in the first and in the second dump (null where
    /// the dump lacks it).
    /// </summary>
    public class TagValues
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Value1 { get; set; }
        public string Length1 { get; set; }
        public string Value2 { get; set; }
        public string Length2 { get; set; }

        /// <summary>
        /// Rows whose two values differ are red.
        /// </summary>
        public Brush GetForeground()
        {
            return Value1 == Value2 ? Brushes.Black : Brushes.Red;
        }

        public override string ToString()
        {
            return Name + "\t" + Description + "\t" + Length1 + "\t" + Value1 + "\t" + Length2 + "\t" + Value2;
        }
    }
}
