namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// The build info.
	/// </summary>
	internal static class BuildInfo
	{
		#region Public Properties

		/// <summary>
		/// Gets the build id.
		/// </summary>
		public static string BuildId { get { return "20171225120655"; } }

		#endregion
	}
}
