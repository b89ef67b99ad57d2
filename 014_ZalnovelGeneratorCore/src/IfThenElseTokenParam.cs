/*
 * Holds a condition together with the token lists of its then and else branches.
 */
using System.Collections.Generic;

namespace Zalnovel.Generator.Core
{
    public class IfThenElseTokenParam
    {
        public Condition ConditionSection { get; set; }

        public LinkedList<Token> ThenSection { get; set; }

        public LinkedList<Token> ElseSection { get; set; }
    }
}
