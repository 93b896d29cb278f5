/*
 * Sends a serial number's station reset and status commit requests to a remote production
 * interface, and shows any failure through a display callback. The work order, settings, token and
 * station fields are filled only by messenger messages, so they stay null until those arrive.
 * StationReset must run before StationCommit, because the commit reuses the request id from the
 * stored reset response.
 */
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Help;
using EvriVan.Model;
using EvriVan.Style;
using System;
using System.Dynamic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace EvriVan.ModuleType
{
    public class StationOperation
    {
        private WorkOrderInfoModel WorkOrderInfo;
        private StationInfo CurStationInfo;
        private SettingModel setModel;
        private Action<string, double, System.Drawing.Color> setContent;
        public string Sn { get; set; }
        public string Id { get; set; }
        private TokenInfoModel tokenInfo;
        private NodeResetModelRsp nodeResetModelRsp;

        /// <summary>
        /// The callback takes message text, a number and a background colour. Each Register
        /// replaces its field with the latest message sent under that token.
        /// </summary>
        public StationOperation(Action<string,double,System.Drawing.Color>a,string _id)
        {
            setContent = a;
            this.Id = _id;
            Messenger.Default.Register<TokenInfoModel>(this, "BllTokenInfo", delegate (TokenInfoModel msg)
            {
                this.tokenInfo = msg;
            });
            Messenger.Default.Register<SettingModel>(this, "SettingModel", delegate (SettingModel msg)
            {
                this.setModel = msg;
            });
            Messenger.Default.Register<WorkOrderInfoModel>(this, "BllWorkOrderInfo", delegate (WorkOrderInfoModel msg)
            {
                this.WorkOrderInfo = msg;
            });
            Messenger.Default.Register<StationInfo>(this, "BllCurStationInfo", delegate (StationInfo msg)
            {
                CurStationInfo = msg;
            });
        }
      

        // 检查工位是否被重置
        public bool StationReset()
        {
            dynamic tempReset = new ExpandoObject();
            tempReset.sn = Sn;
            tempReset.stationCode = CurStationInfo.Code;
            tempReset.orderCode = WorkOrderInfo.result.OrderCode;
            // The response is kept in a field rather than a local so that StationCommit can read
            // its requestId later.
            this.nodeResetModelRsp = CalrebexCloudHelp.CallRemoteInterface<dynamic, NodeResetModelRsp>(tempReset, "s.pt.dev.production.station.reset");
            if (this.nodeResetModelRsp.success == true)
            {
                return true;
            }
            else
            {
                // The display callback is invoked asynchronously here with 0, while StationCommit
                // calls it synchronously with -1.
                setContent.BeginInvoke(nodeResetModelRsp.errorMsg, 0, BackgroundColor.RedColor, null, null);
                return false;
            }
        }

        /// <summary>
        /// 提交烧录信息
        /// </summary>
        /// <returns></returns>
        public bool StationCommit(EnumStationStatus enumStation)
        {
            dynamic temp = new ExpandoObject();
            temp.sn = this.Sn;
            temp.stationCode = this.CurStationInfo.Code;
            // This requires an earlier successful StationReset, whose stored response supplies
            // this requestId.
            temp.requestId = this.nodeResetModelRsp.result.requestId;
            // The enum's integer value is sent as the status code.
            temp.status = (int)enumStation;
            temp.orderCode = this.WorkOrderInfo.result.OrderCode;
            StationStatusCommitRsp rsp = CalrebexCloudHelp.CallRemoteInterface<dynamic, StationStatusCommitRsp>(temp, "s.pt.dev.production.station.status.commit");
            if (rsp.success)
            {
                // The commit result is stored as text in PassAmount, and the same work order
                // object is then rebroadcast so listeners see the new count.
                this.WorkOrderInfo.result.PassAmount = rsp.result.ToString();
                //通知ViewModel刷新通过数量及进度条
                Messenger.Default.Send<WorkOrderInfoModel>(WorkOrderInfo, "WorkOrderInfo"); 
                return true;
            }
            else
            {
                // 工位状态提交失败
                setContent(rsp.errorMsg, -1, BackgroundColor.RedColor);
                return false;
            }
        }
    }
}
