/*
 * Base for long-running IDE actions: a subclass overrides Run. Start runs it on a new thread, and
 * StartSync runs it on the caller's thread. RunThread wraps Run, moving State from Idle to Running
 * and then to Completed or Canceled, raising TaskStarted and TaskFinished, and logging progress.
 * LoggingStream must be set before either start method, because RunThread uses it first.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Zalnovel.Diagnostics;
using Zalnovel.Meta;
using Zalnovel.Model;

namespace Zalnovel.Ide.Core
{
	public class BackgroundActionBase : ObservableObject, IBackgroundAction
	{
		public event Action TaskFinished;
		public event Action<IBackgroundAction> RequestRemove;
		public event Action TaskStarted;

		protected BackgroundActionBase()
		{
			State = BackgroundActionState.Idle;
			AutoShowLog = false;
			Image = "pack://application:,,,/Zalnovel.Ide;component/gears.png";
		}

		private ICommand FStopCommand;
		/// <summary>
		/// Built once on first read; whether it can execute follows CanStop.
		/// </summary>
		public ICommand StopCommand
		{
			get
			{
				return FStopCommand ?? (
					FStopCommand = new RelayCommand(param => Stop(), param => CanStop()));
			}
		}

		private string FImage;
		public string Image
		{
			get { return FImage; }
			protected set { FImage = value; }
		}

		private ICommand FDeleteCommand;
		/// <summary>
		/// Enabled only after the action has Completed or been Canceled; executing it raises
		/// RequestRemove with this instance.
		/// </summary>
		public ICommand DeleteCommand
		{
			get
			{
				return FDeleteCommand ?? (
					FDeleteCommand = new RelayCommand(param => Delete(),
						param => FState == BackgroundActionState.Completed || FState == BackgroundActionState.Canceled));
			}
		}

		private void Delete()
		{
			if (RequestRemove != null)
				RequestRemove(this);
		}

		protected virtual bool CanStop()
		{
			return true;
		}

		private string FName;
		public string Name
		{
			get { return FName; }
			protected set
			{
				FName = value;
				RaisePropertyChanged("Name");
			}
		}

		private int FStagesCount;
		public int StagesCount
		{
			get { return FStagesCount; }
			protected set
			{
				FStagesCount = value;
				RaisePropertyChanged("StagesCount");
			}
		}

		private int FStage;
		public int Stage
		{
			get { return FStage; }
			protected set
			{
				FStage = value;
				RaisePropertyChanged("Stage");
			}
		}

		private string FDetails;

		public string Details
		{
			get { return FDetails; }
			protected set
			{
				FDetails = value;
				RaisePropertyChanged("Details");
				LoggingStream.RegisterMessage(Severity.Chat, value);
				DoEvents();
			}
		}

		private bool FAutoShowLog;
		public bool AutoShowLog
		{
			get { return FAutoShowLog; }
			protected set { FAutoShowLog = value; }
		}

		/// <summary>
		/// Invokes an empty action synchronously at Background priority on the calling thread's
		/// dispatcher, so queued work of higher priority, such as UI rendering, runs first. On the
		/// thread made by Start, CurrentDispatcher is that thread's own dispatcher, not the UI one.
		/// </summary>
		public static void DoEvents()
		{
			Dispatcher.CurrentDispatcher.Invoke(
				DispatcherPriority.Background, new Action(() => {}));
		}

		private BackgroundActionState FState;
		public BackgroundActionState State
		{
			get { return FState; }
			protected set
			{
				FState = value;
				RaisePropertyChanged("State");
			}
		}

		private Thread FThread;
		private ILoggingStream FLoggingStream;

		public ILoggingStream LoggingStream
		{
			get { return FLoggingStream; }
			set { FLoggingStream = value; }
		}

		public void Start()
		{
			// Only an Idle action starts; RunThread leaves State as Completed or Canceled, so a
			// finished action does not run again.
			if (State == BackgroundActionState.Idle)
			{
				// TaskStarted, TaskFinished and property notifications then fire on this new
				// thread.
				FThread = new Thread(RunThread);
				FThread.Start();
			}
		}

		public void StartSync()
		{
			if (State == BackgroundActionState.Idle)
			{
				RunThread();
			}
		}

		public void Pause()
		{
			if (State == BackgroundActionState.Running)
			{
			}
		}

		public void Resume()
		{
		}

		/// <summary>
		/// Aborts the thread that Start made. After StartSync there is no thread, and nothing is stopped.
		/// </summary>
		public void Stop()
		{
			if (State == BackgroundActionState.Running && FThread != null)
			{
				// Set before aborting; the ThreadAbortException handler in RunThread sets Canceled
				// again and logs it.
				State = BackgroundActionState.Canceled;
				FThread.Abort();
			}
		}

		public void Cancel()
		{
		}

		private void RunThread()
		{
			LoggingStream.RegisterMessage(Severity.Message, "Запуск фонового действия: "+Name);
			// Progress starts at 0. On success Stage is set to StagesCount, so progress reads full
			// even if fewer SetNextAction calls were made.
			Stage = 0;
			State = BackgroundActionState.Running;
			if (TaskStarted != null)
				TaskStarted();
			try
			{
				Run();
				State = BackgroundActionState.Completed;
				Stage = StagesCount;
				Details = "Завершено";
				LoggingStream.RegisterMessage(Severity.Message, "Операция завершена успешно");
				}
			catch (ThreadAbortException)
			{
				State = BackgroundActionState.Canceled;
				Details = "Отменено пользователем";
				LoggingStream.RegisterMessage(Severity.Warning, "Действие было отменено");
				}
			catch (Exception ex)
			{
				State = BackgroundActionState.Canceled;
				Details = "Отменено из-за сбоя";
				LoggingStream.RegisterMessage(Severity.Error, "Действие было отменено автоматически");
				LoggingStream.RegisterMessage(Severity.Error, ex.Message);
			}
			if (TaskFinished != null)
				TaskFinished();
		}

		protected virtual void Run()
		{
		}

		/// <summary>
		/// Called by Run between steps: logs s through Details, then advances Stage. With
		/// StagesCount 3, three calls bring Stage to 3.
		/// </summary>
		protected void SetNextAction(string s)
		{
			Details = s;
			Stage++;
		}

		/// <summary>
		/// Runs program ch with arguments command in dir, with no window. Each stdout line is
		/// logged at Chat severity as it arrives, and each stderr line is logged at Error
		/// afterwards. Returns true when the exit code is 0; p.Start throws if the program cannot
		/// start.
		/// </summary>
		protected bool RunCommandLine(string ch, string command, string dir)
		{
			var p = new Process();
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			p.StartInfo.FileName = ch;
			p.StartInfo.Arguments = command;
			p.StartInfo.WorkingDirectory = dir;
			p.Start();
			string bufout;
			string errText = null;
			// Reading stderr at the same time keeps the child from blocking on a full stderr pipe
			// while this thread waits on stdout.
			var errThread = new Thread(() => errText = p.StandardError.ReadToEnd());
			errThread.Start();
			// Stderr is collected on a separate thread, and error lines are logged only after the
			// output stream closes.
			while (!p.StandardOutput.EndOfStream)
			{
				bufout = p.StandardOutput.ReadLine();
				LoggingStream.RegisterMessage(Severity.Chat, bufout);
			}
			errThread.Join();
			var errReader = new System.IO.StringReader(errText ?? string.Empty);
			while ((bufout = errReader.ReadLine()) != null)
			{
				LoggingStream.RegisterMessage(Severity.Error, bufout);
			}
			// Reading to the end of stdout and stderr does not wait for the process to exit, so
			// WaitForExit is called before ExitCode is read.
			p.WaitForExit();
			return p.ExitCode == 0;
		}

		/// <summary>
		/// Default page for the action; subclasses may return their own.
		/// </summary>
		public virtual UIElement CreateActionPage()
		{
			return new OutputLogPanel();
		}
	}
}
