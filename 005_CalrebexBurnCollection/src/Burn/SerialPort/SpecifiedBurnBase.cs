/*
 * Base for the serial-port burners: it supplies default BurnFirmware overloads for subclasses to
 * override and a shared input check that reports the first problem it finds.
 */
using System.Collections.Generic;
using System.IO;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    public class SpecifiedBurnBase : BurnBase, IBurnBase, IBurn
    {
        /// <summary>
        /// 总进度
        /// </summary>
        protected int totalProgress = 100;

        /// <summary>
        /// The defaults do no work: false with a null retMsg, or a null result.
        /// </summary>
        public virtual bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            retMsg = null;
            return false;
        }

        public virtual CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            return null;
        }

        /// <summary>
        /// Checks run in order: port name, non-empty list, every file path existing, then the tool
        /// executable; the first failure returns false through ReturnMessage with its code.
        /// </summary>
        protected bool IsInputParasCorrect(string portName, string toolPath, IList<FirmwareInfoModel> firmwareList, out BurnResultModel retMsg)
        {
            if (string.IsNullOrEmpty(portName))
            {
                return ReturnMessage(SerialPortCode.NoSerialPort, out retMsg, false);
            }

            if (firmwareList == null || firmwareList.Count == 0)
            {
                return ReturnMessage(CommonCode.NoFirmInfo, out retMsg, false);
            }

            foreach (var firm in firmwareList)
            {
                if (string.IsNullOrEmpty(firm.FilePath) || !new FileInfo(firm.FilePath).Exists)
                {
                    return ReturnMessage(CommonCode.NoBurnFileExist, out retMsg, false);
                }
            }

            if (!new FileInfo(toolPath).Exists)
            {
                return ReturnMessage(CommonCode.NoToolExe, out retMsg, false);
            }

            // A null retMsg means the inputs passed; callers only read retMsg when false is
            // returned.
            retMsg = null;
            return true;
        }
    }
}
