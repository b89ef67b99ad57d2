/*
 * Machine context that holds named global variables and named actions for the inference machine.
 * Variables are kept twice: in the public Variables list in insertion order, and in a private name
 * index used for lookup. AddVariable updates both. The Find methods return null for unknown names
 * instead of throwing.
 */
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Свойства машины для поддержки состояний инфереционной машины
    /// </summary>
    public class InferenceEnvironment<MachineContext, OperationContext>
        : InferenceMachineContext<MachineContext, OperationContext>,
        IInferenceEnvironment<MachineContext, OperationContext>
        where MachineContext : IInferenceEnvironment<MachineContext, OperationContext>
        where OperationContext : IInferenceMachineOperationContext
    {
        public InferenceEnvironment()
            : base()
        {
            Variables = new List<GlobalVariable<MachineContext, OperationContext>>();
        }


        /// <summary>
        /// The setter is public, but replacing or editing this list directly bypasses the name
        /// index. FindVariable would then not see the change.
        /// </summary>
        public List<GlobalVariable<MachineContext, OperationContext>> Variables
        { get; set; }

        private Dictionary<string, GlobalVariable<MachineContext, OperationContext>> FVariablesIndex
            = new Dictionary<string, GlobalVariable<MachineContext, OperationContext>>();

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null name before the list is touched, so a
        /// rejected variable never appears in Variables.
        /// </summary>
        public void AddVariable(GlobalVariable<MachineContext, OperationContext> v)
        {
            FVariablesIndex.Add(v.Name, v);
            Variables.Add(v);
        }

        public GlobalVariable<MachineContext, OperationContext> FindVariable(string name)
        {
            GlobalVariable<MachineContext, OperationContext> r;
            if (FVariablesIndex.TryGetValue(name, out r) == false)
            {
                return null;
            }
            return r;
        }

		/// <summary>
		/// Actions are stored only by name. There is no list in insertion order.
		/// </summary>
		private readonly Dictionary<string, IAction<MachineContext, OperationContext>> FActions
			= new Dictionary<string, IAction<MachineContext, OperationContext>>();

        /// <summary>
        /// A duplicate action name throws from Dictionary.Add.
        /// </summary>
        public void AddAction(string name, IAction<MachineContext, OperationContext> action)
        {
        	FActions.Add(name, action);
        }
        
        public IAction<MachineContext, OperationContext> FindAction(string name)
        {
        	IAction<MachineContext, OperationContext> r;
        	if (FActions.TryGetValue(name, out r) == false)
        	{
        		return null;
        	}
        	return r;
        }
    }
}
