/*
 * Declares token kinds and the contracts of a virtual machine that finds and adds variables and
 * parses a string into an evaluable item.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    public enum TokenKind { Token, Range, List }

    public interface IToken
    {
        TokenKind Kind { get; }
    }

    public interface IVirtualMachine<MachineContext, OperationContext>
    {
        VmVariable<MachineContext, OperationContext> FindVariable(string v);

        void AddVariable(VmVariable<MachineContext,OperationContext> v);

        IVmItem<MachineContext, OperationContext> Parse(MachineContext c, OperationContext e, string s);
    }

    public interface IVmItem<MachineContext,OperationContext>
    {
        /// <summary>
        /// Eval takes a reference flag and an argument item, and returns another item.
        /// </summary>
        IVmItem<MachineContext, OperationContext> Eval(MachineContext c, OperationContext e, bool reference, IVmItem<MachineContext, OperationContext> args);
    }
}
