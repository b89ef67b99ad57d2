/*
 * Product descriptor holding a name and the set of requirement names.
 */
using System.Collections.Generic;

namespace Zalnovel.Model
{
    public class ProductDescriptor : Descriptor
    {
        private string FProductName;
        private HashSet<string> FRequirements;
        public string ProductName
        {
            get => FProductName;
            set => FProductName = value;
        }
        /// <summary>
        /// Filled with the key names of the children under "Requirements", or null when that child
        /// is missing.
        /// </summary>
        [SubKeyChildNamesSelectorAttribute("Requirements")]
        public HashSet<string> Requirements
        {
            get => FRequirements;
            set => FRequirements = value;
        }
    }
}
