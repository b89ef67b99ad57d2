/*
 * Implements a non-decreasing numeric check over a call list: each operand must be no greater than
 * the one after it, and the call yields the True or False atom. Mixed int, long and double pairs
 * are compared after widening the narrower side.
 */
namespace Zalnovel.StateMachine
{ public class VmLessOrEqual<MachineContext, OperationContext>
   : IVmItem<MachineContext, OperationContext>
  { public static bool
      IsLessOrEqual(IVmItem<MachineContext, OperationContext> a,
                    IVmItem<MachineContext, OperationContext> b)
    { { var x = a as VmType<MachineContext, OperationContext, int>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value <= y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value <= y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return x.Value <= y.Value;
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, long>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value <= y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value <= y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return x.Value <= y.Value;
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, double>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value <= y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value <= y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return x.Value <= y.Value;
          }
        }
      }
      // Non-numeric operands always fail, so even two identical strings are not considered less or
      // equal.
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
          // Example: (<= 1 2 2 1.5) passes 1<=2 and 2<=2, then fails 2<=1.5 and returns False; any
          // later operand is not evaluated.
          if (!IsLessOrEqual(old, next))
            return VmAtom<MachineContext, OperationContext>.False;
          // The comparison moves forward so the next operand is checked against this one, not the
          // first.
          old = next;
        }
        // A single operand yields True.
        return VmAtom<MachineContext, OperationContext>.True;
      }
      // Non-list arguments yield False.
      return VmAtom<MachineContext, OperationContext>.False;
  } }
}
