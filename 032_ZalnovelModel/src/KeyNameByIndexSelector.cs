using System;

namespace Zalnovel.Model
{
    using Meta;

	/// <summary>
	/// Select a subnode's name from the single node.
	/// </summary>
    public class KeyNameByIndexSelector: IMetaTextSelector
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
		/// Select a subnode's name from the single node.
		/// </summary>
		public object Select(Type t, MetaTextLine root, IMetaTextLoggingStream reporter)
        {
            // A negative Index is not guarded and would throw from the list indexer rather than
            // fall through.
            if (Index < root.Nodes.Count)
                return root.Nodes[Index].Key;
            // Only a mandatory selector reports a missing subnode; the message is attached to the
            // root line, since the child does not exist.
            if (IsMandatory != null)
                DiagnosticsExtensions.RegisterMessage(reporter, MetaTextSelectionMode.Key, root, IsMandatory);
            // Null means the subnode is absent, whether or not it was reported.
            return null;
        }

		/// <summary>
		/// Keys are returned as read; unlike the value selector, the requested type t is not used
		/// for conversion.
		/// </summary>
		public KeyNameByIndexSelector(int index, Inspection ismandatory) { Index = index; IsMandatory = ismandatory; }
		public KeyNameByIndexSelector(int index) { Index = index; }
    }

	public class MetaTextSelectAttribute: Attribute
	{
		public MetaTextSelectAttribute(IMetaTextSelector selector) { Selector = selector; }

		public IMetaTextSelector Selector
		{
			get; set;
		}
	}

	public class KeyNameByIndexSelectorAttribute: MetaTextSelectAttribute
	{
		/// <summary>
		/// Built without an inspection, so a missing subnode through this attribute is never
		/// reported.
		/// </summary>
		public KeyNameByIndexSelectorAttribute(int index): base(new KeyNameByIndexSelector(index)) { }
	}
}
