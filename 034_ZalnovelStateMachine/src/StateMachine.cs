using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace Zalnovel.StateMachine
{
	/// <summary>
	/// Base engine: it owns the state list, a single timeout timer and a stack of final states
	/// paired with wait handles for blocking runs.
	/// </summary>
	public class StateMachine<MachineContext, OperationContext> : IStateMachine<MachineContext, OperationContext>
		where MachineContext : IMachineContext<MachineContext, OperationContext>
		where OperationContext : IOperationContext
	{
		/// <summary>
		/// Текущее состояние автомата.
		/// </summary>
		protected IState<MachineContext, OperationContext> FActiveState;

        /// <summary>
        /// Контекст конечного автомата.
        /// </summary>
        private MachineContext FContext;

        /// <summary>
        /// Набор всех состояний автомата.
        /// </summary>
		protected readonly List<IState<MachineContext, OperationContext>> FStates = new List<
			IState<MachineContext, OperationContext>>();

        /// <summary>
        /// Возможные завершения работы конечного автомата.
        /// </summary>
		private Stack<IState<MachineContext, OperationContext>> 
			FEndState = new Stack<IState<MachineContext, OperationContext>>();

        /// <summary>
        /// Возможные разблокировки автомата.
        /// </summary>
		private Stack<ManualResetEvent> 
			FUnlockEvents = new Stack<ManualResetEvent>();

        /// <summary>
        /// Таймер состояний.
        /// </summary>
        private System.Timers.Timer FTimer = new System.Timers.Timer(5.0);

		/// <summary>
		/// Конструктор.
		/// </summary>
		public StateMachine()
		{
			// The timer is one-shot; it is restarted only by ActivateState when the new state has
			// a timeout.
			FTimer.Elapsed += new ElapsedEventHandler(FTimer_Elapsed);
            FTimer.AutoReset = false;
		}

		/// <summary>
		/// Обработчик таймера.
		/// </summary>
		private void FTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			FTimer.Stop();
			// The true flag marks the deactivation as a timeout, and the resulting context goes
			// through the active state's ordinary transition.
			OperationContext timeOutOperationContext = FActiveState.DeactivateState(FContext, true);
			// This runs on a timer thread, in parallel with any proceed or event handling on other
			// threads.
			IState<MachineContext, OperationContext> newState = FActiveState.Transition.SelectState(FContext, timeOutOperationContext);
			if (newState != null)
			{
				ActivateState(newState, FContext, timeOutOperationContext);
			}
			else
			{
				// On cancel the timer is not restarted, so the state remains active without a new
				// timeout.
				FActiveState.TransitionCancelled(FContext, timeOutOperationContext);
			}
		}

		/// <summary>
		/// Добавляет состояние в список состояний конечного автомата.
		/// </summary>
		/// <param name="state">Новое состояние.</param>
		public void AddState(IState<MachineContext, OperationContext> state)
		{
			// Only states added here are connected to the machine's proceed handling and receive
			// start and stop notifications.
			FStates.Add(state);
			state.Proceed += new EventHandler<RaiseTransitionEventArgs<MachineContext, OperationContext>>(
				UniversalProceedHandler);
		}

		/// <summary>
		/// Создание нового состояния в конечном автомате.
		/// </summary>
		/// <param name="name">Имя состояния.</param>
		/// <param name="presenter">Активатор состояния.</param>
		/// <returns>Ссылка на добавленное состояние.</returns>
		public IState<MachineContext, OperationContext> AddState(string name, 
			IStatePresenter<MachineContext, OperationContext> presenter)
		{
			IState<MachineContext, OperationContext> state = new BasicState<MachineContext, OperationContext>()
			{
				Name = name,
				Presenter = presenter
			};
			AddState(state);
			return state;
		}

		/// <summary>
		/// Унивесальный обработчик триггера перехода.
		/// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Аргумент события перехода.</param>
		private void UniversalProceedHandler(Object sender, RaiseTransitionEventArgs<MachineContext, OperationContext> e)
		{
			// A state with no transition ignores proceed requests and stays active.
			if (e.State.Transition != null)
			{
				OperationContext toState =
					e.State.DeactivateState(e.Context, false);
				IState<MachineContext, OperationContext> newState =
					e.State.Transition.SelectState(e.Context, toState);
				if (newState != null)
				{
					ActivateState(newState, e.Context, toState);
				}
				else
				{
					// This passes the machine's stored context, not the one carried by the event
					// arguments, unlike the other calls here.
					e.State.TransitionCancelled(FContext, toState);
				}
			}
		}

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
		public virtual void MakeTransition(IState<MachineContext, OperationContext> stateFrom, 
            IState<MachineContext, OperationContext> stateTo)
		{
			// Replaces any existing transition on the source state.
			stateFrom.Transition = new NonConditionalTransition<MachineContext, OperationContext>(
				stateTo
			);
		}

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        /// <param name="cond">Условие выбора состояния.</param>
        /// <param name="ifTrue">Состояние выбранное, если условие истинно.</param>
        /// <param name="ifFalse">Состояние выбранное, если условие ложно.</param>
        public virtual void MakeTransition(IState<MachineContext, OperationContext> stateFrom, 
            Predicate<OperationContext> cond,
            IState<MachineContext, OperationContext> ifTrue, IState<MachineContext, OperationContext> ifFalse)
		{
			stateFrom.Transition = new ConditionalTransition<MachineContext, OperationContext>(
                cond, 
				new NonConditionalTransition<MachineContext, OperationContext>(ifTrue),
				new NonConditionalTransition<MachineContext, OperationContext>(ifFalse)
			);
		}

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        /// <param name="cond">Условие выбора состояния.</param>
        /// <param name="states">Множество возможных состояний целей перехода.</param>
        public virtual void MakeTransition(IState<MachineContext, OperationContext> stateFrom,
            Func<OperationContext, int> cond,
            params IState<MachineContext, OperationContext>[] states)
		{
            // Each target is wrapped in a fixed transition; the order of states gives the index
            // the selector must return.
            List<ITransition<MachineContext, OperationContext>> state2transition = 
                new List<ITransition<MachineContext,OperationContext>>();
            foreach (IState<MachineContext, OperationContext> item in states)
            {
                state2transition.Add(new NonConditionalTransition<MachineContext, OperationContext>(item));
            }

			stateFrom.Transition = new SelectorTransition<MachineContext, OperationContext>(cond, 
				state2transition.ToArray()
			);
		}

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        /// <param name="cond">Условие выбора состояния.</param>
        /// <param name="states">Множество возможных состояний целей перехода.</param>
		public virtual void MakeTransition<T>(IState<MachineContext, OperationContext> stateFrom, 
            Func<OperationContext, T> cond,
            params Tuple<T, IState<MachineContext, OperationContext>>[] states)
        {
            // Duplicate keys throw when the DirectorTransition is built.
            List<KeyValuePair<T, ITransition<MachineContext, OperationContext>>> state2transition =
                new List<KeyValuePair<T, ITransition<MachineContext, OperationContext>>>();
            foreach (Tuple<T, IState<MachineContext, OperationContext>> item in states)
            {
                state2transition.Add(
                    new KeyValuePair<T, ITransition<MachineContext, OperationContext>>(
                        item.Item1, 
                        new NonConditionalTransition<MachineContext, OperationContext>(
                            item.Item2
                        )
                    )
                );
            }

            stateFrom.Transition = new DirectorTransition<MachineContext, OperationContext, T>(cond,
                state2transition.ToArray()
            );
        }

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        /// <param name="f">Процедура выбора следующего состояния.</param>
        public virtual void MakeTransition(IState<MachineContext, OperationContext> stateFrom,
            Transition<MachineContext, OperationContext> f)
        {
			stateFrom.Transition = new UserTransition<MachineContext, OperationContext>(f);
		}

		/// <summary>
		/// Триггер: произошло запуск машины.
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="startOperation">Стартовая операция.</param>
        private void RaiseOnStartup(MachineContext context, OperationContext startOperation)
		{
			// The context is stored first so that a timeout during start-up finds it.
			FContext = context;
			foreach (IState<MachineContext, OperationContext> next in FStates)
			{
				next.OnStart(context, startOperation);
			}
		}

		/// <summary>
		/// Триггер: произошло выключение машины.
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="endOperation">Последняя операция.</param>
        private void RaiseOnTerminate(MachineContext context, OperationContext endOperation)
		{
            // Stop notifications go to every registered state, not only the active one.
            FContext = context;
            foreach (IState<MachineContext, OperationContext> next in FStates)
			{
                next.OnStop(context, endOperation);
			}
		}

		/// <summary>
		/// Процедура активации состояния.
		/// </summary>
		/// <param name="nextState">Ссылка на новое состояние.</param>
		protected void ActivateState(IState<MachineContext, OperationContext> nextState, 
			MachineContext context, OperationContext e)
		{
			// Останавливаем таймер
			FTimer.Stop();

			// Проставляем активное состояние
			FActiveState = nextState;

			// Активируем состояние
			nextState.ActivateState(context, e);
			
			// Проставляем вывод на интерфейсную часть
			ActivatePresenter(FActiveState.Presenter);

			// Сбрасываем флаг таймаута
			e.IsTimeOut = false;

			// Пускаем таймер, но только если таймаут для состояния разрешен.
			if (FActiveState.StateTimeOut != -1)
			{
				// The timeout is in milliseconds; zero or other negative values are not filtered
				// out here.
				FTimer.Interval = FActiveState.StateTimeOut;
				FTimer.Start();
			}

            // Only the most recently pushed final state is checked, so nested runs unblock
            // innermost first.
            if (FEndState.Count > 0 && FEndState.Peek() == FActiveState)
            {
                context.DebugMessage("Останавливаем автомат");
                // Signals before popping; if a second activation of the same final state came in
                // between, it would be matched against the next run down.
                FUnlockEvents.Peek().Set();
                FUnlockEvents.Pop();
            }
		}

		/// <summary>
		/// Виртуальный метод активации пользовательского интерфейса.
		/// </summary>
		public virtual void ActivatePresenter(IStatePresenter<MachineContext, OperationContext> presenter)
		{
			// EMPTY
		}

		/// <summary>
		/// Запуск машины с возможностью передачи параметров.
        /// </summary>
        /// <param name="context">Контекстный объект.</param>
        /// <param name="initialState">Начаельное состояние.</param>
        /// <param name="finalState">Конечное состояние.</param>
        /// <param name="startOperation">Стартовая операция.</param>
		/// <returns>Контекст операции завершения.</returns>
		public OperationContext Run(MachineContext context,
            IState<MachineContext, OperationContext> initialState,
            IState<MachineContext, OperationContext> finalState,
            OperationContext startOperation)
        {
			// The final state and its wait handle are pushed as a pair; ActivateState pops the
			// handle and Run pops the state.
			FEndState.Push(finalState);

			ManualResetEvent unlockevt = new ManualResetEvent(false);
			FUnlockEvents.Push(unlockevt);
			// The event is created unsignalled already; the reset is redundant but harmless.
			unlockevt.Reset();

			RaiseOnStartup(context, startOperation);
			// If the initial state is also the final state, the handle is set here and WaitOne
			// returns at once.
			ActivateState(initialState, context, startOperation);

			// Ожидаем перехода в конечное состояние
			unlockevt.WaitOne();

			// Transitions must happen on other threads (timer, presenters, events); the waiting
			// thread cannot drive them itself.
			FEndState.Pop();

			// Формируем результат
			OperationContext resultContext = finalState.DeactivateState(context, false);

			// Конечная операция конечного автомата
			RaiseOnTerminate(context, resultContext);

			// Возвращаем контекст операции
			return resultContext;
		}

		/// <summary>
		/// Активное состояние конечного автомата.
		/// </summary>
		public IState<MachineContext, OperationContext> ActiveState
		{
			get 
			{
				return FActiveState;
			}
		}

		/// <summary>
		/// Запуск машины в асинхронном режиме.
		/// </summary>
        /// <param name="context">Контекстный объект.</param>
        /// <param name="initialState">Начаельное состояние.</param>
        /// <param name="startOperation">Стартовая операция.</param>
		public void Start(MachineContext context, IState<MachineContext, OperationContext> initialState,
			OperationContext startOperation)
		{
			// Unlike Run this returns at once and registers no final state, so the machine runs
			// until Stop is called.
			RaiseOnStartup(context, startOperation);
			ActivateState(initialState, context, startOperation);
		}

        /// <summary>
        /// Остановка машины в асинхронном режиме.
        /// </summary>
        /// <param name="context">Контекстный объект.</param>
        /// <param name="endOperation">Последняя операция.</param>
		public void Stop(MachineContext context, OperationContext endOperation)
		{
			// Stop only notifies the states; it does not halt the timer or clear the active state.
			RaiseOnTerminate(context, endOperation);
		}
	}
}
