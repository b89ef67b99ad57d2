/*
 * Parses and evaluates in one pass by recursive descent over a shared position: Or calls And, And
 * calls Unary, and Unary recurses for '!' and parentheses. As a result '!' binds tightest and &&
 * binds before ||. Take skips whitespace before each token.
 */
namespace Zalnovel.Generator.Core
{
    /// <summary>
    /// Evaluates an expanded condition such as "True &amp;&amp; !(False || a=b)". Operands are true
    /// the way TemplateInstance reads them: "true", "t" or "defined" in any letter case.
    /// </summary>
    public static class BooleanEvaluator
    {
        public static bool Evaluate(string expression)
        {
            var pos = 0;
            return Or(expression ?? string.Empty, ref pos);
        }

        private static bool Or(string s, ref int pos)
        {
            var result = And(s, ref pos);
            // The right side is parsed even when result is already true, since pos must move past
            // it.
            while (Take(s, ref pos, "||"))
                result = And(s, ref pos) | result;
            return result;
        }

        private static bool And(string s, ref int pos)
        {
            var result = Unary(s, ref pos);
            while (Take(s, ref pos, "&&"))
                result = Unary(s, ref pos) & result;
            return result;
        }

        private static bool Unary(string s, ref int pos)
        {
            if (Take(s, ref pos, "!"))
                return !Unary(s, ref pos);
            if (Take(s, ref pos, "("))
            {
                var result = Or(s, ref pos);
                // A missing ')' is not an error; Take simply returns false.
                Take(s, ref pos, ")");
                return result;
            }

            var left = Operand(s, ref pos);
            // '!=' and '==' are tried before '='. For 'a = b', left is 'a' and the result is
            // ordinal string equality with 'b'.
            if (Take(s, ref pos, "!="))
                return left != Operand(s, ref pos);
            if (Take(s, ref pos, "==") || Take(s, ref pos, "="))
                return left == Operand(s, ref pos);
            return TemplateInstance.IsTrue(left);
        }

        private static string Operand(string s, ref int pos)
        {
            var start = pos;
            // An operand ends at any operator or parenthesis character, so 'a!=b' yields 'a'.
            while (pos < s.Length && "&|!=()".IndexOf(s[pos]) < 0)
                pos++;
            return s.Substring(start, pos - start).Trim();
        }

        private static bool Take(string s, ref int pos, string token)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
            if (string.CompareOrdinal(s, pos, token, 0, token.Length) != 0)
                return false;
            pos += token.Length;
            return true;
        }
    }
}
