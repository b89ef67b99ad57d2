/*
 * Assignment operator (set target value). It evaluates the target in reference mode, so a variable
 * yields itself rather than its content, evaluates the value normally, and stores it. When the
 * target is a GlobalVariable, the store raises ValueChanged, which in an EnvironmentMachine
 * re-fires the dependent rules.
 */
namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Если первый элемент последовательности доступен для записи, то записывает 
    /// в нее вычисленное значение второго элемента.
    /// </summary>
    public class VmSet<MachineContext, OperationContext>
        : IVmItem<MachineContext, OperationContext>
    {
        public IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            VmList<MachineContext, OperationContext> list = args as VmList<MachineContext, OperationContext>;
            if (list != null)
            {
                int n = list.Items.Count;
                // Both a target and a value are required; further items are ignored.
                if (n > 2)
                {
                    // Reference mode makes VmVariable.Eval return the variable itself. A list
                    // target such as (car x) passes the flag on to x.
                    IVmItem<MachineContext, OperationContext> v = list.Items[1].Eval(c, e, true, VmAtom<MachineContext, OperationContext>.Nil);
                    // The value is evaluated before the target's type is checked, so it runs even
                    // when no assignment follows.
                    IVmItem<MachineContext, OperationContext> f = list.Items[2].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil);
                    VmVariable<MachineContext, OperationContext> vm = v as VmVariable<MachineContext, OperationContext>;
                    if (vm != null)
                    {
                        vm.Value = f;
                        // Returns the variable, not the assigned value.
                        return vm;
                    }
                }
            }
            // Missing operands, or a target that is not a variable, give Nil and nothing is
            // stored.
            return VmAtom<MachineContext, OperationContext>.Nil;
        }
    }
}
