/*
 * Guesses a file's encoding from its bytes. The whole file is read first. UTF-8 is chosen for
 * valid UTF-8 sequences or a UTF-8 mark. Two UTF-16 byte-order checks follow, and anything else
 * gets code page 1251.
 */
using System;
using System.IO;
using System.Text;

namespace Zalnovel.Ide.Core
{
    public class EncodingType
    {
        /// <summary>
        /// Dodat kod za prepoznavanje ANSI kodne stranice
        /// </summary>
        public static System.Text.Encoding GetType(string fileName)
        {
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            System.Text.Encoding r = GetType(fs);
            fs.Close();
            return r;
        }

        public static System.Text.Encoding GetType(FileStream fs)
        {
            System.Text.Encoding reVal = System.Text.Encoding.GetEncoding(1251);

            BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default);
            int i;
            // A length beyond int range leaves i at 0, so the empty array passes the UTF-8 test.
            int.TryParse(fs.Length.ToString(), out i);
            byte[] ss = r.ReadBytes(i);
            // ASCII-only or empty content has no byte at or above 0x80, so it is reported as
            // UTF-8.
            if (IsUTF8Bytes(ss) || (ss.Length >= 3 && ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                reVal = System.Text.Encoding.UTF8;
            }
            else if (ss.Length >= 3 && ss[0] == 0xFE && ss[1] == 0xFF && ss[2] == 0x00)
            {
                reVal = System.Text.Encoding.BigEndianUnicode;
            }
            else if (ss.Length >= 3 && ss[0] == 0xFF && ss[1] == 0xFE && ss[2] == 0x41)
            {
                reVal = System.Text.Encoding.Unicode;
            }
            // Closing the reader also closes the passed-in stream.
            r.Close();
            return reVal;
        }

        private static bool IsUTF8Bytes(byte[] data)
        {
            int charByteCounter = 1;
            for (int i = 0; i < data.Length; i++)
            {
                byte curByte = (byte)data[i];
                if (charByteCounter == 1)
                {
                    if (curByte >= 0x80)
                    {
                        // Counts the lead byte's leading one bits. For 0xC3 (11000011) the shifts
                        // give 10000110, then 00001100, so the count is 2 and one continuation
                        // byte must follow.
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        // A stray 10xxxxxx byte yields 1, and 0xFE or 0xFF yield more than 6.
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    charByteCounter--;
                }
            }
            if (charByteCounter > 1)
            {
                // A file that ends partway through a multi-byte sequence is not UTF-8.
                return false;
            }
            return true;
        }
    }
}
