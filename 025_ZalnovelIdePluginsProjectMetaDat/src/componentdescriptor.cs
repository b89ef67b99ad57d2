/*
 * Descriptor for a component that collects its dependencies as pairs of component name and goal.
 */
using System.Collections.Generic;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class ComponentDescriptor : Descriptor
	{
		public void AddDependency(string name, string goal)
		{
			Dependencies.Add(new DependencyInfo(name,goal));
		}

		
		public List<DependencyInfo> Dependencies = new List<DependencyInfo>();
	}
}
