using Zalnovel.Model;
using Zalnovel.Refactoring;

namespace Zalnovel.Ide.Plugins.TestManagement.QuickFixes
{
	/// <summary>
	/// Replaces the value of a line: 003's ChangeKeyValueQuickFix under the forms the validators use.
	/// </summary>
	public class QuickFixUpdateValue : ChangeKeyValueQuickFix
	{
		public QuickFixUpdateValue(MetaTextLine line, string caption, string value)
			: base(caption, value, line)
		{
		}

		/// <summary>
		/// The caption is completed with the value, e.g. "Исправить режим фильтрации на Include".
		/// </summary>
		public QuickFixUpdateValue(string caption, MetaTextLine line, string value)
			: base(caption + " " + value, value, line)
		{
		}

		public QuickFixUpdateValue(MetaTextLine line, string value)
			: base("Изменить на " + value, value, line)
		{
		}
	}
}
