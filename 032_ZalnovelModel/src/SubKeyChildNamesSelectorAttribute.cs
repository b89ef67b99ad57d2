/*
 * Attribute that fills a property with the child key names under the given key.
 */
namespace Zalnovel.Model
{
    public class SubKeyChildNamesSelectorAttribute : MetaTextSelectAttribute
    {
        public SubKeyChildNamesSelectorAttribute(string name) : base(new SubKeyChildNamesSelector(name))
        {
        }
    }
}
