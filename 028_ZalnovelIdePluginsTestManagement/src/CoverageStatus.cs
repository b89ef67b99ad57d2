namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// Coverage of a checklist item, from best to worst.
	/// </summary>
	public enum CoverageStatus
	{
		Ok,
		Warning,
		Error
	}
}
