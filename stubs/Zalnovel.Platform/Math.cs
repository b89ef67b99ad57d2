// Stand-in for the maker's Zalnovel.Platform library: the number helpers 032 and 033 call.
namespace Zalnovel.Platform
{
    public static class Math
    {
        public static bool IsNumber(string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            foreach (var c in s)
                if (!char.IsDigit(c))
                    return false;
            return true;
        }

        public static bool IsOdd(this int value)
        {
            return (value & 1) != 0;
        }
    }
}
