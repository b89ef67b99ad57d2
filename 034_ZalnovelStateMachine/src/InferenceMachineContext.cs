/*
 * Default machine context whose logging, presenter and state hooks are pass-throughs or no-ops.
 * Enter2Log just runs the delegate and returns its result. The message and activation hooks do
 * nothing. Invoke calls the handler directly, since no thread marshalling is reported as needed.
 */
using System;

namespace Zalnovel.StateMachine
{
	/// <summary>
	/// This class specialize the behavior of state machine w.r.t. the logging.
	/// </summary>
	public class InferenceMachineContext<MachineContext, OperationContext> 
		: IInferenceMachineContext<MachineContext, OperationContext>
		where MachineContext : IMachineContext<MachineContext, OperationContext>
		where OperationContext : IInferenceMachineOperationContext
	{
		/// <summary>
		/// Runs the delegate inline with no logging around it. Exceptions reach the caller
		/// unchanged.
		/// </summary>
		public void Enter2Log(Action d)
		{
			d();
		}
		
		public T Enter2Log<T>(Func<T> d)
		{
			return d();
		}

		/// <summary>
		/// The message and its parameters are discarded unformatted, so a bad format string causes
		/// no error here.
		/// </summary>
		public void DebugMessage(string msg, params object[] parameters)
		{
		}

		public void ErrorMessage(string msg, params object[] parameters)
		{
		}

		/// <summary>
		/// The four activation hooks have empty bodies, so calling them has no effect.
		/// </summary>
		public void BeforeActivatePresenter(IState<MachineContext, OperationContext> state,
			MachineContext c, OperationContext e)
		{
		}
		
		public void AfterActivatePresenter(IState<MachineContext, OperationContext> state, 
			MachineContext c, OperationContext e)
		{
		}
		
		public void BeforeActivateState(IState<MachineContext, OperationContext> state, 
			MachineContext c, OperationContext e)
		{
		}

		public void AfterActivateState(IState<MachineContext, OperationContext> state, 
			MachineContext c, OperationContext e)
		{
		}

	    /// <summary>
	    /// <invariant>Always false</invariant>
	    /// </summary>
	    public bool IsInvokeRequiered { get { return false; } }

		/// <summary>
		/// Calls the handler synchronously on the calling thread, consistent with IsInvokeRequiered
		/// being false. A null handler throws NullReferenceException.
		/// </summary>
		public void Invoke(EventHandler<RaiseTransitionEventArgs<MachineContext, OperationContext>> d, 
			object sender, 
			RaiseTransitionEventArgs<MachineContext, OperationContext> e)
		{
			d(sender, e);
		}

	}
}
