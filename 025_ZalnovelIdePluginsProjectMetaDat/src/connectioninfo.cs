/*
 * Records whether a connection is mandatory and keeps a mutable list of accepted type names.
 */
using System.Collections.Generic;
using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.ProjectMetaData
{
	public class ConnectionInfo
	{
		public bool IsMandatory{get;set;}

		public List<string> Types
		{
			get
			{
				return FTypes;
			}
		}
		private readonly List<string> FTypes=new List<string>();
	}
}
