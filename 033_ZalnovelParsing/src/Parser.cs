/*
 * Extracts balanced delimited substrings, such as bracketed expressions or quoted strings, using
 * TokenBundle definitions. CheckTokenInPosition tests for a token and moves the cursor past it.
 * SelectBalancedToken finds an opening bundle through BalancedSelectorOptions and scans to the
 * matching close, recursing into higher-priority bundles so that their contents cannot close the
 * outer one. Results pair the inner text with the position just after the closing token.
 */
using System;

namespace Zalnovel.Parsing
{
    public class Parser
    {


        /// <summary>
        /// Compares characters ordinally. Only on a full match is start moved past the token; a
        /// token running past the end of source returns false. An empty token matches at any
        /// position without moving start.
        /// </summary>
        public static bool CheckTokenInPosition(string source, ref int start, string token)
        {
            int c = start;
            int lim = start + token.Length;
            if (lim > source.Length)
                return false;
            int i = 0;
            while (c < lim && source[c] == token[i])
            {
                c++;
                i++;
            }
            if (c == lim)
            {
                start = c;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scanning resumes at start + 1, so the opening token is taken as one character. When no
        /// bundle opens at start, the result is an empty string with start unchanged.
        /// </summary>
        public static Tuple<string,int> SelectBalancedToken(string source,int start, int border, BalancedSelectorOptions options)
        {
            TokenBundle bundle = options.MatchBundle(source, start);
            if (bundle!=null)
                return SelectBalancedToken(source, start + 1, border, options,bundle);
            return new Tuple<string, int>("", start);

        }

        /// <summary>
        /// start is the first character after the opening token, and border is the exclusive upper
        /// limit of the scan.
        /// </summary>
        public static Tuple<string, int> SelectBalancedToken(string source, int start, int border, BalancedSelectorOptions options,TokenBundle activeBundle)
        {
            int c = start;
            if (activeBundle.StackAllowed)
            {
                // The count begins at 1 for the opening token that has already been consumed.
                int count = 1;
                if (String.IsNullOrEmpty(activeBundle.MaskToken))
                    while (c < border)
                    {
                        // Checks run in this order: nested bundles of higher priority, then this
                        // bundle's opening token, then its closing token. A nested bundle is
                        // skipped as a whole, so a ")" inside a quoted string does not close the
                        // bracket.
                        TokenBundle newBundle=options.MatchBundle(source, c,activeBundle.Priority);
                        if (newBundle!=null)
                        {
                            var res = SelectBalancedToken(source, c + 1, border, options,newBundle);
                            c = res.Item2;
                            continue;
                        }
                        if (CheckTokenInPosition(source, ref c, activeBundle.OpeningToken))
                        {
                            ++count;
                            continue;
                        }
                        if (CheckTokenInPosition(source, ref c, activeBundle.ClosingToken))
                        {
                            --count;
                            if (count == 0)
                                return new Tuple<string, int>(source.Substring(start, c - start - 1),c);
                        }
                        else
                            c++;
                    }
                else
                    while (c < border)
                    {
                        TokenBundle newBundle = options.MatchBundle(source, c, activeBundle.Priority);
                        if (newBundle != null)
                        {
                            var res = SelectBalancedToken(source, c + 1, border, options, newBundle);
                            c = res.Item2;
                            continue;
                        }
                        if (CheckTokenInPosition(source, ref c, activeBundle.MaskToken))
                        {
                        }
                        else if (CheckTokenInPosition(source, ref c, activeBundle.OpeningToken))
                        {
                            ++count;
                            continue;
                        }
                        else if (CheckTokenInPosition(source, ref c, activeBundle.ClosingToken))
                        {
                            --count;
                            if (count == 0)
                                return new Tuple<string, int>(source.Substring(start, c - start - 1), c);
                        }
                        else
                            c++;
                    }

            }
            else
            {
                // A bundle without nesting ends at its first closing token.
                if(String.IsNullOrEmpty(activeBundle.MaskToken))
                    while (c < border)
                {
                    if (CheckTokenInPosition(source, ref c, activeBundle.ClosingToken))
                        break;
                    c++;
                }
                else
                while (c < border)
                {
                    if (CheckTokenInPosition(source, ref c, activeBundle.MaskToken))
                    {
                        // After a mask token, one more character is skipped. With StringBundle and
                        // source "\"a\\\"b\"x" scanned from 1, the escaped quote at index 3 is
                        // passed over, and the result is the four characters from index 1
                        // ("a\\\"b") paired with 6.
                        c++;
                        continue;
                    }
                    if (CheckTokenInPosition(source, ref c, activeBundle.ClosingToken))
                        break;
                    c++;
                }
            }
            return new Tuple<string, int>(source.Substring(start, c - start - 1),c);

        }



    }
}
