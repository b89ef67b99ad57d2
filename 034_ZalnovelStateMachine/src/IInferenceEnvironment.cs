/*
 * Machine context for inference that also keeps a registry of global variables and named actions,
 * each looked up by name.
 */
namespace Zalnovel.StateMachine
{ public interface IInferenceEnvironment<MachineContext, OperationContext>
   : IInferenceMachineContext<MachineContext, OperationContext>,
     IMachineContext<MachineContext, OperationContext>
    where MachineContext : IInferenceEnvironment<MachineContext, OperationContext>
    where OperationContext : IInferenceMachineOperationContext
  { void AddVariable(GlobalVariable<MachineContext, OperationContext> v);
    GlobalVariable<MachineContext, OperationContext> FindVariable(string name);
    /// <summary>
    /// Actions are stored under an explicit name rather than one taken from the action object.
    /// </summary>
    void AddAction(string name, IAction<MachineContext, OperationContext> action);
    IAction<MachineContext, OperationContext> FindAction(string name);
} }
