using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Adds the Message.SourceId check, accepting any value until it is edited.
	/// </summary>
	public class QuickFixSourceId : QuickFixControlParameter
	{
		public QuickFixSourceId(MetaTextLine kind)
			: base(kind, "SourceId", "*")
		{
		}
	}
}
