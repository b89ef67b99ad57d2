/*
 * Status values a test can be in, including not yet known.
 */
namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public enum TestStatus
	{
		Unknown = 0,
		Failed  = 1,
		Success = 2,
		Running = 3,
	}
}
