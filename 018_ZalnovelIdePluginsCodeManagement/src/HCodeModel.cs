/*
 * Helpers over a MetaTextLine tree: collect a section's non-keyword child keys, and climb to the
 * line whose parent is Receive.
 */
using System.Collections;
using System.Collections.Generic;
using Zalnovel.Model;
using Zalnovel.Core;
using H = Zalnovel.Core.MetaTextHelpers;

namespace Zalnovel.Ide.Plugins.CodeManagement
	{
	public static class HCodeModel
		{
		public static IList<string> FindActivatorsInSection(MetaTextLine section)
			{
			var items = new List<string>();
			foreach (var l in section.Nodes) {
				if (H.IsKeyword(l.Key)) {
					continue;
				}
				
				items.Add(l.Key);
			}
					
			return items;
			}

		public static MetaTextLine FallbackToReceiveSection(MetaTextLine l)
			{
			// With no Receive ancestor the loop ends at the root and returns it; null input
			// returns null.
			while(l!=null && l.Parent != null && l.Parent.Key != "Receive"){
				l=l.Parent;
			}
			return l;
			}
		}
	}
