/*
 * Represents a named user function whose call is expanded by substitution: each parameter variable
 * in Arguments maps to a new variable holding the call's argument, Body is copied with those
 * replacements, and the copy is evaluated. Two flags choose whether arguments are evaluated before
 * binding and whether all of them are gathered into one list for the first parameter. Values are
 * bound in the new variables, never in the stored parameters.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{ public class VmFunc<MachineContext, OperationContext>
   : VmAtom<MachineContext, OperationContext>
  { public VmSequence<MachineContext, OperationContext> Body { get; set; }
    public VmList<MachineContext, OperationContext> Arguments { get; set; }
    public bool EvalArgumentsBeforeCall { get; set; }
    public bool ListArgumentsBeforeCall { get; set; }

    public VmFunc(string name) : base(name)
    { }

    /// <summary>
    /// Rebuilds lists and sequences level by level, swapping in any item found as a key in map;
    /// other items are returned as they are and shared with the template.
    /// </summary>
    public IVmItem<MachineContext, OperationContext>
      Emit(IVmItem<MachineContext, OperationContext> template,
           Dictionary<IVmItem<MachineContext, OperationContext>,
                      IVmItem<MachineContext, OperationContext>>
             map)
    { if (map.ContainsKey(template))
        return map[template];
      VmList<MachineContext, OperationContext> n = template as VmList<MachineContext, OperationContext>;
      if (n != null)
      { VmList<MachineContext, OperationContext> res = new VmList<MachineContext, OperationContext>(n.Items.Count);
        foreach (var x in n.Items)
          res.Items.Add(Emit(x, map));
        return res;
      }
      VmSequence<MachineContext, OperationContext> p = template as VmSequence<MachineContext, OperationContext>;
      if (p != null)
      { VmSequence<MachineContext, OperationContext> res = new VmSequence<MachineContext, OperationContext>();
        foreach (var x in p.Items)
          res.Items.Add(Emit(x, map));
        return res;
      }
      return template;
    }

    public override IVmItem<MachineContext, OperationContext>
      Eval(MachineContext c, OperationContext e,
           bool reference, IVmItem<MachineContext, OperationContext> args)
    { VmList<MachineContext, OperationContext> arglist = args as VmList<MachineContext, OperationContext>;
      if (arglist != null)
      { Dictionary<IVmItem<MachineContext, OperationContext>,
                   IVmItem<MachineContext, OperationContext>> subs =
          new Dictionary<IVmItem<MachineContext, OperationContext>,
                         IVmItem<MachineContext, OperationContext>>();
        // Index 0 of the call list is the function itself, so actual arguments start at 1.
        int i = 1;
        int n = arglist.Items.Count;
        if (EvalArgumentsBeforeCall)
        { if (ListArgumentsBeforeCall)
          { var v = Arguments.Items[0] as VmVariable<MachineContext, OperationContext>;
            var w = new VmVariable<MachineContext, OperationContext>(v.Name);
            var l = new VmList<MachineContext, OperationContext>();
            w.Value = l;
            for (; i < n; i++)
              l.Items.Add(arglist.Items[i].Eval(c, e, reference, Nil));
            subs.Add(Arguments.Items[0], w);
          }
          else
          { int j = 0;
            foreach (var z in Arguments.Items)
            { var v = Arguments.Items[j] as VmVariable<MachineContext, OperationContext>;
              var w = new VmVariable<MachineContext, OperationContext>(v.Name);
              // Positional binding: a missing argument gets Nil and extra ones are ignored; for
              // Arguments (x y) and call (f 5), x gets 5 and y gets Nil.
              if (i < n)
                w.Value = arglist.Items[i].Eval(c, e, reference, Nil);
              else
                w.Value = Nil;
              // Dictionary.Add throws if the same parameter item appears twice in Arguments.
              subs.Add(z, w);
              i++;
              j++;
            }
          }
        }
        else
        { if (ListArgumentsBeforeCall)
          { var v = Arguments.Items[0] as VmVariable<MachineContext, OperationContext>;
            var w = new VmVariable<MachineContext, OperationContext>(v.Name);
            var l = new VmList<MachineContext, OperationContext>();
            w.Value = l;
            for (; i < n; i++)
              l.Items.Add(arglist.Items[i]);
            subs.Add(Arguments.Items[0], w);
          }
          else
          { int j = 0;
            foreach (var z in Arguments.Items)
            { var v = Arguments.Items[j] as VmVariable<MachineContext, OperationContext>;
              var w = new VmVariable<MachineContext, OperationContext>(v.Name);
              if (i < n)
                w.Value = arglist.Items[i];
              else
                w.Value = Nil;
              subs.Add(z, w);
              i++;
              j++;
            }
          }
        }
        IVmItem<MachineContext, OperationContext> copied = Emit(Body, subs);
        // The copy runs with the caller's contexts, reference flag and original call list.
        return copied.Eval(c, e, reference, args);
      }
      // Non-list arguments return Nil without touching the body.
      return Nil;
}
} }
