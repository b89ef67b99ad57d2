/*
 * Operation context carrying the current event and a proceed flag.
 */
namespace Zalnovel.StateMachine
{ public interface IEventMachineOperationContext<EventKind>
   : IOperationContext
  { IEventContext<EventKind> Event { get; set; }
    bool NeedProceed { get; set; }
} }
