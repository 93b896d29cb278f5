/*
 * Builds and parses byte frames whose layout is described by FrameFormat attributes on a frame
 * type's properties, plus small formatting helpers. SortFrameProp supplies the field order that
 * FrameToBytes, ConvertFrameToBytes and ParseFrame all walk, so a frame round-trips only if both
 * sides see the same FieldIndex order. ParseFrame reads from a growing receive buffer and works
 * out variable-length fields from an earlier length field. It also matches the frame against an
 * expected template and verifies read-only check fields that the frame type computes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Calrebex.Module;

namespace Calrebex.Util
{
    /// <summary>
    /// 通信帧的辅助方法
    /// </summary>
    public static class CommunicationHelper
    {
        /// <summary>
        /// 把长度写成 byteCount 个字节，高字节在前，如 CalculateLength(300, 2) 为 01 2C
        /// </summary>
        public static byte[] CalculateLength(int length, int byteCount)
        {
            // Fills from the last byte backward, keeping the low 8 bits each time, so bits beyond
            // byteCount bytes are dropped: 70000 (0x11170) with 2 bytes gives 11 70, and -1 gives
            // FF FF because the shift is arithmetic.
            byte[] bytes = new byte[byteCount];
            for (int i = byteCount - 1; i >= 0; i--)
            {
                bytes[i] = (byte)length;
                length >>= 8;
            }
            return bytes;
        }

        /// <summary>
        /// 按 UTF-8 转成字符串，null 为空字符串
        /// </summary>
        public static string ConvertByteToString(this byte[] data)
        {
            return data == null ? string.Empty : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// 转成十六进制字符串，如 "55 AA 00"；length 为 -1 时转全部字节
        /// </summary>
        public static string ConvertByteToHexString(byte[] data, int length, string separator)
        {
            if (data == null)
            {
                return string.Empty;
            }
            // A negative or too-large length means the whole array; a length of 0 gives an empty
            // string.
            int count = length < 0 || length > data.Length ? data.Length : length;
            return string.Join(separator, data.Take(count).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 帧中 FrameFormat 标注的属性，按 FieldIndex 排序
        /// </summary>
        public static List<PropertyInfo> SortFrameProp(Type type)
        {
            // Properties without FrameFormat are ignored by every frame method here; equal
            // FieldIndex values keep the order reflection returns.
            return type.GetProperties()
                .Where(p => p.GetCustomAttribute<FrameFormatAttribute>() != null)
                .OrderBy(p => p.GetCustomAttribute<FrameFormatAttribute>().FieldIndex)
                .ToList();
        }

        /// <summary>
        /// 按字段顺序取出类型符合 filter 的字段的字节（null 字段跳过）
        /// </summary>
        public static List<byte> ConvertFrameToBytes<T>(T frame, FrameFieldType filter)
        {
            List<byte> bytes = new List<byte>();
            foreach (PropertyInfo prop in SortFrameProp(frame.GetType()))
            {
                if (InFilter(prop.GetCustomAttribute<FrameFormatAttribute>().FieldType, filter))
                {
                    // Values that are not byte[] become null through the as-cast and are skipped
                    // like null fields.
                    byte[] value = prop.GetValue(frame) as byte[];
                    if (value != null)
                    {
                        bytes.AddRange(value);
                    }
                }
            }
            return bytes;
        }

        /// <summary>
        /// 前 count 个字节之和的低8位
        /// </summary>
        public static byte Sumcheck(byte[] data, int count)
        {
            int sum = 0;
            // count must not exceed data.Length; only the low byte of the int sum is returned,
            // e.g. FF + 02 = 0x101 gives 01.
            for (int i = 0; i < count; i++)
            {
                sum += data[i];
            }
            return (byte)sum;
        }

        /// <summary>
        /// 整帧的字节（null 字段跳过）
        /// </summary>
        internal static byte[] FrameToBytes<T>(T frame)
        {
            List<byte> bytes = new List<byte>();
            foreach (PropertyInfo prop in SortFrameProp(frame.GetType()))
            {
                byte[] value = prop.GetValue(frame) as byte[];
                if (value != null)
                {
                    bytes.AddRange(value);
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// 从 data 的 start 处按 T 的字段描述解析一帧：返回 1 为解析成功且与 expect 中已赋值的字段相同、校验位正确，
        /// 0 为数据还不够一帧，-1 为不是这样的帧。used 为帧的字节数。只读的校验字段与解析出的其他字段算出的值比较。
        /// </summary>
        internal static int ParseFrame<T>(List<byte> data, int start, T expect, out T frame, out int used)
        {
            // frame and used stay default and 0 on both the 0 and -1 outcomes, so the return value
            // must be checked first.
            frame = default(T);
            used = 0;
            // Using expect's runtime type lets a derived template define its own field set; that
            // type needs a public parameterless constructor.
            T parsed = (T)Activator.CreateInstance(expect == null ? typeof(T) : expect.GetType());
            List<PropertyInfo> props = SortFrameProp(parsed.GetType());
            // Raw bytes read so far, keyed by property name; this feeds the LengthBy lookups and
            // the final check-field comparison.
            Dictionary<string, byte[]> fields = new Dictionary<string, byte[]>();
            List<PropertyInfo> checks = new List<PropertyInfo>();
            int pos = start;
            for (int i = 0; i < props.Count; i++)
            {
                FrameFormatAttribute format = props[i].GetCustomAttribute<FrameFormatAttribute>();
                int length = format.Length;
                if (!string.IsNullOrEmpty(format.LengthBy))
                {
                    // 长度字段的值减去长度字段之后、本字段之外的普通字段的长度
                    int lengthIndex = props.FindIndex(p => p.Name == format.LengthBy);
                    byte[] lengthBytes;
                    // The length field must exist and come earlier in FieldIndex order; otherwise
                    // its bytes are not yet in fields and the frame is rejected.
                    if (lengthIndex < 0 || !fields.TryGetValue(format.LengthBy, out lengthBytes))
                    {
                        return -1;
                    }
                    // The length field is read big-endian. Take a length field of 00 06, followed
                    // by a 1-byte non-header field, then this field, then a check byte: the check
                    // byte is excluded, so this field gets 6 - 1 = 5 bytes.
                    length = lengthBytes.Aggregate(0, (sum, b) => (sum << 8) | b);
                    for (int j = lengthIndex + 1; j < props.Count; j++)
                    {
                        FrameFormatAttribute other = props[j].GetCustomAttribute<FrameFormatAttribute>();
                        if (j != i && InFilter(other.FieldType, FrameFieldType.NotHCCC))
                        {
                            length -= other.Length;
                        }
                    }
                    if (length < 0)
                    {
                        return -1;
                    }
                }
                // Running out of bytes gives 0, so more data can be awaited; a field that already
                // mismatched returned -1 earlier, so a wrong prefix is rejected before the frame
                // is complete.
                if (pos + length > data.Count)
                {
                    return 0;
                }
                byte[] value = data.GetRange(pos, length).ToArray();
                pos += length;
                fields[props[i].Name] = value;
                // Read-only properties are check fields: their bytes are kept and compared only
                // after the whole frame is read, against what the getter produces.
                if (!props[i].CanWrite)
                {
                    checks.Add(props[i]);
                    continue;
                }
                // Only fields set on expect constrain the match; its null fields accept any bytes.
                byte[] expected = expect == null ? null : props[i].GetValue(expect) as byte[];
                if (expected != null && !expected.SequenceEqual(value))
                {
                    return -1;
                }
                props[i].SetValue(parsed, length == 0 && format.LengthBy != null ? null : value);
            }
            // Runs after every writable field is set, so the getters see the complete parsed
            // frame.
            foreach (PropertyInfo check in checks)
            {
                byte[] actual = check.GetValue(parsed) as byte[];
                if (actual == null || !actual.SequenceEqual(fields[check.Name]))
                {
                    return -1;
                }
            }
            frame = parsed;
            // Counts bytes from start through the last field, e.g. start 3 and pos 12 give 9.
            used = pos - start;
            return 1;
        }

        /// <summary>
        /// NotHCCC selects every field type except Header, Constant, CheckBit and ActualCheck; any
        /// other filter matches only its own type.
        /// </summary>
        private static bool InFilter(FrameFieldType type, FrameFieldType filter)
        {
            if (filter == FrameFieldType.NotHCCC)
            {
                return type != FrameFieldType.Header && type != FrameFieldType.Constant
                    && type != FrameFieldType.CheckBit && type != FrameFieldType.ActualCheck;
            }
            return type == filter;
        }
    }
}
