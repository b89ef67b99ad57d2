/*
 * Token for text read between delimiters, with doubled delimiters already collapsed. RangeKind
 * records which delimiter was used, and ValueOf throws for other token kinds.
 */
using System;

namespace Zalnovel.StateMachine
{
    public class TokenRange : IToken
    {
        public int RangeKind { get; set; }
        public string Value { get; set; }

        public TokenKind Kind { get { return TokenKind.Range; } }

        public static string ValueOf(IToken t)
        {
            return ((TokenRange)t).Value;
        }
    }
}
