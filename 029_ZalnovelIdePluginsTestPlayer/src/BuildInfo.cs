namespace Zalnovel.Ide.Plugins.TestPlayer
{
	internal static class BuildInfo
	{
		/// Gets an identifier for this build.
		/// Build identifiers are in format YYYYMMDDHHmmss.
		public static string BuildId
		{
			// This value is fixed in code and stays the same between runs.
			get { return "20171106215644"; }
		}
	}
}
