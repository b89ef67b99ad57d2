using Zalnovel.Model;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Adds the Message.TargetId check, accepting any value until it is edited.
	/// </summary>
	public class QuickFixTargetId : QuickFixControlParameter
	{
		public QuickFixTargetId(MetaTextLine kind)
			: base(kind, "TargetId", "*")
		{
		}
	}
}
