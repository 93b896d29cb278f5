using Calrebex.BurnCollection.Enums;

namespace Calrebex.BurnCollection.Model
{
    /// <summary>
    /// Describes one firmware file and how it is flashed. Formatting is requested unless a caller
    /// clears IsNeedFormat, because it defaults to true. Writing the AVB key defaults to off.
    /// </summary>
    public class FirmwareInfoModel
    {
        /// <summary>
        /// 固件类型
        /// </summary>
        public FirmwareType FirmType { get; set; }

        /// <summary>
        /// 烧录文件路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// MD5值
        /// </summary>
        public string MD5Value { get; set; }

        /// <summary>
        /// 烧录文件版本号
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// bootloader信息
        /// </summary>
        public string BootLoader { get; set; }

        /// <summary>
        /// 模组芯片型号
        /// </summary>
        public string ModuleModelChip { get; set; }

        /// <summary>
        /// 协议类型
        /// </summary>
        public string ProtocolType { get; set; }

        /// <summary>
        /// 是否需要写授权密钥
        /// </summary>
        public bool IsNeedWriteAvbKey { get; set; }

        /// <summary>
        /// 是否需要格式化
        /// </summary>
        public bool IsNeedFormat { get; set; } = true;
    }
}
