using Zalnovel.Model;

namespace Zalnovel.Generator.Core
{
    /// <summary>
    /// Group of template descriptors.
    /// </summary>
    public class GroupDescriptor : Entity
    {
    }
}
