// Stand-in for a PC/SC smart-card reader with a card in it (a device): one reader whose card answers SELECT with 9000, any other instruction with 6D00 and a too short APDU with 6700.
namespace PcscReader
{
    public class CardReader
    {
        public static string[] ListReaders() => new[] { "Virtual PC/SC Reader 0" };

        public CardReader(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public byte[] Transmit(byte[] apdu)
        {
            if (apdu.Length < 4) return new byte[] { 0x67, 0x00 };
            return apdu[1] == 0xA4 ? new byte[] { 0x90, 0x00 } : new byte[] { 0x6D, 0x00 };
        }
    }
}
