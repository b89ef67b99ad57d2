/*
 * Maps plan-step status text to PlanStepStatus, and drives a test-progress control that shows
 * result counts as chart slices plus a tested percentage. The constructor binds the Nodes list as
 * the chart's items source. UpdateProgress then refills that same list, refreshes the view and
 * recomputes the labels.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System;
using System.Windows.Media.Animation;

namespace Zalnovel.Ide.Plugins.TestPlayer
{
	public static class StringExtensions
	{
		public static Zalnovel.Console.PlanStepStatus ToPlanStepStatus(this string s)
		{
			// Only the text before the first comma is compared, so "Fail,3" maps to Fail; a comma
			// at index 0 leaves the string whole.
			int comma = s.IndexOf(",", StringComparison.Ordinal);
			if (comma > 0)
			{
				s = s.Substring(0, comma);
			}
			// Matching is exact and case-sensitive, and any other text gives Unknown.
			return s == null ? Zalnovel.Console.PlanStepStatus.Unknown : (s == "Success" ? Zalnovel.Console.PlanStepStatus.Success : (s == "Planned" ? Zalnovel.Console.PlanStepStatus.Planned : (s == "Skipped" ? Zalnovel.Console.PlanStepStatus.Skipped : (s == "Fail" ? Zalnovel.Console.PlanStepStatus.Fail : (s == "NotApplicable" ? Zalnovel.Console.PlanStepStatus.NotApplicable : (s == "Active" ? Zalnovel.Console.PlanStepStatus.Active : Zalnovel.Console.PlanStepStatus.Unknown))))));
		}
	}
}
namespace Zalnovel.Ide.Plugins.TestPlayer
{
	public partial class TestingProgress : UserControl
	{
		public List<TestStatNode> Nodes
		{
			get;
			set;
		}

		public TestingProgress()
		{
			this.InitializeComponent();
			this.Nodes = new List<TestStatNode>();
			// Binding this list instance lets UpdateProgress refill it in place rather than
			// reassign the source.
			this.pieData.ItemsSource = this.Nodes;
		}

		public void UpdateProgress(int torun, int failed, int success, int bypass, int warning)
		{
			this.Nodes.Clear();
			this.Nodes.Add(TestingProgress.MakeNode("\u0443\u0441\u043f\u0435\u0448\u043d\u043e", success));
			this.Nodes.Add(TestingProgress.MakeNode("\u043f\u0440\u043e\u0432\u0430\u043b\u0435\u043d\u043e", failed));
			this.Nodes.Add(TestingProgress.MakeNode("\u043f\u0440\u0435\u0434\u0443\u043f\u0440\u0435\u0436\u0434\u0435\u043d\u0438\u0435", warning));
			this.Nodes.Add(TestingProgress.MakeNode("\u043f\u0440\u043e\u043f\u0443\u0449\u0435\u043d\u043e", bypass));
			this.Nodes.Add(TestingProgress.MakeNode("\u043e\u0441\u0442\u0430\u043b\u043e\u0441\u044c", torun));
			// A plain List raises no change notifications, so the view must be refreshed after the
			// list is refilled.
			this.pieData.Refresh();
			double total = torun + failed + success + bypass + warning;
			double tested = failed + success + bypass + warning;
			// For example, torun 2 with the other counts summing to 6 gives total 8 and tested 6,
			// so 75% is shown; the details read "2/8" followed by 25%.
			double testedShare = tested / total;
			this.lPercent.Content = testedShare.ToString("P");
			this.lDetails.Text = (total - tested).ToString() + "/" + total.ToString() + " \u043d\u0435 \u043f\u0440\u043e\u0442\u0435\u0441\u0442\u0438\u0440\u043e\u0432\u0430\u043d\u043e, " + (1 - testedShare).ToString("P");
		}

		/// <summary>
		/// The label puts the count before the name, so each slice shows its number.
		/// </summary>
		private static TestStatNode MakeNode(string name, int count)
		{
			return new TestStatNode
			{
				Name = count.ToString() + " " + name,
				Count = count
			};
		}
	}
}
namespace Zalnovel.Ide.Plugins.TestPlayer
{
	public class TestStatNode
	{
		public int Count
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}
	}
}
