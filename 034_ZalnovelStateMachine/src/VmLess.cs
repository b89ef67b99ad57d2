/*
 * Implements strict numeric ordering over a call list: each operand must be smaller than the one
 * after it, and the call yields the True or False atom. Mixed int, long and double pairs are
 * compared after widening the narrower side.
 */
namespace Zalnovel.StateMachine
{ public class VmLess<MachineContext, OperationContext>
   : IVmItem<MachineContext, OperationContext>
  { public static bool
      IsLess(IVmItem<MachineContext, OperationContext> a,
             IVmItem<MachineContext, OperationContext> b)
    { { var x = a as VmType<MachineContext, OperationContext, int>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value < y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value < y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return x.Value < y.Value;
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, long>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value < y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value < y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            // The long converts to double here, so precision beyond what a double holds is lost in
            // the comparison.
            if (y != null)
              return x.Value < y.Value;
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, double>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value < y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value < y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return x.Value < y.Value;
          }
        }
      }
      // Any operand that is not int, long or double makes the comparison false, so (< 1 "a") is
      // False.
      return false;
    }

    public IVmItem<MachineContext, OperationContext>
      Eval(MachineContext c, OperationContext e,
           bool reference, IVmItem<MachineContext, OperationContext> args)
    { var arglist = args as Zalnovel.StateMachine.VmList<MachineContext, OperationContext>;
      if (arglist != null)
      { int n = arglist.Items.Count;
        int i = 2;
        // Operands start at index 1 after the operator, and at least one is needed for Items[1] to
        // exist.
        IVmItem<MachineContext, OperationContext> old = arglist.Items[1].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil);
        for (; i < n; i++)
        { IVmItem<MachineContext, OperationContext> next = arglist.Items[i].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil);
          // Stops at the first failing pair, leaving later operands unevaluated: (< 1 2 2) fails
          // at 2 < 2 and returns False.
          if (!IsLess(old, next))
            return VmAtom<MachineContext, OperationContext>.False;
          old = next;
        }
        // A single operand yields True.
        return VmAtom<MachineContext, OperationContext>.True;
      }
      // Non-list arguments yield False.
      return VmAtom<MachineContext, OperationContext>.False;
  } }
}
