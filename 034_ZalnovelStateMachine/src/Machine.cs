/*
 * Declares the state-machine contracts: a machine that holds states and transitions, states that
 * own a transition and raise events, and presenters attached to states. Every type is generic over
 * a machine context and an operation context. The constraints make the machine context refer to
 * itself, and make the operation context carry the timeout and handled flags. A transition can be
 * either a delegate or an object; both map the two contexts to the next state.
 */
using System;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Delegate form of a transition: given the machine context and the current operation context,
    /// it returns the state to enter.
    /// </summary>
    public delegate IState<MachineContext, OperationContext> Transition<MachineContext, OperationContext>(MachineContext context, OperationContext e)
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext;

    public interface ITransition<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Object form of the same mapping as the Transition delegate, so that a state can hold it
        /// in its Transition property.
        /// </summary>
        IState<MachineContext, OperationContext> SelectState(MachineContext context, OperationContext e);
    }

    public interface IStateMachine<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        void AddState(IState<MachineContext, OperationContext> state);

        /// <summary>
        /// Overload with a single target state and no condition.
        /// </summary>
        void MakeTransition(IState<MachineContext, OperationContext> stateFrom, IState<MachineContext, OperationContext> stateTo);

        /// <summary>
        /// Overload taking a predicate over the operation context and two candidate states, ifTrue
        /// and ifFalse.
        /// </summary>
        void MakeTransition(IState<MachineContext, OperationContext> stateFrom, Predicate<OperationContext> cond,
            IState<MachineContext, OperationContext> ifTrue, IState<MachineContext, OperationContext> ifFalse);

        void MakeTransition(IState<MachineContext, OperationContext> stateFrom, Transition<MachineContext, OperationContext> f);

        /// <summary>
        /// Overload whose selector maps the operation context to an int, with the candidate states
        /// passed as a params array.
        /// </summary>
        void MakeTransition(IState<MachineContext, OperationContext> stateFrom,
            Func<OperationContext, int> cond,
            params IState<MachineContext, OperationContext>[] states);

        /// <summary>
        /// Generic overload whose selector yields a key of type T, with each candidate state paired
        /// to a key in a tuple.
        /// </summary>
        void MakeTransition<T>(IState<MachineContext, OperationContext> stateFrom,
                                                       Func<OperationContext, T> cond,
                                                       params Tuple<T, IState<MachineContext, OperationContext>>[] states);

        /// <summary>
        /// Run takes both an initial and a final state and returns an operation context, while
        /// Start takes no final state and returns nothing.
        /// </summary>
        OperationContext Run(MachineContext context, IState<MachineContext, OperationContext> initialState,
                      IState<MachineContext, OperationContext> finalState, OperationContext startOperation);

        void Start(MachineContext context, IState<MachineContext, OperationContext> initialState, OperationContext startOperation);

        void Stop(MachineContext context, OperationContext endOperation);

        void ActivatePresenter(IStatePresenter<MachineContext, OperationContext> presenter);

        IState<MachineContext, OperationContext> ActiveState { get; }
    }

    public interface IState<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        IStatePresenter<MachineContext, OperationContext> Presenter { get; set; }

        void ActivateState(MachineContext context, OperationContext e);

        /// <summary>
        /// Deactivation receives a timeout flag and returns an operation context, unlike
        /// activation, which takes one in.
        /// </summary>
        OperationContext DeactivateState(MachineContext context, bool timeout);

        void OnStart(MachineContext context, OperationContext e);

        void OnStop(MachineContext context, OperationContext e);

        void HandleEvent(MachineContext context, OperationContext e);

        void TransitionCancelled(MachineContext context, OperationContext e);

        int StateTimeOut { get; set; }

        OperationContext ActiveOperation { get; }

        ITransition<MachineContext, OperationContext> Transition
        {
            get;
            set;
        }

        event EventHandler<RaiseTransitionEventArgs<MachineContext, OperationContext>> Proceed;

        event Action<MachineContext, OperationContext, bool> BeforeActivate;

        event Action<MachineContext, OperationContext, bool> AfterActivate;

        void RaiseProceed(MachineContext context);

    }

    public interface IStatePresenter<MachineContext, OperationContext>
       where MachineContext : IMachineContext<MachineContext, OperationContext>
       where OperationContext : IOperationContext
    {
        void ActivateState(MachineContext context, OperationContext e);

        OperationContext DeactivateState(MachineContext context, OperationContext e);

        void OnStart(MachineContext context, OperationContext e);

        void OnStop(MachineContext context, OperationContext e);

        event Action<OperationContext> Proceed;

        bool HasHandler();
    }
}
