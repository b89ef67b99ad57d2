/*
 * Gives any model object a name that can be read and set.
 */
namespace Zalnovel.Model
{
	public interface IEntity
	{
		string Name { get; set; }
	}
}
