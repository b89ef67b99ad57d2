/*
 * Checks that EnvironmentMachine fires rules until no condition holds. Conditions and actions are
 * written as bracketed prefix expressions. The same variable is registered with both the
 * environment machine, which parses conditions, and the virtual machine, which parses actions.
 */
using Xunit;
using Zalnovel.StateMachine;

namespace StateMachine.Tests
{
    public class InferenceTests
    {
        private static Rule<Ctx, Op> TextRule(EnvironmentMachine<Ctx, Op> m, VirtualMachine<Ctx, Op> vm, Ctx c,
            int priority, string condition, string action)
        {
            return new Rule<Ctx, Op>
            {
                Priority = priority,
                Condition = m.ParseCondition(c, condition),
                Action = new ScriptAction<Ctx, Op> { Expression = vm.Parse(c, null, action) }
            };
        }

        [Fact]
        public void RulesFireInPriorityOrderUntilNoneCan()
        {
            var c = new Ctx();
            var m = new EnvironmentMachine<Ctx, Op>();
            var vm = new VirtualMachine<Ctx, Op>();
            var x = new GlobalVariable<Ctx, Op>("x") { Value = new VmType<Ctx, Op, int>(0) };
            m.AddVariable(x, c);
            vm.AddVariable(x);
            m.AddRule(TextRule(m, vm, c, 2, "(< x 10)", "(set x (+ x 10))"));
            m.AddRule(TextRule(m, vm, c, 1, "(< x 3)", "(set x (+ x 1))"));
            m.AddRule(TextRule(m, vm, c, 0, "(< x 0)", "(set x 100)"));
            // Starting from x = 0, the priority 1 rule takes x to 1, 2 and then 3. The priority 2
            // rule then adds 10, and no condition holds at 13. Had priority 2 gone first, x would
            // stop at 10, so a lower Priority value is tried first.
            m.Run(InferenceStage.Run, c, new Op());
            Assert.Equal(13, ((VmType<Ctx, Op, int>)x.Value).Value);
        }

        [Fact]
        public void ParseConditionRejectsUnbalancedText()
        {
            // A condition missing its closing bracket gives null instead of throwing.
            Assert.Null(new EnvironmentMachine<Ctx, Op>().ParseCondition(new Ctx(), "(< x 3"));
        }
    }
}
