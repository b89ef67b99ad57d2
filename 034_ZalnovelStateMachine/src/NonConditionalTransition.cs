namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Класс безусловного перехода: перевод на фиксированный "следующий" 
    /// вершину графа.
    /// </summary>
    public class NonConditionalTransition<MachineContext, OperationContext> : ITransition<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Ссылка на следующую вершину графа.
        /// </summary>
        private IState<MachineContext, OperationContext> FNextState;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="next">Следующая вершина графа.</param>
        public NonConditionalTransition(IState<MachineContext, OperationContext> next)
        {
            // A null target makes SelectState return null, which the machine treats as a cancelled
            // transition.
            FNextState = next;
        }
        
        /// <summary>
        /// Обработка события
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="e">Контекст операции.</param>
        /// <returns>Ссылка на следующую вершину графа.</returns>
        public IState<MachineContext, OperationContext> SelectState(MachineContext context, OperationContext e)
        {
            // Ignores the context and operation; the same state is chosen every time.
            return FNextState;
        }
    }
}
