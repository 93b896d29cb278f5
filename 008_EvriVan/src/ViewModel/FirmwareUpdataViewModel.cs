/*
 * Drives the firmware window through three tabs that end in one confirm step: a work order lookup,
 * a token lookup, and an old-token lookup for replacement. Each lookup calls the cloud, stores the
 * result in the shared tokenInfo field (and, for orders, in workOrderInfo), and fills that tab's
 * station list. OK checks those fields, downloads the token's files on a worker thread, then
 * broadcasts the token, order and station over Messenger on the UI thread. Every lookup resets
 * workOrderInfo and all tabs share tokenInfo, so the most recent lookup decides what OK sends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalrebexCloudIfLib;
using EvriVan.Help;
using EvriVan.Model;
using EvriVan.Model.Enum;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;

namespace EvriVan.ViewModel
{
    /// <summary>
    /// 工单/Token录入：从云端取工单、Token、工艺路线（工序），下载固件，
    /// 确定后发出 TokenInfo、WorkOrderInfo、CurStationInfo、TestJsonInfo（工单）或 TokenInfo、TokenCurStationInfo（Token、以旧换新），通道收到后才能运行
    /// </summary>
    public class FirmwareUpdataViewModel : ViewModelBase
    {
        #region Fields

        private FirmwareUpdataModel firmwareUpdata;
        private string workOrderCode;
        private string tokenId;
        private string oldTokenId;
        /// <summary>
        /// Set only by a successful GetWorkOrder and cleared at the start of every lookup; OK with
        /// way "0" refuses to proceed while it is null.
        /// </summary>
        private WorkOrderInfoModel workOrderInfo;
        /// <summary>
        /// Set only by LoadToken after a reply that reports success and has a non-null result. Code
        /// that runs after LoadToken returned true can therefore read tokenInfo.result directly.
        /// </summary>
        private TokenInfoModel tokenInfo;

        #endregion

        #region Properties

        public FirmwareUpdataModel FirmwareUpdata
        {
            get { return firmwareUpdata; }
            set
            {
                firmwareUpdata = value;
                RaisePropertyChanged(() => FirmwareUpdata);
            }
        }

        /// <summary>
        /// 正常流程或以旧换新（窗口打开时设）
        /// </summary>
        public TokenTypeEnum TokenType { get; set; }

        public string WorkOrderCode
        {
            get { return workOrderCode; }
            set
            {
                workOrderCode = value;
                RaisePropertyChanged(() => WorkOrderCode);
            }
        }

        public string TokenId
        {
            get { return tokenId; }
            set
            {
                tokenId = value;
                RaisePropertyChanged(() => TokenId);
            }
        }

        public string OldTokenId
        {
            get { return oldTokenId; }
            set
            {
                oldTokenId = value;
                RaisePropertyChanged(() => OldTokenId);
            }
        }

        public RelayCommand GetWorkOrderCommand { get; set; }

        public RelayCommand GetTokenCommand { get; set; }

        public RelayCommand GetOldTokenCommand { get; set; }

        /// <summary>
        /// 参数：0 工单，1 Token，2 以旧换新
        /// </summary>
        public RelayCommand<string> OKCommand { get; set; }

        #endregion

        public FirmwareUpdataViewModel()
        {
            // All three station lists start empty and are cleared and refilled in place by the
            // lookups, so the bound combo boxes keep the same collection instances.
            FirmwareUpdata = new FirmwareUpdataModel
            {
                CmbCraftLineList = new ObservableCollection<CmbCraftLineModel>(),
                TokenCmbCraftLineList = new ObservableCollection<CmbCraftLineModel>(),
                TokenCmbCraftLineList2 = new ObservableCollection<CmbCraftLineModel>(),
                DefalueTabItemWorkOrder = true,
                CheckSN = true,
                ButState = true
            };
            GetWorkOrderCommand = new RelayCommand(GetWorkOrder);
            // The lambda reads TokenId when the command runs, not when it is created. Each string
            // becomes both the "Lang_" label key and the station's Code, Desc and Programs.
            GetTokenCommand = new RelayCommand(() => GetToken(TokenId, FirmwareUpdata.TokenCmbCraftLineList, "Burn", "Auth", "RF", "AuthAndRF", "DoubleCheck", "IndependentAuth", "IndependentDoubleCheck", "PanelBurn", "Pack"));
            // The replacement tab offers only two production modes, and its list and selection are
            // kept apart from the normal token tab.
            GetOldTokenCommand = new RelayCommand(() => GetToken(OldTokenId, FirmwareUpdata.TokenCmbCraftLineList2, "Replacement", "DoubleCheck"));
            OKCommand = new RelayCommand<string>(OK);
        }

        #region Functions

        /// <summary>
        /// 工单：取工单信息、其Token与工艺路线，工序列表供选择
        /// </summary>
        private void GetWorkOrder()
        {
            // Both are reset first, so a failed lookup leaves no stale stations to choose and OK
            // with way "0" is refused.
            FirmwareUpdata.CmbCraftLineList.Clear();
            workOrderInfo = null;
            if (string.IsNullOrWhiteSpace(WorkOrderCode))
            {
                FirmwareUpdata.ShowMsg = Function.GetThemeDictionarytostring("Lang_WorkOrderEmpty");
                return;
            }
            string code = WorkOrderCode.Trim();
            // Three separate cloud calls use the same trimmed code: one for the order details, one
            // for the order's token id, and one for the craft line that lists the stations.
            WorkOrderInfoModel order = CalrebexCloudHelp.CallRemoteInterface<GetWorkOrderInfoReq, WorkOrderInfoModel>(new GetWorkOrderInfoReq { orderCode = code }, "s.pt.production.order.get");
            GetWorkOrderInfoRsp orderToken = CalrebexCloudIf.GetWorkOrderInfo(new GetWorkOrderInfoReq { orderCode = code }, "1.0");
            CraftLineModel craftLine = CalrebexCloudHelp.CallRemoteInterface<GetCraftLineReq, CraftLineModel>(new GetCraftLineReq { orderCode = code }, "s.pt.production.craft.line.get");
            // A null reply from any of the three calls is reported as a network error. The success
            // flag of orderToken is not checked; only its tokenId is used below.
            if (order == null || orderToken == null || craftLine == null)
            {
                FirmwareUpdata.ShowMsg = Function.GetThemeDictionarytostring("Lang_NetworkError");
                return;
            }
            if (!order.success || !craftLine.success)
            {
                // When both calls failed, the order's error message is shown because it is tested
                // first.
                FirmwareUpdata.ShowMsg = order.success ? craftLine.errorMsg : order.errorMsg;
                return;
            }
            // LoadToken shows its own message on failure and replaces tokenInfo, so an order whose
            // token cannot be loaded is not stored.
            if (!LoadToken(orderToken.result?.tokenId))
            {
                return;
            }
            // Keys follow the node order, and the label falls back to Code when Desc is null. For
            // nodes A (no Desc) and B (Desc "Burn"), the list becomes 0 "A" and 1 "Burn"; a
            // missing result gives an empty list.
            order.CmbCraftLineModelList = (craftLine.result?.NodeList ?? new List<StationInfo>())
                .Select((node, i) => new CmbCraftLineModel { Key = i, Text = node.Desc ?? node.Code, StationInfo = node }).ToList();
            foreach (CmbCraftLineModel item in order.CmbCraftLineModelList)
            {
                FirmwareUpdata.CmbCraftLineList.Add(item);
            }
            // Preselects the first station, or null when the list is empty, and OK rejects a null
            // station.
            FirmwareUpdata.CmbCraftLine = FirmwareUpdata.CmbCraftLineList.FirstOrDefault();
            workOrderInfo = order;
            // tokenInfo is non-null here because LoadToken returned true above.
            FirmwareUpdata.ShowMsg = order.result?.OrderCode + "  " + tokenInfo.result?.ModuleType;
        }

        /// <summary>
        /// Token（或旧Token）：取Token信息，工序为本工具的各生产方式
        /// </summary>
        private void GetToken(string id, ObservableCollection<CmbCraftLineModel> list, params string[] programs)
        {
            list.Clear();
            // Clearing the order means that a token lookup also blocks OK on the order tab until
            // the order is looked up again.
            workOrderInfo = null;
            if (string.IsNullOrWhiteSpace(id))
            {
                FirmwareUpdata.ShowMsg = Function.GetThemeDictionarytostring("Lang_TokenEmpty");
                return;
            }
            if (!LoadToken(id.Trim()))
            {
                return;
            }
            // The stations are built from the program names, not fetched. On the old-token tab
            // this gives Key 0 "Replacement" and Key 1 "DoubleCheck".
            for (int i = 0; i < programs.Length; i++)
            {
                list.Add(new CmbCraftLineModel
                {
                    Key = i,
                    Text = Function.GetThemeDictionarytostring("Lang_" + programs[i]),
                    StationInfo = new StationInfo { Code = programs[i], Desc = programs[i], Programs = programs[i] }
                });
            }
            // A reference comparison picks the selected-station property that belongs to the list
            // just filled.
            if (list == FirmwareUpdata.TokenCmbCraftLineList)
            {
                FirmwareUpdata.TokenCmbCraftLine = list.FirstOrDefault();
            }
            else
            {
                FirmwareUpdata.TokenCmbCraftLine2 = list.FirstOrDefault();
            }
            FirmwareUpdata.ShowMsg = tokenInfo.result?.Id + "  " + tokenInfo.result?.ModuleType;
        }

        /// <summary>
        /// Returns true only when a reply exists, reports success and carries a result. tokenInfo
        /// is nulled first, so any failure leaves it empty.
        /// </summary>
        private bool LoadToken(string id)
        {
            tokenInfo = null;
            TokenInfoModel token = CalrebexCloudHelp.CallRemoteInterface<GetTokenInfoReqParas, TokenInfoModel>(new GetTokenInfoReqParas { tokenId = id }, "s.pt.production.token.get");
            if (token == null)
            {
                FirmwareUpdata.ShowMsg = Function.GetThemeDictionarytostring("Lang_NetworkError");
                return false;
            }
            if (!token.success || token.result == null)
            {
                FirmwareUpdata.ShowMsg = token.errorMsg;
                return false;
            }
            tokenInfo = token;
            return true;
        }

        /// <summary>
        /// 确定：下载固件后发出消息并关闭窗口
        /// </summary>
        private void OK(string way)
        {
            // Way "0" takes the order tab's selection, "1" the token tab's, and any other value
            // the old-token tab's.
            CmbCraftLineModel station = way == "0" ? FirmwareUpdata.CmbCraftLine : way == "1" ? FirmwareUpdata.TokenCmbCraftLine : FirmwareUpdata.TokenCmbCraftLine2;
            if (tokenInfo == null || station == null || (way == "0" && workOrderInfo == null))
            {
                FirmwareUpdata.ShowMsg = Function.GetThemeDictionarytostring("Lang_SelectStation");
                return;
            }
            // The task works on these local copies, so a lookup made during the download cannot
            // change what gets sent.
            TokenInfoModel token = tokenInfo;
            WorkOrderInfoModel order = workOrderInfo;
            // The button stays disabled until a download fails or all messages have been sent.
            FirmwareUpdata.ButState = false;
            Task.Run(() =>
            {
                if (!DownloadFirmware(token))
                {
                    FirmwareUpdata.ButState = true;
                    return;
                }
                // Tells receivers whether this token came with a work order.
                token.ShowOrderMsg = way == "0";
                // 收消息的通道直接改界面，在界面线程上发
                System.Windows.Application.Current?.Dispatcher.Invoke(() =>
                {
                    // The token is sent first, so receivers already have it when the order and
                    // station messages arrive; only way "0" also sends the test sequence from
                    // TestJson.
                    Messenger.Default.Send(token, "TokenInfo");
                    if (way == "0")
                    {
                        Messenger.Default.Send(order, "WorkOrderInfo");
                        Messenger.Default.Send(station.StationInfo, "CurStationInfo");
                        Messenger.Default.Send(TestJson(station.StationInfo), "TestJsonInfo");
                    }
                    else
                    {
                        Messenger.Default.Send(station.StationInfo, "TokenCurStationInfo");
                    }
                    FirmwareUpdata.ButState = true;
                    // The window is asked to close only after all data messages have gone out.
                    Messenger.Default.Send("", "FirUpdataWindowClose");
                });
            });
        }

        /// <summary>
        /// 工序的测试序列：programs 是JSON时即为测试序列，否则是生产方式名
        /// </summary>
        private static TestJsonModel TestJson(StationInfo station)
        {
            // A null Programs becomes an empty string. Valid JSON that starts with "{" is
            // deserialized. "Burn", or malformed text such as "{bad", falls through to a model
            // whose PlatformName holds the raw text.
            string programs = station.Programs?.Trim() ?? string.Empty;
            if (programs.StartsWith("{"))
            {
                try
                {
                    return JsonConvert.DeserializeObject<TestJsonModel>(programs);
                }
                catch (JsonException)
                {
                }
            }
            return new TestJsonModel { PlatformName = programs };
        }

        /// <summary>
        /// 下载Token的生产固件、产测固件、限功率参数与配置文件到 binPath\tokenId，校验MD5，填到 FirmwarePath/FirmwareProductPath/EspLimitedPowerPath/ConfigPath
        /// </summary>
        private bool DownloadFirmware(TokenInfoModel token)
        {
            // Files go into a folder named after the token id, or "token" when the id is null;
            // CreateDirectory does nothing if the folder already exists.
            string dir = Path.Combine(FilePathHelp.binPath(), token.result.Id ?? "token");
            Directory.CreateDirectory(dir);
            // 生产固件取 productionFirmware 这一对（BinUrl/BinMd5 不来自JSON，在这里设）
            token.result.BinUrl = token.result.ProductionFirmwareUrl;
            token.result.BinMd5 = token.result.ProductionFirmwareMd5;
            var files = new List<(string url, string md5, Action<string> set)>
            {
                (token.result.BinUrl, token.result.BinMd5, p => token.FirmwarePath = p),
                (token.result.ProductionSubFirmwareUrl, token.result.ProductionSubFirmwareMd5, p => token.FirmwareProductPath = p),
                (token.result.PowerParamFileUrl, token.result.PowerParamFileMd5, p => token.EspLimitedPowerPath = p),
            };
            // The config file is added only when SupportFirmwareConfig is "true" in any letter
            // case.
            if (string.Equals(token.result.SupportFirmwareConfig, "true", StringComparison.OrdinalIgnoreCase))
            {
                files.Add((token.result.FirmwareConfigUrl, token.result.FirmwareConfigMd5, p => token.ConfigPath = p));
            }
            // Entries without a URL are dropped, so their path setter never runs and that token
            // property keeps its previous value.
            files = files.Where(f => !string.IsNullOrEmpty(f.url)).ToList();
            for (int i = 0; i < files.Count; i++)
            {
                // The name comes from the URL path. A path ending in '/' gives an empty name, so
                // the second entry would be saved as firmware1.bin.
                string name = Path.GetFileName(new Uri(files[i].url).LocalPath);
                string path = Path.Combine(dir, string.IsNullOrEmpty(name) ? "firmware" + i + ".bin" : name);
                bool ok = false;
                // DownloadFile reports completion through workComplete, and this event blocks the
                // worker thread until that callback runs. Files therefore download one at a time,
                // in list order.
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    new CalrebexCloudIf().DownloadFile(new DownloadFileReqParas
                    {
                        url = files[i].url,
                        md5 = files[i].md5,
                        DestinationFile = path,
                        workComplete = (s, e) => { ok = e.Error == null && e.Result is bool r && r; done.Set(); }
                    });
                    done.Wait();
                }
                if (!ok)
                {
                    FirmwareUpdata.ShowMsg = Function.GetThemeDictionarytostring("Lang_DownloadFirmwareFail") + " " + files[i].url;
                    // One failed file stops the remaining downloads, and the paths already set on
                    // the token are kept.
                    return false;
                }
                files[i].set(path);
                // Integer progress after each file: with three files it goes 33, 66, 100.
                FirmwareUpdata.ProgressValue = (i + 1) * 100 / files.Count;
            }
            return true;
        }

        #endregion
    }
}
