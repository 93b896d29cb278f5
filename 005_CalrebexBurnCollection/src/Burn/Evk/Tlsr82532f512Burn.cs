/*
 * Burns an 8253 chip through the inherited 8258 process-driven burn, picking the batch script from
 * the first firmware entry's protocol type; any value other than single-point or mesh is rejected
 * before the script runs.
 */
using System.Collections.Generic;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.Evk
{
    /// <summary>
    /// 8253芯片烧录(调用.bat脚本)
    /// </summary>
    public class Tlsr82532f512Burn : Tlsr8258Burn
    {
        public override bool BurnFirmware(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            if (firmwareList == null || firmwareList.Count == 0)
            {
                return ReturnMessage(CommonCode.NoFirmInfo, out retMsg, false);
            }

            // This null or empty check has to come first, because the comparisons below call
            // ToLower on the value and would throw on null.
            if (string.IsNullOrEmpty(firmwareList[0].ProtocolType))
            {
                return ReturnMessage(EvkCode.ProtocolTypeError, out retMsg, false);
            }
            string toolFilePath = "";
            // Compared case-insensitively through ToLower, so "Single-Point" also matches.
            if (firmwareList[0].ProtocolType.ToLower() == "single-point")
            {
                toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.TlsrTool + "\\tlsr825x_mesh.bat");
            }
            else if (firmwareList[0].ProtocolType.ToLower() == "mesh")
            {
                toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.TlsrTool + "\\tlsr825x_mesh.bat");
            }
            else
            {
                return ReturnMessage(EvkCode.ProtocolTypeError, out retMsg, false);
            }
            // Checks the whole list and the chosen script, but CallBurnTool later burns only the
            // first entry's file.
            if (!IsInputParasCorrect(toolFilePath, firmwareList, out retMsg))
            {
                return false;
            }
            return CallBurnTool(firmwareList[0].FilePath, toolFilePath, out retMsg);

        }

        /// <summary>
        /// Wraps the boolean overload with the configured tool root and converts its result into a
        /// CommonResultModel.
        /// </summary>
        public override CommonResultModel BurnFirmware(IList<FirmwareInfoModel> firmwareList)
        {
            bool reuslt = BurnFirmware(firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(reuslt, retMsg);
        }

    }
}
