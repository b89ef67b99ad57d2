/*
 * Deserializes a line tree into a new T through the shared structure selector and casts the
 * result.
 */
namespace Zalnovel.Model
{
    public static class MetaTextObjectLoader
    {
        public static T Deserialize<T>(MetaTextLine root, IMetaTextLoggingStream reporter) where T : new()
        {
            return (T) MetaTextStructureSelector.Instance.Select(typeof (T), root, reporter);
        }
    }
}
