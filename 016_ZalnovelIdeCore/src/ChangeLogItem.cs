/*
 * Plain data holder for one changelog entry: the date kept as text, the message, a component
 * defaulting to Core, and a kind defaulting to Improvement. The setters raise no change
 * notification, so bound views do not see later edits.
 */
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
	public class ChangeLogItem
	{
		private ChangeKind FKind;
		private string FDate;
		private string FText;
		private string FComponent;

		public ChangeLogItem(string dt, string text, string component = "Core", ChangeKind kind = ChangeKind.Improvement)
		{
			Date = dt;
			Text = text;
			Kind = kind;
			Component = component;
		}

		public ChangeKind Kind
		{
			get { return FKind; }
			set { FKind = value; }
		}

		public string Date
		{
			get { return FDate; }
			set { FDate = value; }
		}

		public string Text
		{
			get { return FText; }
			set { FText = value; }
		}

		public string Component
		{
			get { return FComponent; }
			set { FComponent = value; }
		}
	}
}
