/*
 * Burns an image over a serial port in-process through PhoenixMc rather than an external tool. A
 * copy of the firmware with a .cimg extension is kept beside it and replaced when its MD5 differs
 * from the source, and PhoenixMc works on that copy. The burn runs the parse, file-info and update
 * steps in order and stops at the first one that does not return BurnedSuccessfully. Progress
 * during the update comes from PhoenixMc through SendBurnProgress.
 */
using System.Collections.Generic;
using System.IO;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Core;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    public class Xradiotech8xBurn : SpecifiedBurnBase
    {
        /// <summary>
        /// Shared by all instances, so only one burn at a time checks and rewrites a .cimg copy.
        /// </summary>
        private static object obj = new object();
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            SendBurnMessage(CommonCode.CheckFirmware);

            var firmPath = firmwareList[0].FilePath;
            // The copy sits in the same folder with the same name and a .cimg extension, e.g.
            // app.bin gives app.cimg.
            var path = Path.Combine(Path.GetDirectoryName(firmPath), Path.GetFileNameWithoutExtension(firmPath) + ".cimg");
            lock (obj)
            {
                var firmwareMd5 = FunctionHelper.MD5EncryptFile(firmPath);
                var cimgMd5 = "";
                var cimgFileInfo = new FileInfo(path);
                if (cimgFileInfo.Exists)
                {
                    cimgMd5 = FunctionHelper.MD5EncryptFile(path);
                }

                // Copying overwrites the old copy only when the hashes differ, so an unchanged
                // source is not copied again.
                if (firmwareMd5 != cimgMd5)
                {
                    File.Copy(firmPath, path, true);
                }
            }

            SendBurnMessage(CommonCode.StartBurn);
            // Baud rates above 921600 are capped, e.g. 1500000 becomes 921600; the using block
            // disposes PhoenixMc on every return path.
            using (PhoenixMc phoenixMc = new PhoenixMc(path, portName, baudRate > 921600 ? 921600 : baudRate))
            {
                //解析文件
                var result = phoenixMc.ParseFile(out string message);
                if (result != CommonCode.BurnedSuccessfully)
                {
                    return ReturnMessage(result, out retMsg, false, message);
                }

                //获取文件信息
                result = phoenixMc.GetFileInfo();
                if (result != CommonCode.BurnedSuccessfully)
                {
                    return ReturnMessage(result, out retMsg, false, "");
                }

                //进行烧录
                result = phoenixMc.UpdateFirm(SendBurnProgress, out message);
                if (result != CommonCode.BurnedSuccessfully)
                {
                    return ReturnMessage(result, out retMsg, false, message);
                }
            }

            return ReturnMessage(CommonCode.BurnedSuccessfully, out retMsg, true, "");
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool res = BurnFirmware(portName, baudRate, firmwareList, Calrebex.BurnCollection.Conf.BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(res, retMsg);
        }
    }
}
