/*
 * Builds a quick fix action for a given meta text line.
 */
namespace Zalnovel.Model
{
	public interface IQuickFixActionFactory
	{
		IQuickFixAction Create(MetaTextLine root);
	}
}
