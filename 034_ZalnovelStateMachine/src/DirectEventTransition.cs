using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Класс перехода, осуществляемый по типизированному событию.
    /// </summary>
    /// <typeparam name="MachineContext">Тип контекста автомата.</typeparam>
    /// <typeparam name="OperationContext">Тип контекста операции.</typeparam>
    /// <typeparam name="EventKind">Тип события.</typeparam>
    public class DirectEventTransition<MachineContext, OperationContext, EventKind> : ITransition<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IEventMachineOperationContext<EventKind>
    {
        /// <summary>
        /// Переход по умолчанию.
        /// </summary>
        public ITransition<MachineContext, OperationContext> Default { get; set; }

        /// <summary>
        /// Набор возможных переходов.
        /// </summary>
        private Dictionary<EventKind, IState<MachineContext, OperationContext>> 
            FTransitions = new Dictionary<EventKind,IState<MachineContext,OperationContext>>();

        /// <summary>
        /// Конструктор перехода.
        /// </summary>
        /// <param name="parent">Исходный переход.</param>
        public DirectEventTransition(ITransition<MachineContext, OperationContext> parent)
        {
            // Transitions not triggered by an event fall back to the transition the state had
            // before; it may be null.
            Default = parent;
        }

        /// <summary>
        /// Добавить переход по событию.
        /// </summary>
        /// <param name="kind">Вид события.</param>
        /// <param name="next">Следующее состояние.</param>
        public void AddTransition(EventKind kind, IState<MachineContext, OperationContext> next)
        {
            // Adding the same event kind twice throws, because Dictionary.Add rejects duplicate
            // keys.
            FTransitions.Add(kind, next);
        }

        /// <summary>
        /// Обработка события
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="e">Контекст операции.</param>
        /// <returns>Ссылка на следующую вершину графа.</returns>
        public IState<MachineContext, OperationContext> SelectState(MachineContext context, OperationContext e)
        {
            // Without an event, or with an unregistered kind, the default transition decides; a
            // null Default then throws.
            if (e.Event != null)
            {
                EventKind kind = e.Event.Kind;
                IState<MachineContext, OperationContext> direction;
                if (FTransitions.TryGetValue(kind, out direction))
                {
                    // An event match returns the target state directly, bypassing the default
                    // transition.
                    return direction;
                }
            }
            return Default.SelectState(context, e);
        }

        /// <summary>
        /// Обработка события
        /// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="kind">Тип события.</param>
        /// <returns>Результат</returns>
        public bool CanHandle(MachineContext context, EventKind kind)
        {
            // Lets the machine test a kind before deactivating the active state, so unrelated
            // events leave it untouched.
            return FTransitions.ContainsKey(kind);
        }
    }
}
