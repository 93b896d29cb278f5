using System.Collections.Generic;
using Calrebex.BurnCollection.Enums;

namespace Calrebex.BurnCollection.Model
{
    /// <summary>
    /// FrimwareList is a field, not a property. It stays null when extraction fails before any
    /// listing.
    /// </summary>
    public class UnzipResultModel
    {
        /// <summary>
        /// 固件列表
        /// </summary>
        public List<UnzipFrimwareInfo> FrimwareList;

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }
    }

    public class UnzipFrimwareInfo
    {
        /// <summary>
        /// 固件类型
        /// </summary>
        public FirmwareType FirmType { get; set; }
        
        /// <summary>
        /// 路径
        /// </summary>
        public string FilePath { get; set; }
    }
}
