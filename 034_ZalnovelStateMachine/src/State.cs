using System;
using System.Timers;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Класс состояния конечного автомата.
    /// </summary>
    /// <typeparam name="MachineContext">Тип конечного автомата.</typeparam>
    /// <typeparam name="OperationContext">Тип контекста операции.</typeparam>
    public partial class State<MachineContext, OperationContext> : IState<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Активатор / деактиватор состояния.
        /// </summary>
        private IStatePresenter<MachineContext, OperationContext> FPresenter;

        /// <summary>
        /// Контекст конечного автомата.
        /// </summary>
        private MachineContext FContext;

        /// <summary>
        /// Активатор состояния.
        /// </summary>
        public IStatePresenter<MachineContext, OperationContext> Presenter
        {
            // Setting a new presenter does not unsubscribe the previous one, so an old presenter
            // can still raise Proceed into this state.
            get { return FPresenter; }
            set 
            { 
                FPresenter = value;
                if (FPresenter != null)
                {
                    // A presenter's Proceed signal is the usual way a state asks the machine to
                    // leave it; each assignment adds one more subscription.
                    FPresenter.Proceed += new Action<OperationContext>(PresenterOnProceed);
                }
            }
        }

        /// <summary>
        /// Обработчик события перевода автомата в следующее состояние.
        /// </summary>
        /// <param name="operationContext">Контекст операции.</param>
        private void PresenterOnProceed(OperationContext operationContext)
        {
            // Ignored until the state has been activated at least once, and each operation context
            // advances the machine only once, even if several presenters fire it.
            if (FContext != null && !operationContext.IsHandled)
            {
                // Marking the context handled before raising Proceed stops a re-entrant or
                // duplicate signal from starting a second transition.
                operationContext.IsHandled = true;
                ActiveOperation = operationContext;
                RaiseProceed(FContext);
            }
        }

        // Конструктор (пустой)
        public State()
        {
            StateTimeOut = -1;
        }

        /// <summary>
        /// Активация состояния.
        /// </summary>
        public void ActivateState(MachineContext context, OperationContext e)
        {
            // The context and operation are stored so that a later presenter signal can raise
            // Proceed without being passed them.
            FContext = context;
            ActiveOperation = e;
            if (BeforeActivate != null)
            {
                // BeforeActivate fires twice: with false outside the logged section and with true
                // inside it, so subscribers can tell the two apart.
                BeforeActivate(context, e, false);
            }

            context.Enter2Log(() =>
                {
                    if (BeforeActivate != null)
                    {
                        BeforeActivate(context, e, true);
                    }

                    // Order inside the logged section: machine hooks before the presenter, then
                    // the presenter, then the virtual OnActivateState, then the machine hooks
                    // after it.
                    context.BeforeActivateState(this, context, e);
                    context.BeforeActivatePresenter(this, context, e);
                    if (Presenter != null)
                    {
                        Presenter.ActivateState(context, e);
                    }
                    context.AfterActivatePresenter(this, context, e);
                    OnActivateState(context, e);
                    context.AfterActivateState(this, context, e);
                    
                    if (AfterActivate != null)
                    {
                        AfterActivate(context, e, true);
                    }
                }
            );

            // AfterActivate mirrors BeforeActivate: true inside the logged section, false once it
            // has finished.
            if (AfterActivate != null)
            {
                AfterActivate(context, e, false);
            }
        }

        /// <summary>
        /// Переход не произошел
        /// </summary>
        public void TransitionCancelled(MachineContext context, OperationContext e)
        {
            // A cancelled transition leaves this state active, so its context and operation are
            // refreshed to those of the failed attempt.
            FContext = context;
            ActiveOperation = e;
            OnTransitionCancelled(context, e);
        }

        /// <summary>
        /// Виртуальный обработчик: переход не произошел.
        /// </summary>
        /// <param name="context">Контекткст конечного автомата.</param>
        /// <param name="e">Контекст операции.</param>
        protected virtual void OnTransitionCancelled(MachineContext context, OperationContext e)
        {
            // EMPTY
        }

        /// <summary>
        /// Виртуальный обработчик активации состояния.
        /// </summary>
        protected virtual void OnActivateState(MachineContext context, OperationContext e)
        {
            // EMPTY
        }

        /// <summary>
        /// Виртуальный обработчик деактивации состояния.
        /// </summary>
        protected virtual OperationContext OnDeactivateState(MachineContext context, OperationContext e)
        {
            // By default the operation leaves the state unchanged; an override can return a
            // different context to hand to the transition.
            return e;
        }

        /// <summary>
        /// Виртуальный обработчик запуска машины.
        /// </summary>
        public virtual void OnStart(MachineContext context, OperationContext e)
        {
            // Start and stop only reach the presenter, and are wrapped in the machine context's
            // logging like activation.
            context.Enter2Log(() =>
                {
                    if (Presenter != null)
                    {
                        Presenter.OnStart(context, e);
                    }
                }
            );
        }

        /// <summary>
        /// Виртуальный обработчик остановки машины.
        /// </summary>
        public virtual void OnStop(MachineContext context, OperationContext e)
        {
            context.Enter2Log(() =>
                {
                    if (Presenter != null)
                    {
                        Presenter.OnStop(context, e);
                    }
                }
            );
        }

        /// <summary>
        /// Виртуальный обработчик событий.
        /// </summary>
        /// <param name="context">Контекстный объект конечного автомата.</param>
        /// <param name="e">Контекст операции.</param>
        public virtual void HandleEvent(MachineContext context, OperationContext e)
        {
            // EMPTY
        }

        /// <summary>
        /// Значение таймаута состояния. -1 - таймаут отключен.
        /// </summary>
        public int StateTimeOut { get; set; }

        /// <summary>
        /// Переход из этого состояния в другое.
        /// </summary>
        public ITransition<MachineContext, OperationContext> Transition { get; set; }

        /// <summary>
        /// Последний контекст операции, обработанный данным состоянием.
        /// </summary>
        public OperationContext ActiveOperation { get; private set; }

        /// <summary>
        /// Триггер / вызов сигнатуры события выхода из состояния.
        /// </summary>
        /// <param name="context">Контекст операции.</param>
        public void RaiseProceed(MachineContext context)
        {
            // With no subscriber, for example a state never passed to AddState, raising Proceed
            // does nothing and the machine stays in this state.
            if (Proceed != null)
            {
                Proceed(this, new RaiseTransitionEventArgs<MachineContext, OperationContext>()
                    {
                        Context = context,
                        State = this
                    }
                );
            }
        }

        // Триггер: Состояние готово к деактивации
        public event EventHandler<RaiseTransitionEventArgs<MachineContext, OperationContext>> Proceed;

        // Триггер: Состояние готово к активации
        public event Action<MachineContext, OperationContext, bool> BeforeActivate;

        // Триггер: Состояние активировано
        public event Action<MachineContext, OperationContext, bool> AfterActivate;
    }
}
