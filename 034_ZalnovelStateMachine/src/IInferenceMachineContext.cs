namespace Zalnovel.StateMachine
{ /// <summary>
  /// Machine context of an inference machine, whose operations carry the inference stage.
  /// </summary>
  public interface IInferenceMachineContext<MachineContext, OperationContext>
   : IMachineContext<MachineContext, OperationContext>
    where MachineContext : IMachineContext<MachineContext, OperationContext>
    where OperationContext : IInferenceMachineOperationContext
  {
} }
