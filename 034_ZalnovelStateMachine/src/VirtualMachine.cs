/*
 * Turns source text into evaluable items for a small bracketed language and keeps the named
 * variables that text may refer to. Parse scans the text and hands the token tree to Build, which
 * maps each token to a list, string, operator, number, registered variable or plain atom.
 * Variables must be added before parsing, because names are resolved while building.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zalnovel.StateMachine
{ public class VirtualMachine<MachineContext, OperationContext>
   : IVirtualMachine<MachineContext, OperationContext>
  { private Dictionary<string, VmVariable<MachineContext, OperationContext>>
      FVariables = new Dictionary<string, VmVariable<MachineContext, OperationContext>>();
    /// <summary>
    /// One scanner instance is reused by every Parse call on this machine.
    /// </summary>
    private readonly Scaner FScaner = new Scaner();

    /// <summary>
    /// Returns null for an unknown name, which BuildItem takes as the cue to make an atom.
    /// </summary>
    public VmVariable<MachineContext, OperationContext>
      FindVariable(string v)
    { VmVariable<MachineContext, OperationContext> res;
      if (!FVariables.TryGetValue(v, out res))
        return null;
      return res;
    }

    /// <summary>
    /// Dictionary.Add throws an ArgumentException when a variable with the same name is already
    /// registered.
    /// </summary>
    public void
      AddVariable(VmVariable<MachineContext, OperationContext> v)
    { FVariables.Add(v.Name, v);
    }

    /// <summary>
    /// The machine and operation contexts are not used while parsing; a null scan result comes back
    /// as null, not as an empty sequence.
    /// </summary>
    public IVmItem<MachineContext, OperationContext>
      Parse(MachineContext c, OperationContext e,
            string s)
    { TokenList root = FScaner.Scan(s);
      if (root == null)
        return null;
      return Build(root, FindVariable);
    }

    /// <summary>
    /// Turns the scanned text into a sequence of its expressions. A bracket gives a list, a
    /// quoted range a string, a word a number, an operator, the variable find returns, or an atom.
    /// </summary>
    public static VmSequence<MachineContext, OperationContext>
      Build(TokenList root, Func<string, VmVariable<MachineContext, OperationContext>> find)
    { VmSequence<MachineContext, OperationContext> res = new VmSequence<MachineContext, OperationContext>();
      foreach (IToken t in root.Items)
        res.Items.Add(BuildItem(t, find));
      return res;
    }

    private static IVmItem<MachineContext, OperationContext>
      BuildItem(IToken t, Func<string, VmVariable<MachineContext, OperationContext>> find)
    { if (t.Kind == TokenKind.List)
      { VmList<MachineContext, OperationContext> res = new VmList<MachineContext, OperationContext>();
        foreach (IToken x in ((TokenList)t).Items)
          res.Items.Add(BuildItem(x, find));
        return res;
      }
      if (t.Kind == TokenKind.Range)
        return new VmType<MachineContext, OperationContext, string>(TokenRange.ValueOf(t));
      // Every other token is a word, checked in a fixed order: keyword, int, long, double,
      // variable, then atom.
      string s = Token.ValueOf(t);
      // Keywords match case-sensitively and win over variables, so a variable named "if" is never
      // reached.
      switch (s)
      {
        case "+": return new VmAdd<MachineContext, OperationContext>();
        case "-": return new VmSub<MachineContext, OperationContext>();
        case "*": return new VmMul<MachineContext, OperationContext>();
        case "/": return new VmDiv<MachineContext, OperationContext>();
        case "=": return new VmEqual<MachineContext, OperationContext>();
        case "<": return new VmLess<MachineContext, OperationContext>();
        case "<=": return new VmLessOrEqual<MachineContext, OperationContext>();
        case "and": return new VmAnd<MachineContext, OperationContext>();
        case "or": return new VmOr<MachineContext, OperationContext>();
        case "not": return new VmNot<MachineContext, OperationContext>();
        case "if": return new VmIf<MachineContext, OperationContext>();
        case "set": return new VmSet<MachineContext, OperationContext>();
        case "car": return new VmCar<MachineContext, OperationContext>();
        case "cdr": return new VmCdr<MachineContext, OperationContext>();
        case "quote": return new VmQuote<MachineContext, OperationContext>();
      }
      int i; long l; double d;
      // Integer style allows a leading sign, so "-3" gives int -3, while a lone "-" already
      // matched subtraction above.
      if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
        return new VmType<MachineContext, OperationContext, int>(i);
      // Reached for whole numbers outside int range: "3000000000" fails as int and becomes a long.
      if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
        return new VmType<MachineContext, OperationContext, long>(l);
      // Float style accepts decimals and exponents, so "1.5" and "1e3" become doubles.
      if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        return new VmType<MachineContext, OperationContext, double>(d);
      // The node returned here is the registered variable object itself, shared by every place
      // that names it.
      VmVariable<MachineContext, OperationContext> v = find(s);
      if (v != null)
        return v;
      return new VmAtom<MachineContext, OperationContext>(s);
} } }
