/*
 * Holds one lead entry of a goal: the author id, and the date-time text from when the goal was
 * taken on. LoadFrom reads the date from the node's key value with its surrounding quotes removed,
 * and the id from its AuthorId child.
 */
using System;
using System.Globalization;

using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
	public class GoalAuthor : UniTextDescriptor
	{
		string authorId;
        string assignDateTime;

		public GoalAuthor()
		{}
		
		public GoalAuthor(string id)
		{
			AuthorId = id;
			// The timestamp is formatted in the current culture; GoalDescriptor.IsActive later
			// parses such text with DateTime.TryParse.
			AssignDateTime = DateTime.Now.ToString(CultureInfo.CurrentCulture);
		}
		
		internal void LoadFrom(MetaTextLine i)
		{
			AssignDateTime = i.KeyValue;
			if(AssignDateTime.StartsWith("\"") && AssignDateTime.EndsWith("\""))
				AssignDateTime = AssignDateTime.Substring(1, AssignDateTime.Length-2);
			AuthorId = TryGetValue(i, "AuthorId", "");
		}
		
		
		public string AuthorId {
			get { return authorId; }
			set { authorId = value; }
		}
		
		public string AssignDateTime {
			get { return assignDateTime; }
			set { assignDateTime = value; }
		}
	}
}
