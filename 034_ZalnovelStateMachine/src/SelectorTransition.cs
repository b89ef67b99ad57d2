using System;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Класс выборочного перехода: проверяется условие откуда получается индекс целевого состоячения,
    /// </summary>
    public class SelectorTransition<MachineContext, OperationContext> : ITransition<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Условие выбора следующего состояния.
        /// </summary>
        private Func<OperationContext, int> Selector;

        /// <summary>
        /// Набор возможных переходов.
        /// </summary>
        private ITransition<MachineContext, OperationContext>[] Transitions;

        /// <summary>
        /// Конструктор перехода.
        /// </summary>
        /// <param name="selector">Условие выбора индекса перехода.</param>
        /// <param name="transitions">Набор переходов.</param>
        public SelectorTransition(Func<OperationContext, int> selector, ITransition<MachineContext, OperationContext>[] transitions)
        {
            // The array is kept by reference, so later changes to it affect the selection.
            Selector = selector;
            Transitions = transitions;
        }

        /// <summary>
        /// Обработка события
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="e">Контекст операции.</param>
        /// <returns>Ссылка на следующую вершину графа.</returns>
        public IState<MachineContext, OperationContext> SelectState(MachineContext context, OperationContext e)
        {
            // The selector must return a valid zero-based index; for three targets only 0, 1 and 2
            // work, and anything else throws.
            int paths = Selector(e);
            // The chosen inner transition still receives the full context and may return null to
            // cancel.
            return Transitions[paths].SelectState(context, e);
        }
    }
}
