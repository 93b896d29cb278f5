/*
 * Describes the two serial frame layouts as byte-array properties. Each property carries a
 * FrameFormat attribute that gives its position, fixed length or length source, and role, for use
 * by CommunicationHelper. The checksum is not stored: it is recomputed from the current field
 * values every time CheckBit is read. BasicFrameEx differs only by the protocol type and
 * sub-command fields placed between the length and the data.
 */
using System.Collections.Generic;
using Calrebex.Module;
using Calrebex.Util;

namespace Calrebex.Model
{
    /// <summary>
    /// 基础帧：55 AA | 版本 | 命令 | 长度(2，高字节在前) | 数据 | 校验和。
    /// 校验和是版本、命令、长度和数据各字节之和的低8位。
    /// </summary>
    public class BasicFrame
    {
        [FrameFormat(FieldType = FrameFieldType.Header, FieldIndex = 0, Length = 2)]
        public byte[] Header { get; set; }

        [FrameFormat(FieldIndex = 1, Length = 1)]
        public byte[] Version { get; set; }

        [FrameFormat(FieldIndex = 2, Length = 1)]
        public byte[] CMD { get; set; }

        [FrameFormat(FieldIndex = 3, Length = 2)]
        public byte[] DataLength { get; set; }

        /// <summary>
        /// The length comes from DataLength. For example, DataLength 00 03 (high byte first) means
        /// 3 data bytes, which makes a base frame 2+1+1+2+3+1 = 10 bytes.
        /// </summary>
        [FrameFormat(FieldIndex = 4, LengthBy = "DataLength")]
        public byte[] Data { get; set; }

        /// <summary>
        /// There is no setter. Every read converts the CheckRange fields to bytes and sums them, so
        /// changing any field changes the checksum on the next read.
        /// </summary>
        [FrameFormat(FieldType = FrameFieldType.CheckBit, FieldIndex = 5, Length = 1)]
        public byte[] CheckBit
        {
            get
            {
                List<byte> bytes = CommunicationHelper.ConvertFrameToBytes(this, FrameFieldType.CheckRange);
                return new byte[] { CommunicationHelper.Sumcheck(bytes.ToArray(), bytes.Count) };
            }
        }
    }

    /// <summary>
    /// 扩展帧：在基础帧的长度之后加协议类型(1)和子命令(2)，长度字段计入这3个字节。
    /// </summary>
    public class BasicFrameEx
    {
        [FrameFormat(FieldType = FrameFieldType.Header, FieldIndex = 0, Length = 2)]
        public byte[] Header { get; set; }

        [FrameFormat(FieldIndex = 1, Length = 1)]
        public byte[] Version { get; set; }

        [FrameFormat(FieldIndex = 2, Length = 1)]
        public byte[] CMD { get; set; }

        [FrameFormat(FieldIndex = 3, Length = 2)]
        public byte[] DataLength { get; set; }

        [FrameFormat(FieldIndex = 4, Length = 1)]
        public byte[] ProtocolType { get; set; }

        [FrameFormat(FieldIndex = 5, Length = 2)]
        public byte[] SubCMD { get; set; }

        [FrameFormat(FieldIndex = 6, LengthBy = "DataLength")]
        public byte[] Data { get; set; }

        /// <summary>
        /// The checksum is computed on demand, as in BasicFrame, over this layout's CheckRange
        /// fields.
        /// </summary>
        [FrameFormat(FieldType = FrameFieldType.CheckBit, FieldIndex = 7, Length = 1)]
        public byte[] CheckBit
        {
            get
            {
                List<byte> bytes = CommunicationHelper.ConvertFrameToBytes(this, FrameFieldType.CheckRange);
                return new byte[] { CommunicationHelper.Sumcheck(bytes.ToArray(), bytes.Count) };
            }
        }
    }
}
