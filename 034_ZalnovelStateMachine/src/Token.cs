/*
 * Leaf token holding one scanned word. ValueOf casts any IToken to Token and throws
 * InvalidCastException for lists or ranges.
 */
namespace Zalnovel.StateMachine
{
    public class Token : IToken
    {
        public Token(string v)
        {
            Value = v;
        }

        public string Value { get; private set; }
        public TokenKind Kind { get { return TokenKind.Token; } }

        public static string ValueOf(IToken t)
        {
            return ((Token)t).Value;
        }
    }
}
