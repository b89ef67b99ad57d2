namespace Zalnovel.StateMachine
{
    public class VmQuote<MachineContext, OperationContext>
            : IVmItem<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            // Returns args unevaluated. Inside a list, that is the whole list including the quote
            // item.
            return args;
        }
    }
}
