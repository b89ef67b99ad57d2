namespace Zalnovel.StateMachine
{ public interface IEventContext<out EventKind>
  { EventKind Kind { get; }
} }
