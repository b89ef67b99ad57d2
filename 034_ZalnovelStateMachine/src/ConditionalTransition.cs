using System;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Класс условного перехода: проверяется условие и в зависимости от 
    /// результата осуществляется переход в одно из двух состояний.
    /// </summary>
    public class ConditionalTransition<MachineContext, OperationContext> : ITransition<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Условие выбора следующего состояния.
        /// </summary>
        private Predicate<OperationContext> Condition;

        /// <summary>
        /// Следующее состояние, если условие истинно.
        /// </summary>
        private ITransition<MachineContext, OperationContext> IfTrue;

        /// <summary>
        /// Следующее состояние, если условие ложно.
        /// </summary>
        private ITransition<MachineContext, OperationContext> IfFalse;

        /// <summary>
        /// Конструктор перехода.
        /// </summary>
        /// <param name="cond">Условие выбора?</param>
        /// <param name="ifTrue">Событие если условие истинно.</param>
        /// <param name="ifFalse">Событие если условие ложно.</param>
        public ConditionalTransition(Predicate<OperationContext> cond, ITransition<MachineContext, OperationContext> ifTrue, ITransition<MachineContext, OperationContext> ifFalse)
        {
            // All three parts are required; none is checked here, so a null shows up only when a
            // transition is selected.
            Condition = cond; 
            IfTrue = ifTrue;
            IfFalse = ifFalse;
        }

        /// <summary>
        /// Обработка события
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="e">Контекст операции.</param>
        /// <returns>Ссылка на следующую вершину графа.</returns>
        public IState<MachineContext, OperationContext> SelectState(MachineContext context, OperationContext e)
        {
            // The predicate sees only the operation context, not the machine context.
            if (!Condition(e))
            {
                // Each branch is itself a transition, so conditions can be nested or end in any
                // other kind of transition.
                return IfFalse.SelectState(context, e);
            }
            else
            {
                return IfTrue.SelectState(context, e);
            }
        }
    }
}
