namespace Zalnovel.Generator.Core
{
    /// <summary>
    /// Metadata handed to a property row editor (enum, flags or reference descriptor).
    /// </summary>
    public interface IRawMetaData
    {
    }
}
