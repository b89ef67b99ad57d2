/*
 * Deactivating a state flags its active operation context with the timeout, then, inside
 * context.Enter2Log, passes it through the presenter, if one is set, and returns what
 * OnDeactivateState makes of it.
 */
namespace Zalnovel.StateMachine
{
    public partial class State<MachineContext, OperationContext>
    {
        /// <summary>
        /// Деактивация состояния.
        /// </summary>
        public OperationContext DeactivateState(MachineContext context, bool timeout)
        {
            OperationContext e = ActiveOperation;
            e.IsTimeOut = timeout;
            return context.Enter2Log(() =>
                {
                    if (Presenter != null)
                    {
                        e = Presenter.DeactivateState(context, e);
                    }
                    return OnDeactivateState(context, e);
                }
            );
        }
    }
}
