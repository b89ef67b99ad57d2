/*
 * Descriptor for a handler that also records a line number.
 */
using Zalnovel.Model;
namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class HandlerDescriptor : Descriptor
	{
		
		public int Line{get;set;}
	}
}
