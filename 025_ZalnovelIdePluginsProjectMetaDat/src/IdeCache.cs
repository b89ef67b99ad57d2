using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Zalnovel.Model;
using Zalnovel.Parsing;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Process-wide cache of what is read from workspace files. An entry is kept per type and file
	/// and is read again once the file's write time changes.
	/// </summary>
	public static class IdeCache
	{
		private static readonly Dictionary<string, KeyValuePair<DateTime, object>> FEntries = new Dictionary<string, KeyValuePair<DateTime, object>>();

		/// <summary>
		/// T is read by its static Load(string) method, as ModuleDescriptor, SchemeDescriptor and
		/// ProcedureDescriptor declare it.
		/// </summary>
		public static T QueryDescriptor<T>(string file)
		{
			return (T)Query(typeof(T).FullName, file, () => typeof(T).GetMethod("Load", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null).Invoke(null, new object[] { file }));
		}

		/// <summary>
		/// A missing or unreadable file gives an empty root; a null reporter discards messages.
		/// </summary>
		public static MetaTextLine LoadMetaText(string file, IMetaTextLoggingStream reporter)
		{
			return (MetaTextLine)Query("", file, () => MetaTextParser.ParseFile(file, reporter) ?? new MetaTextLine(0, ""));
		}

		private static object Query(string kind, string file, Func<object> load)
		{
			var key = kind + "|" + file;
			var time = File.GetLastWriteTimeUtc(file);
			lock (FEntries)
			{
				KeyValuePair<DateTime, object> entry;
				if (FEntries.TryGetValue(key, out entry) && entry.Key == time) return entry.Value;
			}
			var value = load();
			lock (FEntries) FEntries[key] = new KeyValuePair<DateTime, object>(time, value);
			return value;
		}
	}
}
