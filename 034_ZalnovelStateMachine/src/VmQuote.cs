/*
 * Script quote operator: returns its operands as data, without evaluating them.
 */
namespace Zalnovel.StateMachine
{
    public class VmQuote<MachineContext, OperationContext>
            : IVmItem<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            // Returns args unevaluated. Inside a list, that is the list without the quote item.
            VmList<MachineContext, OperationContext> list = args as VmList<MachineContext, OperationContext>;
            if (list != null)
            {
                VmList<MachineContext, OperationContext> lst = new VmList<MachineContext, OperationContext>();
                // The new list shares the same item objects from index 1 onward, so (quote a b)
                // gives (a b). A list holding only the quote gives an empty list, since GetRange
                // gets a count of 0.
                lst.Items.AddRange(list.Items.GetRange(1, list.Items.Count - 1));
                return lst;
            }
            return args;
        }
    }
}
