/*
 * Gives the EVK chip burners a common base: the four public burn overloads are virtual stubs that
 * subclasses override, and IsInputParasCorrect is the shared input check that derived classes run
 * once they have chosen a script path and before they start any burn.
 */
using System.Collections.Generic;
using System.IO;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Core;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.Evk
{
    /// <summary>
    /// 指定芯片的烧录，烧录固件，并提供进度回调
    /// </summary>
    public class SpecifiedBurnBase : BurnBase, IBurnBase
    {
        /// <summary>
        /// Default for chips that do not support this overload: it reports failure with a null
        /// result, so callers must not read retMsg unless the call succeeded.
        /// </summary>
        public virtual bool BurnFirmware(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            retMsg = null;
            return false;
        }

        public virtual CommonResultModel BurnFirmware(IList<FirmwareInfoModel> firmwareList)
        {
            return null;
        }

        public virtual bool BurnFirmware(int Id, out BurnResultModel retMsg)
        {
            retMsg = null;
            return false;
        }

        public virtual CommonResultModel BurnFirmware(int Id)
        {
            return null;
        }

        /// <summary>
        /// Checks in a fixed order: null or empty list, then each firmware file in list order,
        /// stopping at the first missing one, then the tool file. Only the first failure is
        /// reported; on success retMsg is null, so callers should use it only when false is
        /// returned.
        /// </summary>
        protected bool IsInputParasCorrect(string toolPath, IList<FirmwareInfoModel> firmwareList, out BurnResultModel retMsg)
        {
            if (firmwareList == null || firmwareList.Count == 0)
            {
                return ReturnMessage(CommonCode.NoFirmInfo, out retMsg, false);
            }
            foreach (FirmwareInfoModel item in firmwareList)
            {
                if (string.IsNullOrEmpty(item.FilePath) || !new FileInfo(item.FilePath).Exists)
                {
                    return ReturnMessage(CommonCode.NoBurnFileExist, out retMsg, false);
                }
            }
            if (!new FileInfo(toolPath).Exists)
            {
                return ReturnMessage(CommonCode.NoToolExe, out retMsg, false);
            }
            retMsg = null;
            return true;
        }
    }
}
