using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.TestManagement
{
	/// <summary>
	/// One row of the run page: a script or "script.dataset" and its state.
	/// </summary>
	public class TestRunItem : ObservableObject
	{
		private string FStatus;

		public string Name { get; set; }

		public string Status
		{
			get { return FStatus; }
			set
			{
				FStatus = value;
				RaisePropertyChanged("Status");
			}
		}
	}

	/// <summary>
	/// The page of a test run: the scripts and data sets with their states, and a button that asks
	/// the run to stop before the next data set. The run calls it from its own thread, so every
	/// change goes through the dispatcher.
	/// </summary>
	public class TestingController : UserControl
	{
		private readonly ObservableCollection<TestRunItem> FTests = new ObservableCollection<TestRunItem>();
		private readonly Dictionary<string, TestRunItem> FIndex = new Dictionary<string, TestRunItem>();
		private readonly Button FBreak = new Button { Content = "Прервать", IsEnabled = false };
		private volatile bool FBreakPressed;

		public TestingController()
		{
			var view = new GridView();
			view.Columns.Add(new GridViewColumn { Header = "Тест", DisplayMemberBinding = new Binding("Name") });
			view.Columns.Add(new GridViewColumn { Header = "Состояние", DisplayMemberBinding = new Binding("Status") });
			var panel = new DockPanel();
			DockPanel.SetDock(FBreak, Dock.Top);
			panel.Children.Add(FBreak);
			panel.Children.Add(new ListView { ItemsSource = FTests, View = view });
			Content = panel;
			FBreak.Click += (s, e) => FBreakPressed = true;
		}

		public bool BreakPressed { get { return FBreakPressed; } }

		public void AddTest(string name)
		{
			Ui(() =>
			{
				var item = new TestRunItem { Name = name, Status = "Ожидает" };
				FIndex[name] = item;
				FTests.Add(item);
			});
		}

		public void StartTest(string name)
		{
			SetStatus(name, "Выполняется");
		}

		public void TestFailed(string name)
		{
			SetStatus(name, "Отказ");
		}

		public void TestFinished(string name)
		{
			SetStatus(name, "Успех");
		}

		public void SetRunState()
		{
			Ui(() =>
			{
				FBreakPressed = false;
				FBreak.IsEnabled = true;
			});
		}

		public void SetCompletedState()
		{
			Ui(() => FBreak.IsEnabled = false);
		}

		private void SetStatus(string name, string status)
		{
			Ui(() =>
			{
				TestRunItem item;
				if (FIndex.TryGetValue(name, out item)) item.Status = status;
			});
		}

		private void Ui(Action action)
		{
			if (Dispatcher.CheckAccess()) action();
			else Dispatcher.Invoke(action);
		}
	}
}
