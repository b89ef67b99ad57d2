/*
 * Script or operator: evaluates the operands from index 1 in order. It returns True at the first
 * one that yields the True singleton and skips the rest.
 */
namespace Zalnovel.StateMachine
{
    public class VmOr<MachineContext, OperationContext>
        : IVmItem<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            VmList<MachineContext, OperationContext> list = args as VmList<MachineContext, OperationContext>;
            if (list != null)
            {
                // Index 0 is the operator; (or) with no operands gives False.
                int i = 1, n = list.Items.Count;
                while (i < n)
                {
                    if (list.Items[i].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil)
                        == VmAtom<MachineContext, OperationContext>.True)
                        return VmAtom<MachineContext, OperationContext>.True;
                    i++;
                }
            }
            // Reached when no operand yielded the True singleton, or when args is not a list.
            return VmAtom<MachineContext, OperationContext>.False;
        }
    }
}
