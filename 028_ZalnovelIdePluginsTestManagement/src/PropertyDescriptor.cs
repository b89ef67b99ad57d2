namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// A module property read from module.utx: its name and type ("string" when none is given).
	/// </summary>
	public class PropertyDescriptor
	{
		public string Name { get; set; }
		public string Type { get; set; }
	}
}
