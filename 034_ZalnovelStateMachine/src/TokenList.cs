/*
 * Node for a bracketed group or for the scanner's root. Items keeps children in source order, and
 * Border records the opening bracket; the root keeps the default 0.
 */
using System.Collections.Generic;

namespace Zalnovel.StateMachine
{
    public class TokenList : IToken
    {
        public TokenList()
        {
            Items = new List<IToken>();
        }

        public int Border { get; set; }
        public List<IToken> Items { get; set; }
        public TokenKind Kind { get { return TokenKind.List; } }
    }
}
