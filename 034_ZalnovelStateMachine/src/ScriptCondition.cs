namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Условие на основе выражения в скриптовом языке, понятом к данном случае представляющим его объектам и методам.
    /// </summary>
    public class ScriptCondition<MachineContext, OperationContext> 
        : ICondition<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Expression
        { get; set; }

        /// <summary>
        /// Evaluates the expression in value mode with Nil as args. The result is a boxed bool from
        /// VmAtom.IsTrue.
        /// </summary>
        public object Check(MachineContext c, OperationContext e)
        {
            return VmAtom<MachineContext, OperationContext>.IsTrue(
                Expression.Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil));
        }
    }
}
