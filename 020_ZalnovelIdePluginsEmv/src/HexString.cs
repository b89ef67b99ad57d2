using System;
using System.Globalization;
using System.Text;

namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// Hex text with two upper-case digits a byte and no separators.
    /// </summary>
    public static class HexString
    {
        public static string FromByteArray(byte[] data)
        {
            var sb = new StringBuilder(data.Length * 2);
            foreach (var b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// An odd number of digits or any other character throws FormatException.
        /// </summary>
        public static byte[] ToByteArray(this string hex)
        {
            if (hex.Length % 2 != 0)
                throw new FormatException("Odd number of hex digits: " + hex.Length);
            var result = new byte[hex.Length / 2];
            for (var i = 0; i < result.Length; i++)
                result[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier);
            return result;
        }
    }
}
