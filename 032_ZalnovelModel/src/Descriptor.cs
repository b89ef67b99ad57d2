namespace Zalnovel.Model
{
	/// <summary>
	/// Descriptors describe a goal.
	/// </summary>
	public class Descriptor: Entity
	{
		/// <summary>
		/// The description of the goal.
		/// </summary>
		public string Goal
		{
			get { return FGoal; }
			set { FGoal = value; }
		}

		private string FGoal;

		/// <summary>
		/// A goal generation.
		/// </summary>
		public int Generation
		{
			get { return FGeneration; }
			set { FGeneration = value; }
		}

		private int FGeneration;
	}

}
