using System.Collections.Generic;

namespace Zalnovel.StateMachine
{ public class VirtualMachine<MachineContext, OperationContext>
   : IVirtualMachine<MachineContext, OperationContext>
  { private Dictionary<string, VmVariable<MachineContext, OperationContext>>
      FVariables = new Dictionary<string, VmVariable<MachineContext, OperationContext>>();
    /// <summary>
    /// One scanner is shared by all Parse calls, so concurrent parsing on one instance is not
    /// isolated.
    /// </summary>
    private readonly Scaner FScaner = new Scaner();

    /// <summary>
    /// Returns null rather than throwing when the name is unknown.
    /// </summary>
    public VmVariable<MachineContext, OperationContext>
      FindVariable(string v)
    { VmVariable<MachineContext, OperationContext> res;
      if (!FVariables.TryGetValue(v, out res))
        return null;
      return res;
    }

    /// <summary>
    /// Names must be unique; Dictionary.Add throws on a duplicate name.
    /// </summary>
    public void
      AddVariable(VmVariable<MachineContext, OperationContext> v)
    { FVariables.Add(v.Name, v);
    }

    public IVmItem<MachineContext, OperationContext>
      Parse(MachineContext c, OperationContext e,
            string s)
    { FScaner.Scan(s);
      return null;
} } }
