/*
 * Burns an 8250 chip by reusing the 8258 process-driven burn with a mesh-only script. The protocol
 * of the first firmware entry picks the script; validation and CallBurnTool are inherited.
 */
using System.Collections.Generic;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.Evk
{
    /// <summary>
    ///  8250芯片烧录(调用.bat脚本)
    /// </summary>
    public class Tlsr8250Burn : Tlsr8258Burn
    {
        public override bool BurnFirmware(IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            if (firmwareList == null || firmwareList.Count == 0)
            {
                return ReturnMessage(CommonCode.NoFirmInfo, out retMsg, false);
            }
            string toolFilePath = "";
            // Only the first entry's ProtocolType counts, compared after ToLower, so "Mesh" or
            // "MESH" also match; a null or empty type falls to the error branch.
            if (!string.IsNullOrEmpty(firmwareList[0].ProtocolType) && firmwareList[0].ProtocolType.ToLower() == "mesh")
            {
                toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.TlsrTool + "\\tlsr825x_mesh.bat");
            }
            else
            {
                return ReturnMessage(EvkCode.ProtocolTypeError, out retMsg, false);
            }
            // Validation runs after the script is chosen because it also checks that the tool file
            // exists.
            if (!IsInputParasCorrect(toolFilePath, firmwareList, out retMsg))
            {
                return false;
            }
            return CallBurnTool(firmwareList[0].FilePath, toolFilePath, out retMsg);

        }

        /// <summary>
        /// Uses the configured tool root so callers need only the firmware list.
        /// </summary>
        public override CommonResultModel BurnFirmware(IList<FirmwareInfoModel> firmwareList)
        {
            bool reuslt = BurnFirmware(firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(reuslt, retMsg);
        }

    }
}
