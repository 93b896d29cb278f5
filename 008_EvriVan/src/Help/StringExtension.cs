using System.Text;

namespace EvriVan.Help
{
    public static class StringExtension
    {
        /// <summary>
        /// 字符串转字节（与读回时的Encoding.Default一致）
        /// </summary>
        public static byte[] ToBytes(this string value)
        {
            return Encoding.Default.GetBytes(value ?? string.Empty);
        }
    }
}
