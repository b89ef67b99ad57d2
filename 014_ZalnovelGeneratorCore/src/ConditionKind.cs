/*
 * Names the condition kinds: comparisons, definedness tests, logical operators and emptiness
 * checks.
 */
namespace Zalnovel.Generator.Core
{
    public enum ConditionKind
    {
        Equality, Greater, Less, GreaterOrEqual, LessOrEqual, Inequality,
        Defined, Notdefined, Definedatleastoneof,
        Not, Or, And,
        Empty, NotEmpty
    }
}
