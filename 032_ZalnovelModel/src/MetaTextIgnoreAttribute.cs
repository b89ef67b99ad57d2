namespace Zalnovel.Model
{
    using Meta;

	/// <summary>
	/// A select attribute without a selector.
	/// </summary>
    public class MetaTextIgnoreAttribute: MetaTextSelectAttribute
    {
		/// <summary>
		/// Passes a null selector, so the selector is always null for an ignored member.
		/// </summary>
		public MetaTextIgnoreAttribute() :
			base(null)
		{
		}
    }
}
