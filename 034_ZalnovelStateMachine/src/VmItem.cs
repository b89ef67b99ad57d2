namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Значение в "виртуальной машине" 
    /// - реализует поведение объекта при вычислении значения переменной
    /// </summary>
    public class VmItem<MachineContext, OperationContext> : IVmItem<MachineContext, OperationContext>
    {
        /// <summary>
        /// Self-evaluating by default: constants return themselves and ignore context, mode and
        /// args.
        /// </summary>
        public virtual IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            return this;
        }
    }
}
