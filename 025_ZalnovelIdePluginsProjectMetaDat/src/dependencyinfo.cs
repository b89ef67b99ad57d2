/*
 * Pairs a component name with a goal and prints them as "component : goal".
 */
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class DependencyInfo
	{
		public DependencyInfo(string component, string goal)
		{
			Component = component;
			Goal = goal;
		}
		public string Component{get;set;}
		
		public string Goal{get;set;}
		
		public override string ToString()
		{
			return Component + " : " + Goal;
		}
	}
}
