/*
 * Burns an 8267 chip through the inherited 8258 process-driven burn. The first firmware entry's
 * protocol type selects tlsr8267.bat for single-point or tlsr8267_mesh.bat for mesh; an empty or
 * unknown type is rejected before the script runs.
 */
using System.Collections.Generic;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.Evk
{
    /// <summary>
    ///  8267芯片烧录(调用.bat脚本)
    /// </summary>
    public class Tlsr8267Burn : Tlsr8258Burn
    {
        public override bool BurnFirmware(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            if (firmwareList == null || firmwareList.Count == 0)
            {
                return ReturnMessage(CommonCode.NoFirmInfo, out retMsg, false);
            }
            // This guard must come before the ToLower comparisons, which would throw on a null
            // type.
            if (string.IsNullOrEmpty(firmwareList[0].ProtocolType))
            {
                return ReturnMessage(EvkCode.ProtocolTypeError, out retMsg, false);
            }
            string toolFilePath = "";
            // Matching is case-insensitive through ToLower, and only the first list entry's type
            // is looked at.
            if (firmwareList[0].ProtocolType.ToLower() == "single-point")
            {
                toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.TlsrTool + "\\tlsr8267.bat");
            }
            else if (firmwareList[0].ProtocolType.ToLower() == "mesh")
            {
                toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.TlsrTool + "\\tlsr8267_mesh.bat");
            }
            else
            {
                return ReturnMessage(EvkCode.ProtocolTypeError, out retMsg, false);
            }
            // Runs after the script is chosen because it checks that the script exists, along with
            // every listed firmware file, though CallBurnTool burns only the first.
            if (!IsInputParasCorrect(toolFilePath, firmwareList, out retMsg))
            {
                return false;
            }
            return CallBurnTool(firmwareList[0].FilePath, toolFilePath, out retMsg);

        }

        /// <summary>
        /// Supplies the configured tool root to the boolean overload and wraps its result in a
        /// CommonResultModel.
        /// </summary>
        public override CommonResultModel BurnFirmware(IList<FirmwareInfoModel> firmwareList)
        {
            bool reuslt = BurnFirmware(firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(reuslt, retMsg);
        }
    }
}
