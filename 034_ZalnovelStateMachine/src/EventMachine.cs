/*
 * Extends the base machine so that external events can both notify registered handler states and
 * move the machine along event-specific edges. Handlers are kept in lists per event kind. Event
 * edges live in a DirectEventTransition that wraps a state's earlier transition as its Default, so
 * the MakeTransition overrides install a plain transition on a state with none, or replace only
 * the Default of an existing event transition. DirectEvent first notifies the handlers for the
 * event's kind, then, if the active state's event transition knows that kind, deactivates the
 * state and activates the mapped target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalnovel.StateMachine
{
	/// <summary>
	/// Автомат, который реагирует на внешние события
	/// </summary>
	public class EventMachine<MachineContext, OperationContext, EventContext, EventKind> : 
		StateMachine<MachineContext, OperationContext>, IEventMachine<MachineContext, OperationContext, EventContext, EventKind>,
		IStateMachine<MachineContext, OperationContext>
        where MachineContext : IMachineContext<MachineContext, OperationContext>
        where OperationContext : IEventMachineOperationContext<EventKind>
		where EventContext : IEventContext<EventKind>
	{
		/// <summary>
		/// Набор обработчиков событий.
		/// </summary>
        private Dictionary<EventKind, List<IState<MachineContext, OperationContext>>> FHandlers 
            = new Dictionary<EventKind, List<IState<MachineContext, OperationContext>>>();

		/// <summary>
		/// Регистрация обработчика внутреннего события конечного автомата.
		/// </summary>
		/// <param name="kind">Тип события.</param>
		/// <param name="handler">Обработчик.</param>
        public void RegisterHandler(EventKind kind, IState<MachineContext, OperationContext> handler)
        {
            // Handlers are grouped per event kind; the first registration for a kind creates its
            // list.
            List<IState<MachineContext, OperationContext>> set;
            if (!FHandlers.TryGetValue(kind, out set))
            {
                set = new List<IState<MachineContext, OperationContext>>() { handler };
                FHandlers.Add(kind, set);
            }
            else
            {
                // Duplicates are not filtered: registering the same handler twice makes
                // DirectEvent call it twice, and handlers run in registration order.
                set.Add(handler);
            }
		}

		/// <summary>
		/// Переход по события: добавить переход.
		/// </summary>
		/// <param name="sFrom">Состояние-источник.</param>
		/// <param name="sTo">Состояние-сток.</param>
		/// <param name="kind">Вид события.</param>
		public void MakeTransition(IState<MachineContext, OperationContext> sFrom, 
            IState<MachineContext, OperationContext> sTo, EventKind kind)
		{
			// Event edges from one source state share a single DirectEventTransition, so later
			// calls reuse the one already installed.
			DirectEventTransition<MachineContext, OperationContext, EventKind>
				tx = sFrom.Transition as DirectEventTransition<MachineContext, OperationContext, EventKind>;
			if (tx == null)
			{
				// The state's previous transition, possibly null, becomes the Default, so Proceed
				// and timer-driven moves keep following it. When event edges are added first,
				// Default stays null until one of the overrides below sets it.
				tx = new DirectEventTransition<MachineContext, OperationContext, EventKind>(sFrom.Transition);
				sFrom.Transition = tx;
			}
            // A second edge for the same kind from the same source makes the dictionary's Add
            // throw ArgumentException.
            tx.AddTransition(kind, sTo);
		} // MakeTransition ---------

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        public override void MakeTransition(IState<MachineContext, OperationContext> stateFrom,
            IState<MachineContext, OperationContext> stateTo)
		{
            // With no transition yet, this behaves like the base version and installs a plain
            // edge.
            if (stateFrom.Transition == null)
            {
                stateFrom.Transition = new NonConditionalTransition<MachineContext, OperationContext>(
                    stateTo);
                return;
            }
            // If the state already carries event edges, only the Default is swapped, so the event
            // edges survive. If the state holds any other transition kind, the call leaves it
            // unchanged.
            DirectEventTransition<MachineContext, OperationContext, EventKind> letx 
                = stateFrom.Transition as DirectEventTransition<MachineContext, OperationContext, EventKind>;
            if (letx != null)
            {
                letx.Default = new NonConditionalTransition<MachineContext, OperationContext>(
                    stateTo);
            }
		}

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        /// <param name="cond">Условие выбора состояния.</param>
        /// <param name="ifTrue">Состояние выбранное, если условие истинно.</param>
        /// <param name="ifFalse">Состояние выбранное, если условие ложно.</param>
        public override void MakeTransition(IState<MachineContext, OperationContext> stateFrom,
            Predicate<OperationContext> cond,
            IState<MachineContext, OperationContext> ifTrue, IState<MachineContext, OperationContext> ifFalse)
		{
            // Same pattern as the plain override: a fresh conditional transition when empty,
            // otherwise only the Default of an event transition is replaced.
            if (stateFrom.Transition == null)
            {
                stateFrom.Transition = new ConditionalTransition<MachineContext, OperationContext>(cond,
                    new NonConditionalTransition<MachineContext, OperationContext>(ifTrue),
                    new NonConditionalTransition<MachineContext, OperationContext>(ifFalse));
                return;
            }
            DirectEventTransition<MachineContext, OperationContext, EventKind> letx
                = stateFrom.Transition as DirectEventTransition<MachineContext, OperationContext, EventKind>;
            if (letx != null)
            {
                letx.Default = new ConditionalTransition<MachineContext, OperationContext>(cond,
                    new NonConditionalTransition<MachineContext, OperationContext>(ifTrue),
                    new NonConditionalTransition<MachineContext, OperationContext>(ifFalse));
            }
		}

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        /// <param name="f">Процедура выбора следующего состояния.</param>
		public override void MakeTransition(IState<MachineContext, OperationContext> stateFrom,
            Transition<MachineContext, OperationContext> f)
        {
            // Same pattern for a user-supplied selection procedure.
            if (stateFrom.Transition == null)
            {
                stateFrom.Transition = new UserTransition<MachineContext, OperationContext>(f);
                return;
            }
            DirectEventTransition<MachineContext, OperationContext, EventKind> letx
                = stateFrom.Transition as DirectEventTransition<MachineContext, OperationContext, EventKind>;
            if (letx != null)
            {
                letx.Default = new UserTransition<MachineContext, OperationContext>(f);
            }
		}

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        /// <param name="cond">Условие выбора состояния.</param>
        /// <param name="states">Множество возможных состояний целей перехода.</param>
        public override void MakeTransition(IState<MachineContext, OperationContext> stateFrom,
            Func<OperationContext, int> cond,
            params IState<MachineContext, OperationContext>[] states)
		{
            // Each target is wrapped in its own fixed transition, so index i returned by cond
            // picks states[i]: with states (A, B, C) and cond returning 1, selection yields B. An
            // index outside the array throws when the selection runs.
            List<ITransition<MachineContext, OperationContext>> state2transition =
                new List<ITransition<MachineContext, OperationContext>>();
            foreach (IState<MachineContext, OperationContext> item in states)
            {
                state2transition.Add(new NonConditionalTransition<MachineContext, OperationContext>(item));
            }

            // The wrapper array is built before the check, so both branches get the same mapping.
            if (stateFrom.Transition == null)
            {
                stateFrom.Transition = new SelectorTransition<MachineContext, OperationContext>(cond,
                    state2transition.ToArray()
                );
                return;
            }
            DirectEventTransition<MachineContext, OperationContext, EventKind> letx
                = stateFrom.Transition as DirectEventTransition<MachineContext, OperationContext, EventKind>;
            if (letx != null)
            {
                letx.Default = new SelectorTransition<MachineContext, OperationContext>(cond,
                    state2transition.ToArray()
                );
            }
		}

		/// <summary>
		/// Виртуальная процедура задания переходов. 
		/// Допускает перегрузку наследниками.
		/// </summary>
		/// <param name="stateFrom">Состояние-источник перехода.</param>
        /// <param name="cond">Условие выбора состояния.</param>
        /// <param name="states">Множество возможных состояний целей перехода.</param>
		public override void MakeTransition<T>(IState<MachineContext, OperationContext> stateFrom, 
            Func<OperationContext, T> cond,
            params Tuple<T, IState<MachineContext, OperationContext>>[] states)
		{
            // Each (key, state) pair becomes a key mapped to a fixed transition. Duplicate keys
            // make the DirectorTransition constructor throw, and a key returned by cond that is
            // not listed throws KeyNotFoundException when the selection runs.
            List<KeyValuePair<T, ITransition<MachineContext, OperationContext>>> state2transition =
                new List<KeyValuePair<T, ITransition<MachineContext, OperationContext>>>();
            foreach (Tuple<T, IState<MachineContext, OperationContext>> item in states)
            {
                state2transition.Add(
                    new KeyValuePair<T, ITransition<MachineContext, OperationContext>>(
                        item.Item1,
                        new NonConditionalTransition<MachineContext, OperationContext>(
                            item.Item2
                        )
                    )
                );
            }

            // Same install-or-replace-Default pattern as the other overrides.
            if (stateFrom.Transition == null)
            {
                stateFrom.Transition = new DirectorTransition<MachineContext, OperationContext, T>(cond,
                    state2transition.ToArray()
                );
                return;
            }
            DirectEventTransition<MachineContext, OperationContext, EventKind> letx
                = stateFrom.Transition as DirectEventTransition<MachineContext, OperationContext, EventKind>;
            if (letx != null)
            {
                letx.Default = new DirectorTransition<MachineContext, OperationContext, T>(cond,
                    state2transition.ToArray()
                );
            }
		}

		/// <summary>
		/// Метод обработки событий.
		/// </summary>
        /// <param name="context">Контекст конечного автомата.</param>
        /// <param name="e">Контекст события.</param>
		public void DirectEvent(MachineContext context, EventContext e)
        {
            List<IState<MachineContext, OperationContext>> set;
            // Handlers run whether or not the active state reacts to this event kind.
            if (FHandlers.TryGetValue(e.Kind, out set))
            {
                // The default MakeEventOperation returns the active state's own ActiveOperation
                // with Event set, so handlers work on that same object rather than on a copy.
                OperationContext eventCtx = MakeEventOperation(FActiveState.ActiveOperation, e);
                // Handlers receive the context with NeedProceed cleared before any of them runs.
                eventCtx.NeedProceed = false;
                // Every handler for the kind gets the same context object, so changes made by one
                // are visible to the next.
                foreach (IState<MachineContext, OperationContext> next in set)
                {
                    next.HandleEvent(context, eventCtx);
                }
            }

            // Only the active state's event edges are consulted; a kind it has no edge for leaves
            // the state active and stops here.
            DirectEventTransition<MachineContext, OperationContext, EventKind> tx = 
                FActiveState.Transition as DirectEventTransition<MachineContext, OperationContext, EventKind>;
            if (tx != null && tx.CanHandle(context, e.Kind))
            {
                // As in the timer and Proceed paths, the state is deactivated before selection,
                // and the context it returns carries the event into the transition.
                OperationContext eventCtx = FActiveState.DeactivateState(context, false);
                // SelectState reads the kind from this Event; since CanHandle has confirmed the
                // key, it returns the mapped state directly instead of consulting Default.
                eventCtx.Event = e;
                IState<MachineContext, OperationContext> newst = tx.SelectState(context, eventCtx);
                // A null result, which happens when the edge was registered with a null target,
                // keeps the current state and reports TransitionCancelled instead.
                if (newst != null)
                {
                    // ActivateState restarts the state timer and, if the target is the awaited
                    // final state, releases a waiting Run.
                    ActivateState(newst, context, eventCtx);
                }
                else
                {
                    FActiveState.TransitionCancelled(context, eventCtx);
                }
            }
        } // DirectEvent --------

        /// <summary>
        /// Builds the context handed to event handlers; derived machines can override it to give
        /// handlers a separate context.
        /// </summary>
        public virtual OperationContext MakeEventOperation(OperationContext a, EventContext e)
        {
            // Mutates and returns the passed context itself, so the event stays attached to the
            // active operation afterwards.
            a.Event = e;
            return a;
        }
	}
}
