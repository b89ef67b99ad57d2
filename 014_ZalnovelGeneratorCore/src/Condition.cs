/*
 * A condition of a given kind on LValue; the constructor leaves RValue null for callers to set.
 */
namespace Zalnovel.Generator.Core
{
    public class Condition
    {
        public Condition(ConditionKind kind, string lvalue)
        {
            Kind = kind;
            LValue = lvalue;
        }

        public ConditionKind Kind { get; set; }

        public string LValue { get; set; }

        public string RValue { get; set; }
    }
}
