namespace Zalnovel.StateMachine
{ public interface ICondition<MachineContext, OperationContext>
  { object Check(MachineContext c, OperationContext e);
} }
