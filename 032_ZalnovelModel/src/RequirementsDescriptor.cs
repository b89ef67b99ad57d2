/*
 * Requirements descriptor with prefix, group, a raw requirements line and nested descriptors of
 * the same type, forming a tree.
 */
using System.Collections.Generic;

namespace Zalnovel.Model
{
    public class RequirementsDescriptor : Entity
    {
        /// <summary>
        /// Created once with the object and exposed without a setter, so callers fill it in place.
        /// </summary>
        private readonly List<RequirementsDescriptor> FChildren = new List<RequirementsDescriptor>();
        private string FPrefix;
        private MetaTextLine FRequirementsList;
        private string FGroup;
        public string Prefix
        {
            get => FPrefix;
            set => FPrefix = value;
        }
        [SubKeySelectorAttribute("Requirements")]
        public MetaTextLine RequirementsList
        {
            get => FRequirementsList;
            set => FRequirementsList = value;
        }
        public string Group
        {
            get => FGroup;
            set => FGroup = value;
        }
        public List<RequirementsDescriptor> Children
        {
            get
            {
                return FChildren;
            }
        }
    }
}
