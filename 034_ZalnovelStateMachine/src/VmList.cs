/*
 * Expression list evaluated like a call: the first item is evaluated with the whole list as args,
 * so operators such as VmAnd or VmIf read their operands from index 1 onward. An empty list
 * evaluates to Nil.
 */
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Оболочка для списка выражений - виртуальный метод вычисляет первое выражение списка и отдает его обратно
    /// </summary>
    public class VmList<MachineContext, OperationContext> : IVmItem<MachineContext, OperationContext>
    {
        public VmList()
        {
            Items = new List<IVmItem<MachineContext, OperationContext>>();
        }

        /// <summary>
        /// Capacity only presizes storage; Items still starts empty.
        /// </summary>
        public VmList(int capacity)
        {
            Items = new List<IVmItem<MachineContext, OperationContext>>(capacity);
        }


        public List<IVmItem<MachineContext, OperationContext>> Items { get; set; }

        public virtual IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args)
        {
            if (Items.Count > 0)
            {
                // The list passes itself as args, discarding the args it received. The reference
                // flag passes through to the head, which decides how to use it.
                return Items[0].Eval(c, e, reference, this);
            }
            return VmAtom<MachineContext, OperationContext>.Nil;
        }
    }
}
