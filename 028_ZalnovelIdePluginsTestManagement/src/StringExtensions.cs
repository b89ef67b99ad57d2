using Zalnovel.Core;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	public static class StringExtensions
	{
		/// <summary>
		/// A variable "&lt;x&gt;" or a "?x" pattern name, as MetaText.IsExpression.
		/// </summary>
		public static bool IsExpression(this string s)
		{
			return MetaText.IsExpression(s);
		}

		/// <summary>
		/// An instruction value such as "&lt;regexp: ...&gt;": a bracketed value with a colon.
		/// </summary>
		public static bool IsLambda(this string s)
		{
			return MetaText.IsVariable(s) && s.Contains(":");
		}
	}
}
