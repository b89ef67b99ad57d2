/*
 * Shared context, operation and event types for the state-machine tests, and a presenter that
 * proceeds on its own from another thread. StateMachine.Run is checked to leave a state when its
 * time-out runs out, or when its presenter raises Proceed. EventMachine is checked to change state
 * only on an event whose Kind matches the transition.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zalnovel.StateMachine;

namespace StateMachine.Tests
{
    /// <summary>
    /// An environment with nothing added, used as the context for every machine in these tests.
    /// </summary>
    public class Ctx : InferenceEnvironment<Ctx, Op> { }

    /// <summary>
    /// Implements both operation interfaces, so one type serves the event, state and inference
    /// machines.
    /// </summary>
    public class Op : IInferenceMachineOperationContext, IEventMachineOperationContext<int>
    {
        public bool IsTimeOut { get; set; }
        public bool IsHandled { get; set; }
        public InferenceStage Stage { get; set; }
        public IEventContext<int> Event { get; set; }
        public bool NeedProceed { get; set; }
    }

    public class Ev : IEventContext<int>
    {
        public int Kind { get; set; }
    }

    // Proceeds from another thread shortly after its state is activated, as a user would.
    public class AutoPresenter : IStatePresenter<Ctx, Op>
    {
        /// <summary>
        /// Proceeds 100 ms after activation, on a thread-pool thread.
        /// </summary>
        public void ActivateState(Ctx context, Op e) { ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(100); Proceed(e); }); }
        public Op DeactivateState(Ctx context, Op e) { return e; }
        public void OnStart(Ctx context, Op e) { }
        public void OnStop(Ctx context, Op e) { }
        public event Action<Op> Proceed;
        public bool HasHandler() { return Proceed != null; }
    }

    public class MachineTests
    {
        private static void RunToEnd(StateMachine<Ctx, Op> m, IState<Ctx, Op> from, IState<Ctx, Op> to)
        {
            // Runs the machine on a task with a 5-second limit, so a machine that never reaches
            // the target fails the test instead of hanging it.
            Assert.True(Task.Run(() => m.Run(new Ctx(), from, to, new Op())).Wait(5000));
            Assert.Same(to, m.ActiveState);
        }

        [Fact]
        public void StateMachineLeavesStateOnTimeout()
        {
            var m = new StateMachine<Ctx, Op>();
            // s1 has a time-out and no presenter, so only the time-out can move the machine on.
            var s1 = new BasicState<Ctx, Op> { StateTimeOut = 100 };
            var s2 = new BasicState<Ctx, Op>();
            m.AddState(s1);
            m.AddState(s2);
            m.MakeTransition(s1, s2);
            RunToEnd(m, s1, s2);
        }

        [Fact]
        public void StateMachineLeavesStateOnPresenterProceed()
        {
            var m = new StateMachine<Ctx, Op>();
            var s1 = m.AddState("s1", new AutoPresenter());
            var s2 = m.AddState("s2", null);
            m.MakeTransition(s1, s2);
            RunToEnd(m, s1, s2);
        }

        [Fact]
        public void EventMachineMovesOnDirectEventOfItsKind()
        {
            var m = new EventMachine<Ctx, Op, Ev, int>();
            var s1 = new BasicState<Ctx, Op>();
            var s2 = new BasicState<Ctx, Op>();
            m.AddState(s1);
            m.AddState(s2);
            // The transition is keyed by event Kind 1.
            m.MakeTransition(s1, s2, 1);
            var c = new Ctx();
            // Start returns with s1 active, so events can be directed from the test thread.
            m.Start(c, s1, new Op());
            // An event of Kind 2 matches no transition and leaves s1 active.
            m.DirectEvent(c, new Ev { Kind = 2 });
            Assert.Same(s1, m.ActiveState);
            m.DirectEvent(c, new Ev { Kind = 1 });
            Assert.Same(s2, m.ActiveState);
        }
    }
}
