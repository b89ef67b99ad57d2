/*
 * Implements division as a left fold over the operands after the operator, each evaluated once in
 * order. Every numeric step returns a double, but a pair of whole numbers is divided in integer
 * arithmetic first and only then converted.
 */
namespace Zalnovel.StateMachine
{ public class VmDiv<MachineContext, OperationContext>
   : IVmItem<MachineContext, OperationContext>
  { public static IVmItem<MachineContext, OperationContext>
      Div(IVmItem<MachineContext, OperationContext> a,
          IVmItem<MachineContext, OperationContext> b)
    { { var x = a as VmType<MachineContext, OperationContext, int>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>((double)(x.Value / y.Value));
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>((double)(x.Value / y.Value));
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value / y.Value);
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, long>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>((double)(x.Value / y.Value));
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>((double)(x.Value / y.Value));
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value / y.Value);
          }
        }
      }
      { var x = a as VmType<MachineContext, OperationContext, double>;
        if (x != null)
        { { var y = b as VmType<MachineContext, OperationContext, int>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value / y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, long>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value / y.Value);
          }
          { var y = b as VmType<MachineContext, OperationContext, double>;
            if (y != null)
              return new VmType<MachineContext, OperationContext, double>(x.Value / y.Value);
          }
        }
      }
      // Non-numeric operands collapse the running result to int 0, which the next step then
      // divides.
      return new VmType<MachineContext, OperationContext, int>(0);
    }

    public IVmItem<MachineContext, OperationContext>
      Eval(MachineContext c, OperationContext e,
           bool reference, IVmItem<MachineContext, OperationContext> args)
    { var arglist = args as Zalnovel.StateMachine.VmList<MachineContext, OperationContext>;
      if (arglist != null)
      { int n = arglist.Items.Count;
        // Operands start at index 1 because index 0 is the operator; at least one operand is
        // required for Items[1] to exist.
        int i = 2;
        IVmItem<MachineContext, OperationContext> old = arglist.Items[1].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil);
        for (; i < n; i++)
          old = Div(old, arglist.Items[i].Eval(c, e, false, VmAtom<MachineContext, OperationContext>.Nil));
        // Example: (/ 7 2 2.0) gives 3.0 then 1.5, whereas (/ 7.0 2 2) gives 3.5 then 1.75; a
        // single operand comes back unconverted, so (/ 7) is int 7.
        return old;
      }
      // Non-list arguments give int 0.
      return new VmType<MachineContext, OperationContext, int>(0);
  } }
}
