/*
 * Frame layout declared through FrameFormat attributes: fields are ordered by FieldIndex, and Data
 * takes its length from the DataLength field through LengthBy.
 */
using Calrebex.Module;

namespace EvriVan.Model
{
    /// <summary>
    /// 包装机（2235端口）帧：55 AA | 长度(2) | JSON数据
    /// </summary>
    public class VisionFrameModel
    {
        [FrameFormat(FieldType = FrameFieldType.Header, FieldIndex = 0, Length = 2)]
        public byte[] Header { get; set; }

        [FrameFormat(FieldIndex = 1, Length = 2)]
        public byte[] DataLength { get; set; }

        [FrameFormat(FieldIndex = 2, LengthBy = "DataLength")]
        public byte[] Data { get; set; }
    }
}
