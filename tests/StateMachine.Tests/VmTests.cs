/*
 * Runs Lisp-like expressions through VirtualMachine. Eval parses text with no context and
 * evaluates it against Nil, and variables added with AddVariable are read and written by name.
 */
using Xunit;
using Zalnovel.StateMachine;

namespace StateMachine.Tests
{
    public class VmTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so a variable added in one test doesn't
        /// reach another.
        /// </summary>
        private readonly VirtualMachine<Ctx, Op> FVm = new VirtualMachine<Ctx, Op>();

        private IVmItem<Ctx, Op> Eval(string text)
        {
            return FVm.Parse(null, null, text).Eval(null, null, false, VmAtom<Ctx, Op>.Nil);
        }

        private static int Int(IVmItem<Ctx, Op> item)
        {
            return ((VmType<Ctx, Op, int>)item).Value;
        }

        [Fact]
        public void IfSetAndArithmeticEvaluateVariables()
        {
            var x = new VmVariable<Ctx, Op>("x") { Value = new VmType<Ctx, Op, int>(0) };
            FVm.AddVariable(x);
            // The if stops incrementing once x reaches 3, so five passes leave 3, and the next
            // check gives 3*4-7 = 5.
            for (int i = 0; i < 5; i++)
            {
                Eval("(if (< x 3) (set x (+ x 1)))");
            }
            Assert.Equal(3, Int(x.Value));
            Assert.Equal(5, Int(Eval("(- (* x 4) 7)")));
            Assert.Same(VmAtom<Ctx, Op>.True, Eval("(and (= x 3) (<= 3 x) (not (< x 3)))"));
        }

        [Fact]
        public void CarCdrAndQuoteTakeTheirOperandList()
        {
            Assert.Equal(1, Int(Eval("(car 1 2 3)")));
            var cdr = (VmList<Ctx, Op>)Eval("(cdr 1 2 3 4)");
            Assert.Equal(new[] { 2, 3, 4 }, cdr.Items.ConvertAll(Int));
            var quote = (VmList<Ctx, Op>)Eval("(quote 7 8)");
            Assert.Equal(new[] { 7, 8 }, quote.Items.ConvertAll(Int));
        }
    }
}
