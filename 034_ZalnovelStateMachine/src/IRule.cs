/*
 * Declares a rule contract: a condition, an action, a priority, a check, a fire method and events
 * raised around firing.
 */
using System;

namespace Zalnovel.StateMachine
{
    public interface IRule<MachineContext, OperationContext>
    {
        ICondition<MachineContext, OperationContext> Condition { get; set; }

        IAction<MachineContext, OperationContext> Action { get; set; }

        int Priority { get; set; }

        bool CanFire(MachineContext c, OperationContext e);

        /// <summary>
        /// Fire yields both an operation context and a bool in one tuple.
        /// </summary>
        Tuple<OperationContext, bool> Fire(MachineContext c, OperationContext e);

        event EventHandler<BeforeFireEventArgs<MachineContext, OperationContext>> BeforeFire;

        event EventHandler<RuleFireEventArgs<MachineContext, OperationContext>> AfterFire;

    }
}
