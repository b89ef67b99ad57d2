using System;
using System.Windows.Input;
using System.Diagnostics;

namespace Zalnovel.Ide.Core
{

	/// <summary>
	/// Implementation of ICommand interface, it redirects the handling of the command to the delegates passed as parameters.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public RelayCommand(Action<object> execute)
			: this(execute, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RelayCommand"/> class.
		/// </summary>
		/// <param name="execute">The command execution delegate.</param>
		/// <param name="canExecute">The command enable/disable condition delegate.</param>
		/// <exception cref="ArgumentNullException">If execute is null.</exception>
		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

			_execute = execute;
			_canExecute = canExecute;
		}

		/// <summary>
		/// A null predicate means always executable.
		/// </summary>
		[DebuggerStepThrough]
		public bool CanExecute(object parameters)
		{
			return _canExecute == null ? true : _canExecute(parameters);
		}

		/// <summary>
		/// A bindable event handler that uses the CommandManager to react to CanExecuteChanged logic.
		/// </summary>
		/// <remarks>On the requery event, redirect the event to subscribers of the RelayCommand object.</remarks>
		public event EventHandler CanExecuteChanged
		{
			// Subscribers are attached to the global requery event instead of an event of this
			// command, so enabled state refreshes whenever WPF re-queries commands.
			add
			{
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				CommandManager.RequerySuggested -= value;
			}
		}

		/// <summary>
		///	Executes the command.
		/// </summary>
		public void Execute(object parameters)
		{
			_execute(parameters);
		}
	}
}
