/*
 * Holds an enumeration's items keyed by name, fills them from a meta-text line and maps numeric
 * values back to qualified item names. EnumItem pairs a name with a 64-bit value.
 */
using System;
using System.Collections.Generic;
using Zalnovel.Model;
using Zalnovel.Collections;
using Zalnovel.Core;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class EnumDescriptor : Descriptor
	{
		public void Load(MetaTextLine l, ISet<string> list)
		{
			foreach (var it in l.Nodes)
			{
				var item = new EnumItem();
				item.Name = it.Key;
				// A repeated name keeps the first item; the item is stored here before its value
				// is examined.
				if (FItems.ContainsKey(item.Name))
					continue;
				FItems.Add(item.Name,item);
				var val1=it.KeyValue;
				if (string.IsNullOrEmpty(val1)){
					item.Value = 0;
					list.Add(Name + "." + item.Name);
				} else {
					// An "@link" value keeps the item in the map with its Value unassigned but
					// leaves it out of the name set; other values go through the ToInt64
					// extension.
					if (val1.StartsWith("@link")){
					}
					else
					{
						item.Value = val1.ToInt64();
						list.Add(Name + "." + item.Name);	
					}
				}
				
			}
		}
		
		/// <summary>
		/// Text that is not an int comes back unchanged. Otherwise the first item with that value
		/// gives "&lt;Enum.Item&gt;", e.g. "2" with Red = 2 in Color yields "&lt;Color.Red&gt;";
		/// with no match the input comes back.
		/// </summary>
		public string QueryName(string val1)
		{
			int val;
			if (!int.TryParse(val1, out val))
				return val1;
			foreach (var it in FItems.Values)
				if(it.Value == val)
					return '<' + this.Name + '.' + it.Name +'>';
			return val1;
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
		


		
		internal void CopyItemsFrom(EnumDescriptor other)
		{
			other.FItems.Copy(FItems);
		}
	}
	
	public class EnumItem : Item<long>
	{
		public override string ToString()
		{
			return Name + " : " + Value;
		}
	}
}
