/*
 * Serves as the common base for the burners: default BurnFirmware overloads that fail without a
 * result, for subclasses to override, and the input check that the JLink and serial burners call
 * before starting a tool. The check returns the first problem it finds as a filled result model.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.JLink
{
    public class SpecifiedBurnBase : BurnBase, IBurnBase, IBurn
    {
        protected int sendTimes;
        protected Timer timersTimer;

        /// <summary>
        /// 进行固件烧录
        /// </summary>
        /// <param name="sn">设备SN（烧录凭证）</param>
        /// <param name="firmwareList">固件列表</param>
        /// <param name="toolRootPath">烧录工具目录</param>
        /// <param name="retMsg">返回重要结果信息</param>
        /// <returns>返回是否成功</returns>
        public virtual bool BurnFirmware(string sn, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // Default for burners that do not override it: no result model and false.
            retMsg = null;
            return false;
        }

        /// <summary>
        /// 进行固件烧录
        /// </summary>
        /// <param name="sn">设备SN（烧录凭证）</param>
        /// <param name="firmwareList">固件列表</param>
        /// <returns>返回是否成功</returns>
        public virtual CommonResultModel BurnFirmware(string sn, IList<FirmwareInfoModel> firmwareList)
        {
            // Returns null unless a subclass overrides it.
            return null;
        }

        /// <summary>
        /// Checks run in order and the first failure returns its code: empty serial, null or empty
        /// list, any entry with an empty or missing file, then a missing tool file; on success
        /// retMsg is null, so callers build their own result.
        /// </summary>
        protected bool IsInputParasCorrect(string sn, string toolPath, IList<FirmwareInfoModel> firmwareList, out BurnResultModel retMsg)
        {
            if (string.IsNullOrEmpty(sn))
            {
                return ReturnMessage(JLinkCode.SNIsEmpty, out retMsg, false, "");
            }
            if (firmwareList == null || firmwareList.Count == 0)
            {
                return ReturnMessage(CommonCode.NoFirmInfo, out retMsg, false, "");
            }
            foreach (var item in firmwareList)
            {
                // Every entry is checked, although the callers shown burn only the first.
                if (string.IsNullOrEmpty(item.FilePath) || !new FileInfo(item.FilePath).Exists)
                {
                    return ReturnMessage(CommonCode.NoBurnFileExist, out retMsg, false, "");
                }
            }
            if (!new FileInfo(toolPath).Exists)
            {
                return ReturnMessage(CommonCode.NoToolExe, out retMsg, false, "");
            }
            retMsg = null;
            return true;
        }
    }
}
