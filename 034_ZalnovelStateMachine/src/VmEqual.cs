/*
 * Implements numeric equality over a call list: every operand after the operator is compared with
 * the first one, and the call yields the True or False atom. Comparison widens the narrower side,
 * so int 1, long 1 and double 1.0 are all equal.
 */
namespace Zalnovel.StateMachine
{ public class VmEqual<MachineContext, OperationContext>
   : IVmItem<MachineContext, OperationContext>
  { public static bool
      IsEqual(IVmItem<MachineContext, OperationContext> a,
              IVmItem<MachineContext, OperationContext> b)
    { { var x = a as VmType<MachineContext, OperationContext, int>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value == y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value == y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return x.Value == y.Value;
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, long>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value == y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value == y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return x.Value == y.Value;
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, double>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return x.Value == y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return x.Value == y.Value;
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return x.Value == y.Value;
          }
        }
      }
      // Only int, long and double are compared; two equal strings, atoms or lists are reported
      // unequal.
      return false;
    }

    public IVmItem<MachineContext, OperationContext>
      Eval(MachineContext c, OperationContext e,
           bool reference, IVmItem<MachineContext, OperationContext> args)
    { var arglist = args as Zalnovel.StateMachine.VmList<MachineContext, OperationContext>;
      if (arglist != null)
      { int n = arglist.Items.Count;
        int i = 2;
        // The first operand is the fixed reference value; it is never replaced during the loop.
        IVmItem<MachineContext, OperationContext> old = arglist.Items[1].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil);
        for (; i < n; i++)
        { if (!IsEqual(old, arglist.Items[i].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil)))
            return VmAtom<MachineContext, OperationContext>.False;
        }
        // A single operand, with nothing to compare, yields True.
        return VmAtom<MachineContext, OperationContext>.True;
      }
      // Non-list arguments yield False.
      return VmAtom<MachineContext, OperationContext>.False;
  } }
}
