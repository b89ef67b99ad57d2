/*
 * Declares the machine context contract: logging wrappers, debug and error messages, hooks around
 * state and presenter activation, and a way to invoke transition handlers, plus the inference
 * stage enum.
 */
using System;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// The self-referencing constraint lets the hook methods take the concrete context type as
    /// their c parameter.
    /// </summary>
    public interface IMachineContext<MachineContext, OperationContext>
     where MachineContext : IMachineContext<MachineContext, OperationContext>
     where OperationContext : IOperationContext
    {
        void Enter2Log(Action d);

        T Enter2Log<T>(Func<T> d);

        void DebugMessage(string msg, params object[] parameters);

        void ErrorMessage(string msg, params object[] parameters);

        void BeforeActivateState(IState<MachineContext, OperationContext> state, MachineContext c, OperationContext e);

        void AfterActivateState(IState<MachineContext, OperationContext> state, MachineContext c, OperationContext e);

        void BeforeActivatePresenter(IState<MachineContext, OperationContext> state, MachineContext c, OperationContext e);

        void AfterActivatePresenter(IState<MachineContext, OperationContext> state, MachineContext c, OperationContext e);

        bool IsInvokeRequiered { get; }

        /// <summary>
        /// Takes the same handler type as a state's Proceed event and is paired with
        /// IsInvokeRequiered.
        /// </summary>
        void Invoke(EventHandler<RaiseTransitionEventArgs<MachineContext, OperationContext>> d, object sender, RaiseTransitionEventArgs<MachineContext, OperationContext> e);
    }

    public enum InferenceStage
    {
        Start,
        Run,
        Finish,
    }
}
