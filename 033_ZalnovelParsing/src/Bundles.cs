/*
 * Exposes the shared round-bracket bundle: "(" opens, ")" closes, there is no mask, nesting is
 * allowed and the priority is 0.
 */
namespace Zalnovel.Parsing
{
    public static class Bundles
    {
        static readonly TokenBundle FBracketsBundle = new TokenBundle("(", ")","", true);
        public static TokenBundle BracketsBundle
        {
            get
            {
                return FBracketsBundle;
            }
        }
    }
}
