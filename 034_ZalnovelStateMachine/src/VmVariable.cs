namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Variable can contein value of type IVmItem. Variable behavior return value of contained object or the variable in case reference mode.
    /// </summary>
    public class VmVariable<MachineContext, OperationContext> : VmAtom<MachineContext, OperationContext>
    {
        public VmVariable(string name)
            : base(name)
        {}

        public virtual IVmItem<MachineContext, OperationContext> Value { get; set; }

        /// <summary>
        /// Reference mode returns the variable itself so that set can assign to it. Value mode
        /// evaluates the stored Value and passes args on, so Value must be set first.
        /// </summary>
        public override IVmItem<MachineContext, OperationContext> Eval(
            MachineContext c,
            OperationContext e, bool reference,
            IVmItem<MachineContext, OperationContext> args)
        {
            if (reference == false)
            {
                return Value.Eval(c, e, reference, args);
            }
            else
                return this;
        }
    }
}
