/*
 * Base entity that holds only a settable name for IEntity.
 */
namespace Zalnovel.Model
{
	public class Entity: IEntity
	{

		public string Name
		{
			get;
			set;
		}
	}
}
