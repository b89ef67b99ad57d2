namespace Zalnovel.Model
{
	/// <summary>
	/// Items describe a data element with a value.
	/// </summary>
	/// <typeparam name="T">An item value type.</typeparam>
	public class Item<T>: Entity
	{
		/// <summary>
		/// The item description.
		/// </summary>
		public string Description
		{
			get { return FDescription; }
			set { FDescription = value; }
		}

		private string FDescription;

		/// <summary>
		/// The item value.
		/// </summary>
		public T Value
		{
			get { return FItemValue; }
			set { FItemValue = value; }
		}

		T FItemValue;
	}
}
