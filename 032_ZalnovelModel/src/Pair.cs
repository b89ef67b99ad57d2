/*
 * Splits "key : value" text at the first colon, ignoring quotes and brackets, and trims both
 * parts.
 */
namespace Zalnovel.Model
{
    public static class Pair
    {
        public static void Split(string source, out string key, out string value)
        {
            // "a : b : c" gives key "a" and value "b : c".
            int colon = source.IndexOf(':');
            if (colon >= 0)
            {
                key = source.Substring(0, colon).Trim();
                value = source.Substring(colon + 1).Trim();
            }
            else
            {
                // Without a colon, the key is the whole source untrimmed and the value is empty.
                key = source;
                value = string.Empty;
            }
        }
        public static string GetValue(string source)
        {
            int colon = source.IndexOf(':');
            string result;
            if (colon >= 0)
            {
                result = source.Substring(colon + 1).Trim();
            }
            else
            {
                result = "";
            }
            return result;
        }
        public static string GetKey(string source)
        {
            int colon = source.IndexOf(':');
            string result;
            if (colon >= 0)
            {
                result = source.Substring(0, colon).Trim();
            }
            else
            {
                // As in Split, the source comes back untrimmed when it has no colon.
                result = source;
            }
            return result;
        }
    }
}
