/*
 * Reports a unit's station status and its test log to a cloud service, updating shared logging, UI
 * and work-order state along the way. Stationstatus sends the serial, station, request id, status
 * and order code, and on success copies the returned pass count into WorkOrderInfo and broadcasts
 * it. TestLogToCloud completes the shared record and testLog, stores the record locally, then
 * uploads the log. Each method returns true only when the cloud reply reports success. A null
 * reply shows a check-the-network message, and a failed reply shows a red failure message.
 */
using System;
using EvriVan.Style;
using EvriVan.Log;
using EvriVan.Help;
using System.Drawing;
using GalaSoft.MvvmLight.Messaging;
using System.Runtime.CompilerServices;
using EvriVan.Model;
using EvriVan.BLL;
using Calrebex.Module.LogTool.Models;

namespace EvriVan.ModuleType.WiFi
{
    public partial class NewWiFiBurnAuthorize : BurnAuthorize
    {

        public override bool Stationstatus(EnumStationStatus enumStation)
        {
            // An ExpandoObject carries the ad hoc payload, and the null-conditional reads send
            // null fields instead of throwing when station, reset or work-order data is absent.
            dynamic jsonStr = new System.Dynamic.ExpandoObject();
            jsonStr.sn = Sn;
            jsonStr.stationCode = CurStationInfo?.Code;
            jsonStr.requestId = nodeResetModelRsp?.result?.requestId;
            jsonStr.status = (int)enumStation;
            jsonStr.orderCode = WorkOrderInfo?.result?.OrderCode;

            // A null reply is treated as a network problem, separate from a reply whose success
            // flag is false.
            StationStatusCommitRsp RquestData = CalrebexCloudHelp.CallRemoteInterface<object, StationStatusCommitRsp>(jsonStr, "s.pt.dev.production.station.status.commit");
            if (RquestData == null)
            {
                logInfo.Message = "工位更新失败:云端返回null";
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                return false;
            }
            if (RquestData.success)
            {
                logInfo.Message = "工位更新成功";
                logInfo.Result = true;
                EvriVan.Log.Log.SetInfo(logInfo);
                // The cloud result becomes the work order's pass amount, and sending it under the
                // "WorkOrderInfo" token lets registered subscribers refresh.
                WorkOrderInfo.result.PassAmount = RquestData.result.ToString();
                Messenger.Default.Send(WorkOrderInfo, "WorkOrderInfo");
                return true;
            }
            else
            {
                logInfo.Message = "工位更新失败" + RquestData.errorMsg;
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                setContent(Function.GetThemeDictionarytostring("Lang_StationUpdateFailed"), -1, BackgroundColor.RedColor);
                return false;
            }
        }


        public override bool TestLogToCloud(EnumStationStatus enumStation)
        {
            record.EndTime = DateTime.Now;
            // Only Pass counts as success; any other status marks the record failed.
            record.IsSuccess = enumStation == EnumStationStatus.Pass;
            record.ErrorCode = wiFiAuthorizeBll.ErrorCode;
            record.WorkOrder = WorkOrderInfo.result.OrderCode;
            record.Sn = Sn;
            // The numeric part of Id gives the way number, so "SN3" becomes 3; int.Parse throws if
            // what remains is not an integer.
            record.WaysID = int.Parse(Id.Replace("SN", ""));
            // 本地记录库（数据分析读取）
            TestRecordContainer.Add(record);
            testLog.failureCode = wiFiAuthorizeBll.ErrorCode;
            testLog.testResult = (int)enumStation;
            testResult.ErrorCode = testLog.failureCode;
            // For the "itest" business type the serialized record is not attached, so
            // testResultData keeps its previous value.
            if (testLog.bizType != "itest")
            {
                testLog.testResultData = Newtonsoft.Json.JsonConvert.SerializeObject(record);
            }
            testlogRsp RquestData = CalrebexCloudHelp.CallRemoteInterface<IProductionTestLogAtopServiceModle, testlogRsp>(testLog, "s.pt.production.log.test.add", "3.0"); ;
            // bizType is cleared after every upload, whatever the outcome, so the "itest" skip
            // covers only one call.
            testLog.bizType = "";
            if (RquestData == null)
            {
                logInfo.Message = "日志上传失败:云端返回null";
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                setContent(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
                return false;
            }
            if (RquestData.success)
            {
                logInfo.Message = "日志上传成功";
                logInfo.Result = true;
                EvriVan.Log.Log.SetInfo(logInfo);
                return true;
            }
            else
            {
                logInfo.Message = "日志上传失败";
                logInfo.Result = false;
                EvriVan.Log.Log.SetInfo(logInfo);
                // The cloud error text is kept on the business layer, while the screen shows only
                // a generic failure message.
                wiFiAuthorizeBll.errorMsgInfo.Msg = RquestData.errorMsg;
                setContent($"日志上传失败", -1, BackgroundColor.RedColor);
                return false;
            }
        }
    }
}
