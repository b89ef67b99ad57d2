namespace Zalnovel.Model
{
	/// <summary>
	/// Which part of a line a diagnostic targets.
	/// </summary>
	public enum MetaTextSelectionMode
	{
		Key,
		Value,
		AllText,
		Ident
	}
}
