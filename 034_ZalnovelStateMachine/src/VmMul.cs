/*
 * Implements multiplication as a left fold over a call list whose first item is the operator,
 * evaluating each operand once, left to right. Each pair widens: int with int stays int, long
 * mixed with int or long gives long, and any double makes the result double.
 */
namespace Zalnovel.StateMachine
{ public class VmMul<MachineContext, OperationContext>
   : IVmItem<MachineContext, OperationContext>
  { public static IVmItem<MachineContext, OperationContext>
      Mul(IVmItem<MachineContext, OperationContext> a,
          IVmItem<MachineContext, OperationContext> b)
    { { var x = a as VmType<MachineContext, OperationContext, int>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, int>(x.Value * y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, long>(x.Value * y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value * y.Value);
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, long>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, long>(x.Value * y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, long>(x.Value * y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value * y.Value);
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, double>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value * y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value * y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value * y.Value);
          }
        }
      }
      // A non-numeric operand makes the running product int 0, and since later steps multiply that
      // zero, the final result stays zero even when later operands are numeric.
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
          old = Mul(old, arglist.Items[i].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil));
        // Example: (* 2 3 0.5) gives int 6, then double 3.0; a single operand is returned as
        // evaluated, unchanged.
        return old;
      }
      // Arguments that are not a list yield int 0.
      return new VmType<MachineContext, OperationContext, int>(0);
  } }
}
