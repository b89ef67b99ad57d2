namespace Zalnovel.Model
{
    public static class Pair
    {
        /// <summary>
        /// Splits at the first ':'. Unlike GetKey, the key is not trimmed when there is no colon.
        /// </summary>
        public static void Split(string source, out string key, out string value)
        {
            int num = source.IndexOf(':');
            bool flag = num >= 0;
            if (flag)
            {
                key = source.Substring(0, num).Trim();
                value = source.Substring(num + 1).Trim();
            }
            else
            {
                key = source;
                value = string.Empty;
            }
        }
        public static string GetValue(string source)
        {
            int num = source.IndexOf(':');
            bool flag = num >= 0;
            string result;
            if (flag)
            {
                result = source.Substring(num + 1).Trim();
            }
            else
            {
                result = "";
            }
            return result;
        }
        public static string GetKey(string source)
        {
            int num = source.IndexOf(':');
            bool flag = num >= 0;
            string result;
            if (flag)
            {
                result = source.Substring(0, num).Trim();
            }
            else
            {
                result = source;
            }
            return result;
        }
    }
}
