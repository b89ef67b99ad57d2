/*
 * Pairs a token kind with an untyped parameter whose meaning depends on the kind; the constructor
 * sets both, and both stay mutable afterwards.
 */
namespace Zalnovel.Generator.Core
{
    public class Token
    {
        TokenKind kind;
        object param;

        public Token(TokenKind kind, object param)
        {
            Kind = kind;
            Param = param;
        }

        public TokenKind Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        public object Param
        {
            get { return param; }
            set { param = value; }
        }
    }
}
