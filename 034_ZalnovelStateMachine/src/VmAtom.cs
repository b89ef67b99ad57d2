/*
 * Named atom in the script VM, plus three shared atoms True, False and Nil that operators return
 * and compare by reference. The Eval inherited from VmItem returns the atom itself. IsTrue is
 * looser than the operators: it accepts the True singleton or any atom whose Name is True, which
 * includes variables, since VmVariable derives from VmAtom.
 */
namespace Zalnovel.StateMachine
{
    /// <summary>
    /// Represent set of atom objects in virual machine. It is constanr, variable or system function. 
    /// functions
    /// </summary>
    public class VmAtom<MachineContext, OperationContext> : VmItem<MachineContext, OperationContext>
    {
        public VmAtom(string name)
        {
            Name = name;
        }
        
        public string Name { get; set; }
        
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so True for one pair of
        /// type arguments is a different object from True for another.
        /// </summary>
        private static VmAtom<MachineContext, OperationContext> FTrue = new VmAtom<MachineContext, OperationContext>("True");
        private static VmAtom<MachineContext, OperationContext> FFalse = new VmAtom<MachineContext, OperationContext>("False");
        private static VmAtom<MachineContext, OperationContext> FNil = new VmAtom<MachineContext, OperationContext>("Nil");
        public static VmAtom<MachineContext, OperationContext> True { get { return FTrue; } }
        public static VmAtom<MachineContext, OperationContext> False { get { return FFalse; } }
        public static VmAtom<MachineContext, OperationContext> Nil { get { return FNil; } }

        public static bool IsTrue(IVmItem<MachineContext, OperationContext> expr)
        {
            if (expr == FTrue)
                return true;
            else
            {
                VmAtom<MachineContext, OperationContext> bool1 = expr as VmAtom<MachineContext, OperationContext>;
                // The string comparison is ordinal and case-sensitive, so an atom named true
                // fails. Null or a non-atom gives false.
                return bool1 != null && bool1.Name == "True";
            }
        }
    }
}
