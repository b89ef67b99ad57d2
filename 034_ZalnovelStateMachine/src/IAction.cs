namespace Zalnovel.StateMachine
{ public interface IAction<MachineContext, OperationContext>
  {  OperationContext Perform(MachineContext c, OperationContext e);
} }
