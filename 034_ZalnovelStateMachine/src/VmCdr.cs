namespace Zalnovel.StateMachine
{
    public class VmCdr<MachineContext, OperationContext>
            : IVmItem<MachineContext, OperationContext>
    {
        /// <summary>
        /// Returns a new list of the items from index 2 onward, unevaluated, with the item objects
        /// shared. For example, five items give a list of three. Fewer than three items give Nil.
        /// </summary>
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            VmList<MachineContext, OperationContext> list = args as VmList<MachineContext, OperationContext>;
            if (list != null)
            {
                int n = list.Items.Count;
                if (n > 2)
                {
                    VmList<MachineContext, OperationContext> lst
                        = new VmList<MachineContext, OperationContext>(n - 2);
                    int i = 2;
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
