using System.Collections.Generic;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.Evk
{
    /// <summary>
    /// 指定芯片的烧录，烧录固件，并提供进度回调
    /// </summary>
    public interface IBurnBase : IBurn
    {
        /// <summary>
        /// 烧录固件
        /// </summary>
        /// <param name="firmwareList">固件信息列表(固件路径，对应id可为0，固件类型可为null)</param>
        /// <param name="toolRootPath">工具路径根目录</param>
        /// <param name="retMsg">烧录结果信息</param>
        /// <returns>烧录是否成功</returns>
        bool BurnFirmware(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg);

        /// <summary>
        /// 烧录固件
        /// </summary>
        /// <param name="firmwareList">固件信息列表(固件路径，对应id可为0，固件类型可为null)</param>
        /// <returns>烧录结果信息</returns>
        CommonResultModel BurnFirmware(IList<FirmwareInfoModel> firmwareList);

        /// <summary>
        /// 烧录固件
        /// </summary>
        /// <param name="Id">固件Id</param>
        /// <param name="retMsg">烧录结果信息</param>        
        /// <returns>烧录是否成功</returns>
        bool BurnFirmware(int Id, out BurnResultModel retMsg);

        /// <summary>
        /// 烧录固件
        /// </summary>
        /// <param name="Id">固件Id</param>   
        /// <returns>烧录结果信息</returns>
        CommonResultModel BurnFirmware(int Id);
    }
}
