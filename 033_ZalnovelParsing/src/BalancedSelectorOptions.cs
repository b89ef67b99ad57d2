/*
 * Describes which delimiter bundles a balanced-token scan may recognise. It keeps an ordered list
 * of TokenBundle entries and finds the first one whose opening token occurs at a given position,
 * optionally only among bundles of higher priority. It also provides a shared instance that
 * recognises round brackets.
 */
using System.Collections.Generic;

namespace Zalnovel.Parsing
{
    public class BalancedSelectorOptions
    {
        readonly List<TokenBundle> FBundles = new List<TokenBundle>();
        /// <summary>
        /// A single instance shared by every caller. A call to AddBundle on it changes matching for
        /// all users of BracketSelectorOptions.
        /// </summary>
        static readonly BalancedSelectorOptions FBracketSelectorOptions = new BalancedSelectorOptions(Zalnovel.Parsing.Bundles.BracketsBundle);

        public BalancedSelectorOptions()
        {
        }

        public BalancedSelectorOptions(TokenBundle bundle)
        {
            AddBundle(bundle);
        }

        public void AddBundle(TokenBundle value)
        {
            FBundles.Add(value);
        }

        /// <summary>
        /// A bundle does not match if fewer than OpeningToken.Length characters remain after start.
        /// </summary>
        internal TokenBundle MatchBundle(string source, int start)
        {
            foreach (TokenBundle bundle in Bundles)
            {
                // The length check stops Substring from reading past the end. List order decides
                // ties, so a bundle whose opening token is a prefix of another's must be added
                // after that other bundle to avoid hiding it.
                if (source.Length - start >= bundle.OpeningToken.Length && source.Substring(start, bundle.OpeningToken.Length) == bundle.OpeningToken)
                    return bundle;
            }
            return null;
        }

        internal TokenBundle MatchBundle(string source, int start, int priority)
        {
            foreach (TokenBundle bundle in Bundles)
            {
                // The priority test is strict. Inside a priority-0 bracket bundle, the priority-10
                // string bundle can still match, but while scanning inside that string no bundle
                // of priority 10 or lower is recognised.
                if (bundle.Priority > priority && source.Length - start >= bundle.OpeningToken.Length && source.Substring(start, bundle.OpeningToken.Length) == bundle.OpeningToken)
                    return bundle;
            }
            return null;
        }

        public static BalancedSelectorOptions BracketSelectorOptions
        {
            get
            {
                return FBracketSelectorOptions;
            }
        }

        public List<TokenBundle> Bundles
        {
            get
            {
                return FBundles;
            }
        }
    }
}
