/*
 * Small shared helpers.
 */
using System;
using System.Globalization;

namespace Zalnovel.Tools.Upc.Common
{
  public static class Stuff
  {
    /// <summary>
    /// Turns pairs of hex digits into bytes; "0A1F" gives {0x0A, 0x1F}, and an empty string gives
    /// an empty array. An odd length throws ArgumentException, and a non-hex pair makes byte.Parse
    /// throw FormatException.
    /// </summary>
    public static byte[] HexToArray(string hexString)
    {
      if (hexString.Length%2 != 0)
      {
        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,
                                                  "The binary key cannot have an odd number of digits: {0}", hexString));
      }
      byte[] retPubKey = new byte[hexString.Length/2];
      for (int i = 0; i < retPubKey.Length; i++)
      {
        string currentHex = hexString.Substring(i*2, 2);
        retPubKey[i] = byte.Parse(currentHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
      }

      return retPubKey;
    }
  }
}
