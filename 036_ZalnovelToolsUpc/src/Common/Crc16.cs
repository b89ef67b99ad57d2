namespace Zalnovel.Tools.Upc.Common
{
  public static class Crc16
  {
    /// <summary>
    /// This is CRC-16 with polynomial 0x1021 and start value 0xFFFF, processed most significant
    /// bit first, with no final XOR.
    /// </summary>
    public static ushort ComputeChecksum(byte[] bytes)
    {
      ushort crc = 0xFFFF;

      for (var i = 0; i < bytes.Length; i++)
      {
        crc ^= (ushort)((ushort)bytes[i] << 8);

        for (byte j = 0; j < 8; j++)
          crc = (ushort)((crc & 0x8000) == 0 ? (crc << 1) : (crc << 1) ^ 0x1021);
      }

      return crc;
    }
  }
}
