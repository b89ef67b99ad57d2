using System;

namespace Zalnovel.Model
{
    using Meta;

	/// <summary>
	/// Select a subnode's value from the single node.
	/// </summary>
    public class KeyValueByIndexSelector: IMetaTextSelector
    {
		/// <summary>
		/// Since a subnode is selected via index, this is the subnode's index.
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// Optional mandatory inspection attribute.
		/// </summary>
		public Inspection IsMandatory { get; set; }

		/// <summary>
		/// Select a subnode's value from the single node.
		/// If the value is missing, it's null.
		/// </summary>
		public object Select(Type t, MetaTextLine root, IMetaTextLoggingStream reporter)
        {
            // Index must be non-negative; only the upper bound is checked before the value is
            // converted to the requested type t.
            if (Index < root.Nodes.Count)
                return MetaTextTypeConverter.Convert(t, root.Nodes[Index].KeyValue);
            // A missing mandatory subnode is reported against the root line in key mode.
            if (IsMandatory != null)
                DiagnosticsExtensions.RegisterMessage(reporter, MetaTextSelectionMode.Key, root, IsMandatory);
            return null;
        }

		public KeyValueByIndexSelector(int index, Inspection ismandatory) { Index = index; IsMandatory = ismandatory; }
		public KeyValueByIndexSelector(int index) { Index = index; }
    }

	public class KeyValueByIndexSelectorAttribute: MetaTextSelectAttribute
	{
		/// <summary>
		/// Carries no inspection, so a missing value silently yields null.
		/// </summary>
		public KeyValueByIndexSelectorAttribute(int index): base(new KeyValueByIndexSelector(index)) { }
	}
}
