/*
 * Script not operator: evaluates its first operand. It returns False only when the result is the
 * True singleton, and True for anything else, including Nil.
 */
namespace Zalnovel.StateMachine
{
    public class VmNot<MachineContext, OperationContext>
        : IVmItem<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            VmList<MachineContext, OperationContext> list = args as VmList<MachineContext, OperationContext>;
            if (list != null)
            {
                int n = list.Items.Count;
                // Operands after index 1 are ignored.
                if (n > 1)
                {
                    if (list.Items[1].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil)
                        == VmAtom<MachineContext, OperationContext>.True)
                        return VmAtom<MachineContext, OperationContext>.False;
                    else
                        return VmAtom<MachineContext, OperationContext>.True;
                }
            }
            // With no operand, or when args is not a list, the result is False, not True.
            return VmAtom<MachineContext, OperationContext>.False;
        }
    }
}
