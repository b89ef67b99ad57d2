/*
 * A named VM variable that raises ValueChanged on every assignment of Value. It keeps the list of
 * rules whose script conditions mention it, which InferenceMachine.AddRule fills and
 * EnvironmentMachine reads.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    public class GlobalVariable<MachineContext, OperationContext>
            : VmVariable<MachineContext, OperationContext>
    {
        public GlobalVariable(string name)
            : base(name)
        {
            AffectedRules = new List<IRule<MachineContext, OperationContext>>();
        }

        /// <summary>
        /// Holds one entry per mention, so a rule that names the variable twice appears twice.
        /// </summary>
        public List<IRule<MachineContext, OperationContext>> AffectedRules
        { get; set; }

        public event EventHandler<EventArgs> ValueChanged;

        private IVmItem<MachineContext, OperationContext> FValue;

        public override IVmItem<MachineContext, OperationContext> Value
        {
            get
            {
                return FValue;
            }
            set
            {
                FValue = value;
                // Raised on every assignment, even when the new value is the same object as the
                // old one. It runs after the field is set, so handlers read the new value.
                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
