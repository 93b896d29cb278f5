/*
 * Two string extensions: byte encoding with Encoding.Default, and a null-or-empty test callable in
 * extension form.
 */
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
            // A null string encodes as an empty array instead of throwing.
            return Encoding.Default.GetBytes(value ?? string.Empty);
        }

        /// <summary>
        /// 为null或空串（设置校验用）
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
