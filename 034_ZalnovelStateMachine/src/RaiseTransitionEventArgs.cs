using System;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Класс аргумента, содержащего ссылку на переход.
    /// </summary>
    /// <typeparam name="MachineContext">Тип конечного автомата.</typeparam>
    /// <typeparam name="OperationContext">Тип контекста операции.</typeparam>
    public class RaiseTransitionEventArgs<MachineContext, OperationContext> : EventArgs
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Состояние, от которого стартует переход.
        /// </summary>
        public IState<MachineContext, OperationContext> State { get; set; }

        /// <summary>
        /// Контекст конечного автомата.
        /// </summary>
        public MachineContext Context { get; set; }
    }
}
