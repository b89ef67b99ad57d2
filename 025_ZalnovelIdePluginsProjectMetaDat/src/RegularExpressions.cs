using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// Highlighting patterns for the code editors, matching every message and enumeration item
	/// name known to WorkspaceData. They are rebuilt after the workspace is scanned.
	/// </summary>
	public static class RegularExpressions
	{
		public static Regex MessagesRe { get; private set; }
		public static Regex EnumsRe { get; private set; }

		static RegularExpressions()
		{
			RebuildRegularExpressions();
		}

		public static void RebuildRegularExpressions()
		{
			MessagesRe = Create(WorkspaceData.Messages);
			EnumsRe = Create(WorkspaceData.Enumerations);
		}

		/// <summary>
		/// Longer names come first, so "A.Ping" is not cut short by "A.P"; an empty set matches
		/// nothing.
		/// </summary>
		private static Regex Create(IEnumerable<string> names)
		{
			var list = names.OrderByDescending(x => x.Length).Select(Regex.Escape).ToList();
			return new Regex(list.Count == 0 ? "(?!)" : @"\b(" + string.Join("|", list) + @")\b", RegexOptions.Compiled);
		}
	}
}
