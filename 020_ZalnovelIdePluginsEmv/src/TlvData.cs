using System;
using System.Collections.Generic;
using System.IO;

namespace Zalnovel.Ide.Plugins.Emv
{
    /// <summary>
    /// BER-TLV parsing. Tags take more bytes when the low five bits of the first are all set, and go on
    /// while bit 8 is set; a length of 81..84 is followed by that many length bytes. Parsing stops at
    /// the first data object that does not fit: p is then its offset, and 0 when all data was read.
    /// When not even the first object fits, the parse throws.
    /// </summary>
    public static class TlvData
    {
        public static IEnumerable<TlvTag> ParseTags(byte[] data, out int p)
        {
            return Parse(data, out p, false, false, false);
        }

        /// <summary>
        /// Vivo readers write every length in one byte, values of 128 bytes and more included.
        /// </summary>
        public static IEnumerable<TlvTag> ParseTagsVivo(byte[] data, out int p)
        {
            return Parse(data, out p, true, false, false);
        }

        /// <summary>
        /// Also skips the 00 and FF padding bytes that may stand before, between and after objects.
        /// </summary>
        public static IEnumerable<TlvTag> ParseTagsSafe(byte[] data, out int p)
        {
            return Parse(data, out p, false, true, false);
        }

        /// <summary>
        /// The data object list of a message: every object must fit, else it throws, so p is 0.
        /// </summary>
        public static IEnumerable<TlvTag> ParseDol(byte[] data, out int p)
        {
            return Parse(data, out p, false, false, true);
        }

        private static List<TlvTag> Parse(byte[] data, out int p, bool oneByteLength, bool skipPadding, bool strict)
        {
            var tags = new List<TlvTag>();
            p = 0;
            while (p < data.Length)
            {
                if (skipPadding && (data[p] == 0x00 || data[p] == 0xFF))
                {
                    p++;
                    continue;
                }
                var start = p;
                var tag = ReadTag(data, ref p);
                var length = tag == null ? -1 : ReadLength(data, ref p, oneByteLength);
                if (length < 0 || p + length > data.Length)
                {
                    if (strict || start == 0)
                        throw new InvalidDataException("TLV data object does not fit at offset " + start);
                    p = start;
                    return tags;
                }
                var value = new byte[length];
                Array.Copy(data, p, value, 0, value.Length);
                tags.Add(new TlvTag(tag, value));
                p += value.Length;
            }
            p = 0;
            return tags;
        }

        private static byte[] ReadTag(byte[] data, ref int p)
        {
            var start = p;
            if ((data[p++] & 0x1F) == 0x1F)
                do
                {
                    if (p >= data.Length)
                        return null;
                } while ((data[p++] & 0x80) != 0);
            var tag = new byte[p - start];
            Array.Copy(data, start, tag, 0, tag.Length);
            return tag;
        }

        private static long ReadLength(byte[] data, ref int p, bool oneByte)
        {
            if (p >= data.Length)
                return -1;
            int b = data[p++];
            if (oneByte || b < 0x80)
                return b;
            var n = b & 0x7F;
            if (n == 0 || n > 4 || p + n > data.Length)
                return -1;
            long length = 0;
            for (var i = 0; i < n; i++)
                length = (length << 8) | data[p++];
            return length;
        }
    }
}
