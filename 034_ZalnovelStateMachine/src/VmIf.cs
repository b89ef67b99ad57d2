/*
 * Script if operator over a list (if condition then else): evaluates the condition, then only the
 * chosen branch. The caller's reference flag is passed to that branch, so an if can serve as an
 * assignment target.
 */
namespace Zalnovel.StateMachine
{
    public class VmIf<MachineContext, OperationContext>
            : IVmItem<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            VmList<MachineContext, OperationContext> list = args as VmList<MachineContext, OperationContext>;
            if (list != null)
            {
                int n = list.Items.Count;
                // A condition and a then-branch are required. With fewer items the condition is
                // not evaluated and the result is Nil.
                if (n > 2)
                {
                    // Only the VmAtom.True singleton counts as true. Any other result, including
                    // Nil or False, selects the else-branch.
                    if (list.Items[1].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil)
                        == VmAtom<MachineContext, OperationContext>.True)
                    {
                        return list.Items[2].Eval(c, e, reference, VmAtom<MachineContext, OperationContext>.Nil);
                    }
                    else if (n > 3)
                    {
                        // The else-branch is index 3, and any later items are ignored. Without it,
                        // a false condition gives Nil.
                        return list.Items[3].Eval(c, e, reference, VmAtom<MachineContext, OperationContext>.Nil);
                    }
                }
            }
            return VmAtom<MachineContext, OperationContext>.Nil;
        }
    }
}
