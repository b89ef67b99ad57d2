namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Класс пользовательского перехода: перевод - пользовательская процедура.
    /// </summary>
    public class UserTransition<MachineContext, OperationContext> : ITransition<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Процедура выбора следующего состояния.
        /// </summary>
        private Transition<MachineContext, OperationContext> FTransition;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="f">Ссылка на процедуру.</param>
        public UserTransition(Transition<MachineContext, OperationContext> f)
        {
            // The procedure is stored as given; a null procedure fails only when a transition is
            // first attempted.
            FTransition = f;
        }
        
        /// <summary>
        /// Обработка события
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="e">Контекст операции.</param>
        /// <returns>Ссылка на следующую вершину графа.</returns>
        public IState<MachineContext, OperationContext> SelectState(MachineContext context, OperationContext e)
        {
            // A null result from the procedure cancels the transition and keeps the current state
            // active.
            return FTransition(context, e);
        }
    }
}
