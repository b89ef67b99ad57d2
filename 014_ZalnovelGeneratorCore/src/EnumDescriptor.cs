/*
 * Builds an enumeration description from a registry node, turning each child of its "Items" node
 * into an item of child name and value text, in order, and exposing them by index.
 */
using System.Collections.Generic;
using Zalnovel.Model;

namespace Zalnovel.Generator.Core
{
	public class EnumDescriptor : IRawMetaData
	{
		public EnumDescriptor(IRegistryKey data)
		{
			RawData = data;
			IRegistryKey items = data.QueryNode("Items");
			
			int ic = items.NodesCount;
			for (int i = 0; i < ic; i++) {
				IRegistryKey item = items.QueryNode(i);
				EnumItem ei = new EnumItem(item.Name, item.Value.ToString());
				FItems.Add(ei);
			}
			
			IsEditable = !RawData.ToBool("Fixed");
			// SimpleSelector is read only for fixed enums, so it stays false whenever the list is
			// editable.
			if (!IsEditable) SimpleSelector = data.ToBool("SimpleSelector", false);
		}

		public IRegistryKey RawData { get; private set; }
		
		public bool SimpleSelector { get; private set; }
		public bool IsEditable { get; private set; }
		
		public int ItemsCount { get { return FItems.Count; } }

		private readonly List<EnumItem> FItems = new List<EnumItem>();
		public EnumItem QueryItemAt(int index)
		{
			// An index outside 0..ItemsCount-1 throws from the list.
			return FItems[index];
		}
		
		public void AddItem(EnumItem item)
		{
			FItems.Add(item);
		}
	}
}
