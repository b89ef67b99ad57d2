/*
 * Extends a state machine with event routing: each event exposes a kind, and a kind can be tied to
 * a handler state and to transitions between states.
 */
namespace Zalnovel.StateMachine
{ public interface IEventMachine<MachineContext, OperationContext,
                                 EventContext, EventKind>
   : IStateMachine<MachineContext, OperationContext>
    where MachineContext : IMachineContext<MachineContext, OperationContext>
    where OperationContext : IOperationContext
    where EventContext : IEventContext<EventKind>
  { void DirectEvent(MachineContext context, EventContext e);
    /// <summary>
    /// Associates one event kind with the state that handles it.
    /// </summary>
    void RegisterHandler(EventKind kind, IState<MachineContext, OperationContext> handler);
    void MakeTransition(IState<MachineContext, OperationContext> sFrom, IState<MachineContext, OperationContext> sTo, EventKind kind);
    OperationContext MakeEventOperation(OperationContext a, EventContext e);
} }
