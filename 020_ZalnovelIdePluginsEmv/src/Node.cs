/*
 * Holds one decoded row as display strings fixed at construction; ToString joins them with tabs in
 * tag, name, length, value order for copying rows as text.
 */
namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// One row of a decoded tag tree.
    /// </summary>
    public class Node
    {
        public Node(string tag, string name, string value, string length)
        {
            Tag = tag;
            Name = name;
            Value = value;
            Length = length;
        }

        public string Tag { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
        public string Length { get; private set; }

        public override string ToString()
        {
            return Tag + "\t" + Name + "\t" + Length + "\t" + Value;
        }
    }
}
