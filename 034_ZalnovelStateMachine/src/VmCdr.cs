namespace Zalnovel.StateMachine
{
    public class VmCdr<MachineContext, OperationContext>
            : IVmItem<MachineContext, OperationContext>
    {
        /// <summary>
        /// Returns a new list of the items from index 3 onward, unevaluated, with the item objects
        /// shared. For example, five items give a list of two. Fewer than four items give Nil.
        /// </summary>
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            VmList<MachineContext, OperationContext> list = args as VmList<MachineContext, OperationContext>;
            if (list != null)
            {
                int n = list.Items.Count;
                if (n > 3)
                {
                    VmList<MachineContext, OperationContext> lst
                        = new VmList<MachineContext, OperationContext>(n - 3);
                    int i = 3;
                    while (i < n)
                    {
                        lst.Items.Add(list.Items[i]);
                        i++;
                    }
                    return lst;
                }
            }
            return VmAtom<MachineContext, OperationContext>.Nil;
        }
    }
}
