/*
 * Computes the reflected, table-driven CRC-32 without an external library. A 256-entry table is
 * built once at type load, each byte costs one lookup, and the bits come back as a signed int.
 */
using System.Text;

namespace EvriVan.Help
{
    /// <summary>
    /// CRC32（IEEE 802.3，多项式0xEDB88320）
    /// </summary>
    public static class FileToCRC32
    {
        private static readonly uint[] Table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    // Each of the 8 steps shifts right and XORs the polynomial in when the dropped
                    // bit was 1, so table[i] holds one byte's whole effect.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        public static int GetCRC32(byte[] data)
        {
            // Starting at all ones and XOR-ing with all ones at the end is the standard
            // conditioning. An empty array therefore returns 0.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return (int)(crc ^ 0xFFFFFFFF);
        }

        /// <summary>
        /// 字符串按UTF-8计算
        /// </summary>
        public static int GetCRC32(string data)
        {
            // A null string is hashed as an empty one and gives 0.
            return GetCRC32(Encoding.UTF8.GetBytes(data ?? string.Empty));
        }
    }
}
