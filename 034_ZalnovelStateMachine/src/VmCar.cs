/*
 * Script car operator: returns its first operand, index 1 of its list, evaluated with the caller's
 * reference flag. In reference mode, (car x) with x a variable therefore yields the variable
 * itself.
 */
namespace Zalnovel.StateMachine
{
    public class VmCar<MachineContext, OperationContext>
            : IVmItem<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            VmList<MachineContext, OperationContext> list = args as VmList<MachineContext, OperationContext>;
            if (list != null)
            {
                int n = list.Items.Count;
                // Needs at least one operand after the operator. (car) returns Nil, and items
                // after index 1 are never evaluated.
                if (n > 1)
                {
                    return list.Items[1].Eval(c, e, reference, VmAtom<MachineContext, OperationContext>.Nil);
                }
            }
            // Also the result when args is not a list.
            return VmAtom<MachineContext, OperationContext>.Nil;
        }
    }
}
