/*
 * Holds a name and a value that only the constructor sets.
 */
namespace Zalnovel.Generator.Core
{
    public class EnumItem
    {
        public EnumItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
