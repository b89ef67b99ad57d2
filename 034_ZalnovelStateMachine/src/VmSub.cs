/*
 * Implements subtraction as a left fold that takes the first operand and subtracts each later one
 * in turn, evaluating each operand once. Each pair widens: int with int stays int, long mixed with
 * int or long gives long, and any double makes the result double.
 */
namespace Zalnovel.StateMachine
{ public class VmSub<MachineContext, OperationContext>
   : IVmItem<MachineContext, OperationContext>
  { public static IVmItem<MachineContext, OperationContext>
      Sub(IVmItem<MachineContext, OperationContext> a,
          IVmItem<MachineContext, OperationContext> b)
    { { var x = a as VmType<MachineContext, OperationContext, int>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, int>(x.Value - y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, long>(x.Value - y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value - y.Value);
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, long>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, long>(x.Value - y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, long>(x.Value - y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            // Example: long 10 minus double 2.5 gives double 7.5.
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value - y.Value);
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, double>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value - y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value - y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value - y.Value);
          }
        }
      }
      // A non-numeric operand resets the running result to int 0, and later operands are
      // subtracted from that zero: (- 5 "a" 3) gives 0, then -3.
      return new VmType<MachineContext, OperationContext, int>(0);
    }

    public IVmItem<MachineContext, OperationContext>
      Eval(MachineContext c, OperationContext e,
           bool reference, IVmItem<MachineContext, OperationContext> args)
    { var arglist = args as Zalnovel.StateMachine.VmList<MachineContext, OperationContext>;
      if (arglist != null)
      { int n = arglist.Items.Count;
        // Index 0 holds the operator, so operands start at 1; a list with only the operator has no
        // Items[1] and the indexer throws.
        int i = 2;
        IVmItem<MachineContext, OperationContext> old = arglist.Items[1].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil);
        for (; i < n; i++)
          old = Sub(old, arglist.Items[i].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil));
        // Example: (- 10 3 2) gives 7, then 5; a single operand is returned as is, so (- 5) is 5,
        // not -5.
        return old;
      }
      // Arguments that are not a list yield int 0.
      return new VmType<MachineContext, OperationContext, int>(0);
  } }
}
