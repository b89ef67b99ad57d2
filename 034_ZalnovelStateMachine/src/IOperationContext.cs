/*
 * Declares the two flags every operation context carries: timeout and handled.
 */
namespace Zalnovel.StateMachine
{
    public interface IOperationContext
    {
        bool IsTimeOut { get; set; }
        bool IsHandled { get; set; }

    }
}
