using System;
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Класс выборочного перехода: проверяется условие откуда получается индекс целевого состоячения,
    /// </summary>
    public class DirectorTransition<MachineContext, OperationContext, T> : ITransition<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Условие выбора следующего состояния.
        /// </summary>
        private Func<OperationContext, T> Selector;

        /// <summary>
        /// Набор возможных переходов.
        /// </summary>
        private Dictionary<T, ITransition<MachineContext, OperationContext>> Transitions 
            = new Dictionary<T,ITransition<MachineContext,OperationContext>>();

        /// <summary>
        /// Конструктор перехода.
        /// </summary>
        /// <param name="transitions">Набор переходов.</param>
        public DirectorTransition(Func<OperationContext, T> selector, KeyValuePair<T, ITransition<MachineContext, OperationContext>>[] transitions)
        {
            // Duplicate keys in the pairs throw during construction, because Dictionary.Add
            // rejects them.
            Selector = selector;
            foreach (KeyValuePair<T, ITransition<MachineContext, OperationContext>> next in transitions)
            {
                Transitions.Add(next.Key, next.Value);
            }
        }

        /// <summary>
        /// Обработка события
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="e">Контекст операции.</param>
        /// <returns>Ссылка на следующую вершину графа.</returns>
        public IState<MachineContext, OperationContext> SelectState(MachineContext context, OperationContext e)
        {
            // A key with no entry throws KeyNotFoundException; there is no fallback.
            T key = Selector(e);
            return Transitions[key].SelectState(context, e);
        }
    }
}
