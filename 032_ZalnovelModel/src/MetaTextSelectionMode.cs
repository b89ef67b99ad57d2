/*
 * Names which part of a meta text line a selection or message refers to.
 */
namespace Zalnovel.Model
{
	public enum MetaTextSelectionMode
	{
		Key,
		Value,
		AllText,
		Ident,
		None,
		Line,
		Default,
		Everything,
		All,
		AllChildren,
		Construction,
		GetValue,
		MessageMode,
		StringPoint
	}
}
