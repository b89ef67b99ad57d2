/*
 * A rule pairs a condition with an action and a priority, which the inference machine uses to
 * order candidates. CanFire evaluates the condition. Fire runs the action; BeforeFire handlers may
 * replace the operation context or cancel, and AfterFire handlers may replace the result. The
 * boolean from Fire tells the caller whether the action ran.
 */
using System;

namespace Zalnovel.StateMachine
{
    public class Rule<MachineContext, OperationContext> : IRule<MachineContext, OperationContext>
    {
        public ICondition<MachineContext, OperationContext> Condition { get; set; }
        public IAction<MachineContext, OperationContext> Action { get; set; }
        public int Priority { get; set; }

        public bool CanFire(MachineContext c, OperationContext e)
        { 
            object r = Condition.Check(c, e);
            // A bool result is used as is; any other non-null object counts as true and null as
            // false. ScriptCondition returns a boxed bool from VmAtom.IsTrue.
            return r is bool ? (bool)r : r != null;
        }

        public Tuple<OperationContext, bool> Fire(MachineContext c, OperationContext e)
        {
            OperationContext op = e;
            if (BeforeFire != null)
            { 
                BeforeFireEventArgs<MachineContext, OperationContext> eventArgs 
                    = new BeforeFireEventArgs<MachineContext,OperationContext>();
                eventArgs.Context = c;
                eventArgs.Operation = op;
                BeforeFire(this, eventArgs);
                // The operation is read back before cancellation is checked, so a handler can both
                // change the context and cancel, and the changed context is still returned.
                op = eventArgs.Operation;
                if (eventArgs.CancelFire)
                {
                    return new Tuple<OperationContext, bool>(op, false);
                }
            }
            
            // Action must be set, and it receives the context as BeforeFire handlers left it.
            op = Action.Perform(c, op);

            if (AfterFire != null)
            {
                RuleFireEventArgs<MachineContext, OperationContext> eventArgs
                    = new RuleFireEventArgs<MachineContext, OperationContext>();
                eventArgs.Context = c;
                eventArgs.Operation = op;
                AfterFire(this, eventArgs);
                op = eventArgs.Operation;
            }

            // true tells InternalFireRules that the action ran, which ends its search through
            // lower-ranked rules for this round.
            return new Tuple<OperationContext, bool>(op, true);
        }

        public event EventHandler<BeforeFireEventArgs<MachineContext, OperationContext>> BeforeFire;
        public event EventHandler<RuleFireEventArgs<MachineContext, OperationContext>> AfterFire;
    }
}
