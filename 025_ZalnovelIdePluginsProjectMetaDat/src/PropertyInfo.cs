using System.Collections.Generic;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	/// <summary>
	/// A module property: whether it is mandatory, its default value (null when none) and type.
	/// </summary>
	public class PropertyInfo
	{
		public bool IsMandatory { get; set; }
		public string DefaultValue { get; set; }
		public string PropertyType { get; set; }
	}

	/// <summary>
	/// A sub-scheme instance of a module and the type names it accepts.
	/// </summary>
	public class SubSchemeInstanceInfo
	{
		public readonly List<string> Types = new List<string>();
	}
}
