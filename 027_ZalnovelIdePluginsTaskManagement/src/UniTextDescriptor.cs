/*
 * Provides two static helpers for derived descriptors that read metatext nodes. One returns a
 * named child's value with surrounding quotes removed, and the other splits a braced list into
 * trimmed items.
 */
using System;

using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
	public class UniTextDescriptor
	{
		protected static string TryGetValue(MetaTextLine l, string property, string dflt = "")
		{
			var val = l.QueryNode(property);
			// A missing child returns dflt, which is an empty string unless the caller passes
			// another value.
			if(val==null) return dflt;
			var q = val.KeyValue;
			if(q.StartsWith("\"") && q.EndsWith("\""))
				return q.Substring(1, q.Length-2);
			else
				return q;
		}

		protected static string[] ParseArrayValue(MetaTextLine gen)
		{
			var x = gen.KeyValue;
			if(x.StartsWith("{")) x = x.Substring(1);
	        if(x.EndsWith("}")) x = x.Substring(0, x.Length-1);
			// An empty list still yields one item; for example, "{}" gives [""], and "{a, b}"
			// gives ["a", "b"].
			var s = x.Split(new[]{','});
			var y = new string[s.Length];
			int n = 0;
			foreach(var z in s) {
				y[n] = z.Trim();
	        	n++;
			}
			return y;
		}
	}
}
