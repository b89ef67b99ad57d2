/*
 * Extends the inference machine so that assigning a global variable re-evaluates the rules that
 * depend on it. AddVariable registers the variable in the machine context and subscribes to its
 * ValueChanged event. The handler re-checks only the rules the variable lists as affected, queues
 * those that can fire in the working set, and runs the firing loop. ParseCondition scans text into
 * tokens and builds a script condition whose names resolve against the context's variables.
 */
using System;

namespace Zalnovel.StateMachine
{
    public class EnvironmentMachine<MachineContext, OperationContext>
        : InferenceMachine<MachineContext, OperationContext>
        where MachineContext : InferenceEnvironment<MachineContext, OperationContext>
        where OperationContext : IInferenceMachineOperationContext
    {
        public EnvironmentMachine()
            : base()
        { }

        /// <summary>
        /// The context's index throws on a duplicate name before the subscription below runs, so a
        /// rejected variable gets no handler.
        /// </summary>
        public void AddVariable(GlobalVariable<MachineContext, OperationContext> v, MachineContext c)
        {
            c.AddVariable(v);
            v.ValueChanged += new EventHandler<EventArgs>(v_ValueChanged);
        }

        void v_ValueChanged(object sender, EventArgs e)
        {
            GlobalVariable<MachineContext, OperationContext> v
                = (GlobalVariable<MachineContext, OperationContext>)sender;
            // Если переменная изменилась то затрагиваются только правила имеющие с ней общие свяьзи

            foreach (IRule<MachineContext, OperationContext> r in v.AffectedRules)
            {
                // Rules are checked against the contexts stored by the most recent
                // InternalFireRules call. That call may still be running, when the assignment
                // comes from a rule action.
                if (r.CanFire(FMachineContext, FOperationContext))
                {
                    FWorkingSet.Add(r);
                }
            }
            // With allowed 0 there is no round limit. The resulting operation context is kept for
            // the next change.
            FOperationContext = InternalFireRules(FMachineContext, FOperationContext, 0);
        }

        /// <summary>
        /// Builds a condition from text; names are looked up among the variables of c. Returns null
        /// when a bracket does not match.
        /// </summary>
        public ICondition<MachineContext, OperationContext> ParseCondition(MachineContext c, string s)
        {
            ScriptCondition<MachineContext, OperationContext> r
                = new ScriptCondition<MachineContext, OperationContext>();
            TokenList root = new Scaner().Scan(s);
            if (root == null)
            {
                return null;
            }
            // Names are resolved through FindVariable at parse time and give null when not yet
            // added. Variables must therefore be added before any condition that mentions them is
            // parsed, so that AddRule can link them to the rule.
            r.Expression = VirtualMachine<MachineContext, OperationContext>.Build(root, name => c.FindVariable(name));
            return r;
        }

    }
}
