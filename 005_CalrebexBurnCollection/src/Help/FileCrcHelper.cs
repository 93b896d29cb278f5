/*
 * Computes the zip-compatible CRC-32 of a byte buffer with SharpZipLib's Crc32 and casts the
 * 32-bit result to int for the device, so large checksums read as negative.
 */
using ICSharpCode.SharpZipLib.Checksum;

namespace Calrebex.BurnCollection.Help
{
    /// <summary>
    /// 文件CRC32帮助类
    /// </summary>
    public static class FileCrcHelper
    {
        /// <summary>
        /// 计算CRC32（与zip相同的CRC32，结果按int传给设备）
        /// </summary>
        /// <param name="data">文件内容</param>
        /// <returns>CRC32值</returns>
        public static int GetCRC32(byte[] data)
        {
            Crc32 crc = new Crc32();
            crc.Update(data);
            return (int)crc.Value;
        }
    }
}
