/*
 * Forward-chaining rule engine. InternalFireRules repeatedly collects rules whose conditions hold,
 * fires the first one by priority whose action runs, and loops while some rule fires. The working
 * set is state shared with subclasses: when they pre-fill it, a round tries only those rules, and
 * when it is empty a round scans every rule. AddRule also walks script conditions to record, on
 * each global variable, which rules depend on it.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Машина логического вывода
    /// </summary>
    public class InferenceMachine<MachineContext, OperationContext> 
        : IInferenceMachine<MachineContext, OperationContext>
        where MachineContext : IInferenceMachineContext<MachineContext, OperationContext>
        where OperationContext : IInferenceMachineOperationContext
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public InferenceMachine()
        {
            Rules = new List<IRule<MachineContext, OperationContext>>();
        }

        /// <summary>
        /// Rules in the machine
        /// </summary>
        public List<IRule<MachineContext, OperationContext>> Rules
        { get; set; }

        /// <summary>
        /// Dynamically working-set of rules
        /// </summary>
        protected List<IRule<MachineContext, OperationContext>> 
            FWorkingSet = new List<IRule<MachineContext, OperationContext>>();

        /// <summary>
        /// Add rule to the machine
        /// </summary>
        /// <param name="r"></param>
        public void AddRule(IRule<MachineContext, OperationContext> r)
        {
            this.Rules.Add(r);

            // Only ScriptCondition expressions are walked for dependencies. Rules with other
            // conditions are considered only when a round scans the full rule list.
            ScriptCondition<MachineContext, OperationContext> sc = r.Condition as ScriptCondition<MachineContext, OperationContext>;
            if (sc != null)
            {
                UpdateVariablesDependencies(sc.Expression, r);
            }
        }

        /// <summary>
        /// Построение эффективных связей между правилами и зависимыми переменными
        /// </summary>
        /// <param name="c"></param>
        /// <param name="r"></param>
        private void UpdateVariablesDependencies(
            IVmItem<MachineContext, OperationContext> c, 
            IRule<MachineContext, OperationContext> r)
        {
           // Records the rule on each GlobalVariable reached through nested lists; sequences are
           // lists, so they are walked the same way. The walk does not look into a variable's
           // Value, and other item kinds are ignored.
           GlobalVariable<MachineContext, OperationContext> gv
                = c as GlobalVariable<MachineContext, OperationContext>;
            if (gv != null)
            {
                gv.AffectedRules.Add(r);
            }
            else
            {
                VmList<MachineContext, OperationContext> list
                    = c as VmList<MachineContext, OperationContext>;
                if (list != null)
                { 
                    foreach (IVmItem<MachineContext, OperationContext> vmItem in list.Items)
                    {
                        UpdateVariablesDependencies(vmItem, r);
                    }
                }
                else
                {
                    VmSequence<MachineContext, OperationContext> vmSeq 
                        = c as VmSequence<MachineContext, OperationContext>;
                    if (vmSeq != null)
                    {
                        foreach (IVmItem<MachineContext, OperationContext> vmItem in vmSeq.Items)
                        { 
                            UpdateVariablesDependencies(vmItem, r);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Запуск автомата без остановки
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected OperationContext InternalFireRules(MachineContext c, OperationContext e, int allowed)
        {
            // Stored for EnvironmentMachine's change handler, which can run while rules fire here.
            FMachineContext = c;
            FOperationContext = e;
            bool fired;
            do 
            {
                fired = false;
                // An empty working set means no change handler queued rules, so every rule is
                // checked.
                if (FWorkingSet.Count == 0)
                {
                    foreach (IRule<MachineContext, OperationContext> r in Rules)
                    {
                        if (r.CanFire(c, e))
                        {
                            FWorkingSet.Add(r);
                        }
                    }
                }
                List<IRule<MachineContext, OperationContext>> ws = FWorkingSet;
                // Swapping in a fresh list before firing means rules queued by change handlers
                // during this round go into the next round's set, not into the list being
                // iterated.
                FWorkingSet = new List<IRule<MachineContext, OperationContext>>();
                if (ws.Count > 0)	// If rules is
                {
                    // Решить какое из правил в ws можно исполнить
                    ws.Sort(
                        delegate(IRule<MachineContext, OperationContext> a, IRule<MachineContext, OperationContext> b)
                    {
                        // Ascending by Priority, so the smallest value is tried first: priorities
                        // 5, 1, 3 are tried as 1, 3, 5. List.Sort is not stable, so equal
                        // priorities may come in any order.
                        return Comparer<int>.Default.Compare(a.Priority, b.Priority);
                    });
                    //Run rules
                    int i = 0, n = ws.Count;
                    // Rules are tried in order until one reports that it fired. A cancelled rule
                    // still passes on its possibly changed context, and the next rule is tried. At
                    // most one rule fires per round; the other candidates are dropped and
                    // re-checked next round.
                    while (i < n && !fired)
                    {
                        Tuple<OperationContext, bool> r = ws[i].Fire(c, e);
                        e = r.Item1;
                        if (r.Item2)
                        {
                            fired = true;
                        }
                        else
                            i++;
                    }
                    ws.Clear();
                }
                // allowed 0 means no limit and stays 0. With allowed 2, the first round leaves 1
                // and continues, the second reaches 0, becomes -1 and ends the loop. So N allows
                // at most N rounds.
                if (allowed > 0 && --allowed == 0) allowed = -1;
            } while (fired && allowed >= 0);
            return e;
        }

        /// <summary>
        /// The last contexts given to InternalFireRules, read by the change handler in
        /// EnvironmentMachine.
        /// </summary>
        protected MachineContext FMachineContext;
        protected OperationContext FOperationContext;

        /// <summary>
        /// Запуск автомата в указанном состоянии до тех пор пока возможны переходы
        /// </summary>
        /// <param name="stage"></param>
        /// <param name="e"></param>
        public OperationContext Run(InferenceStage stage, MachineContext c, OperationContext e)
        {
            // The stage is set on the operation context before any condition is checked, so every
            // condition and action receives it.
            e.Stage = stage;
            e = InternalFireRules(c, e, 0);
            return e;
        }
    }
}
