/*
 * Defines a delimiter pair for Parser.SelectBalancedToken. It holds the opening and closing
 * tokens, an optional mask token that escapes the following character in non-nesting scans, a flag
 * allowing same-bundle nesting, and a priority. The scan recognises a bundle inside another only
 * when the inner bundle's priority is higher.
 */
namespace Zalnovel.Parsing
{
    public class TokenBundle
    {
        string FOpeningToken;
        string FClosingToken;
        string FMaskToken;
        bool FStackAllowed;
        int FPriority;
        /// <summary>
        /// Uses the same token to open and close, as quotes do.
        /// </summary>
        public TokenBundle(string opening , string mask , bool stackAllowed = false , int priority = 0)
        {
            OpeningToken = opening;
            ClosingToken = opening;
            MaskToken= mask;
            StackAllowed = stackAllowed;
            Priority = priority;
                
        }
        public TokenBundle(string openingtoken, string closingtoken, string masktoken, bool stackallowed = false,int priority=0)
        {
            OpeningToken = openingtoken;
            ClosingToken = closingtoken;
            MaskToken = masktoken;
            StackAllowed = stackallowed;
            Priority = priority;
        }
        /// <summary>
        /// The quote-delimited string bundle uses backslash as its mask and does not nest. Its
        /// priority of 10 lets it be recognised inside priority-0 brackets.
        /// </summary>
        static readonly TokenBundle FStringBundle =new TokenBundle("\"", "\\",false ,10);
        public static TokenBundle StringBundle
        {
            get
            {
                return FStringBundle;
            }
        }
        public string OpeningToken { get => FOpeningToken; set => FOpeningToken = value; }
        public string ClosingToken { get => FClosingToken; set => FClosingToken = value; }
        public string MaskToken { get => FMaskToken; set =>FMaskToken = value; }
        public bool StackAllowed { get => FStackAllowed; set => FStackAllowed = value; }
        public int Priority { get => FPriority; set => FPriority = value; }
    }
}
