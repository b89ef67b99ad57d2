/*
 * List that evaluates its items in turn and passes each result as args to the next. It returns the
 * last result, or the incoming args when it has no items.
 */
namespace Zalnovel.StateMachine
{
    public class VmSequence<MachineContext, OperationContext>
            : VmList<MachineContext, OperationContext>
    {
        public override IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            int i = 0, n = Items.Count;
            while (i < n)
            {
                // Every item gets the same reference flag. Only args changes from one item to the
                // next.
                args = Items[i].Eval(c, e, reference, args);
                i++;
            }
            return args;
        }
    }
}
