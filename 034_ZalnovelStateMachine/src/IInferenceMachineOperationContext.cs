namespace Zalnovel.StateMachine
{ public interface IInferenceMachineOperationContext
   : IOperationContext
  { InferenceStage Stage { get; set; }
} }
