namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Базовая конечная вершина графа конечного автомата.
    /// </summary>
    public class BasicState<MachineContext, OperationContext> : State<MachineContext, OperationContext> 
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IOperationContext
    {
        /// <summary>
        /// Имя состояния.
        /// </summary>
        public string Name { get; set; }
    }
}
