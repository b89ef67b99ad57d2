/*
 * Holds a flat record of a goal's display values: id, name, status, leader, tags as a single
 * string, supporter and unit. It is filled by one of two constructors and read through plain
 * properties.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement
{
	public class GoalItem
	{
		string goal;
		string name;
		GoalStatus status;
		string leader;
		string tags;
		string supporter;
		string unit;
		
		

		public GoalItem(string goal, string name, GoalStatus status, string leader, string tags, string supporter, string unit)
		{
			Goal = goal;
			Name = name;
			Status = status;
			Leader = leader;
			Tags = tags;
			Supporter = supporter;
			Unit = unit;
		}
		
		/// <summary>
		/// This overload leaves Unit null; the seven-argument constructor sets it.
		/// </summary>
		public GoalItem(string goal, string name, GoalStatus status, string leader, string tags, string supporter)
		{
			Goal = goal;
			Name = name;
			Status = status;
			Leader = leader;
			Tags = tags;
			Supporter = supporter;
		}

		public string Goal {
			get { return goal; }
			set { goal = value; }
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		public GoalStatus Status {
			get { return status; }
			set { status = value; }
		}

		public string Leader {
			get { return leader; }
			set { leader = value; }
		}

		public string Tags {
			get { return tags; }
			set { tags = value; }
		}

		public string Supporter {
			get { return supporter; }
			set { supporter = value; }
		}

		public string Unit {
			get { return unit; }
			set { unit = value; }
		}
	}
}
