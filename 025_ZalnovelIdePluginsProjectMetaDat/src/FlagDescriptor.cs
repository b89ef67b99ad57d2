/*
 * Holds a flag set's named items keyed by item name, fills them from a meta-text line's child
 * nodes and offers lookup, add and remove.
 */
using System;
using System.Collections.Generic;
using Zalnovel.Model;
using Zalnovel.Collections;
using Zalnovel.Core;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class FlagDescriptor : Descriptor
	{
		internal void Load(MetaTextLine l, ISet<string> list)
		{
			foreach (var it in l.Nodes)
			{
				var item = new EnumItem();
				item.Name = it.Key;
				// A repeated item name keeps the first occurrence; later duplicates are skipped
				// without error.
				if (FItems.ContainsKey(item.Name))
				{
					continue;
				}
				else
				{
					var val1 = it.KeyValue;
					// No value gives 0; a value starting with "@link" drops the item; any other
					// value goes through Convert.ToInt32, which throws on text that is not a
					// 32-bit integer. Each kept item is also put in the set as
					// "FlagName.ItemName".
					if (string.IsNullOrEmpty(val1))
					{
						item.Value = 0;
						list.Add(Name + "." + item.Name);
						AddItem(item);
					}
					else
					{
						if (val1.StartsWith("@link"))
						{
							continue;
						}
						else
						{
							item.Value = Convert.ToInt32(val1);
							list.Add(Name + "." + item.Name);
							AddItem(item);
						}
					}
				}
			}
		}
		
		public IEnumerable<EnumItem> Items
		{
			get
			{
				return FItems.Values;
			}
		}
		public int ItemsCount
		{
			get
			{
				return FItems.Count;
			}
		}


		public bool IsItemExists(string index)
		{
			return FItems.ContainsKey(index);
		}

		/// <summary>
		/// Dictionary.Add throws if an item with the same name is already present.
		/// </summary>
		public void AddItem(EnumItem item)
		{
			FItems.Add(item.Name, item);
		}

		public bool RemoveItem(EnumItem item)
		{
			var result = FItems.Remove(item.Name);
			return result;
		}

		public bool RemoveItem(string index)
		{
			return FItems.Remove(index);
		}

		public void RemoveItems(IEnumerable<string> indexes)
		{
			foreach (var s in indexes)
				RemoveItem(s);
		}

		public void RemoveItems(IEnumerable<EnumItem> items)
		{
			foreach (var s in items)
				RemoveItem(s);
		}

		public void ClearItems()
		{
			FItems.Clear();
		}

		private readonly Dictionary<string,EnumItem> FItems = new Dictionary<string, EnumItem>();
		
		internal void CopyItemsFrom(FlagDescriptor other)
		{
			other.FItems.Copy(FItems);
		}
	}
}
