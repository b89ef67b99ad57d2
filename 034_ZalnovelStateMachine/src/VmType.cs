/*
 * Wraps a plain .NET value of type T as a VM item. The inherited Eval returns the wrapper itself,
 * so it acts as a constant.
 */
namespace Zalnovel.StateMachine
{
    public class VmType<MachineContext, OperationContext, T>
            : VmItem<MachineContext, OperationContext>
    {
        public VmType()
        {
        }

        public VmType(T v)
        {
            Value = v;
        }

        public T Value { get; set; }
    }
}
