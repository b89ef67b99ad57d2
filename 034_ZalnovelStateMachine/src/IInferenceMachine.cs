/*
 * Pairs a settable rule list with a Run call that takes an inference stage.
 */
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{ public interface IInferenceMachine<MachineContext, OperationContext>
  { List<IRule<MachineContext, OperationContext>> Rules { get; set; }
    OperationContext Run(InferenceStage stage, MachineContext c, OperationContext e);
} }
