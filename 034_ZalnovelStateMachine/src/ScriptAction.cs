namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Действие на основе выражения в скриптовом языке, понятном объектам VmItem.
    /// </summary>
    public class ScriptAction<MachineContext, OperationContext> : IAction<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Expression { get; set; }

        /// <summary>
        /// Runs only for side effects such as set. The expression's result is dropped and e is
        /// returned unchanged.
        /// </summary>
        public OperationContext Perform(MachineContext c, OperationContext e)
        {
            Expression.Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil);
            return e;
        }
    }
}
