/*
 * Runs the second pass of authorization on a WiFi module. It power-cycles and resets the module,
 * puts it into production-test mode and reads its configuration, country code, MAC/MUID and
 * firmware fingerprint. Along the way it checks the MAC and keys against cloud data, runs optional
 * CPK, GPIO/RF and BLE RSSI tests, and finishes with a cloud validation call. Each step appends a
 * TestItemRecord to the shared record and updates the screen through setContent. The first failing
 * step ends the run with false. Responses filled by ref early on, such as EnterTestModeRsp,
 * GetMacAndMuidRsp and reqAndRsp, are inputs to the later key check and cloud checks, so the step
 * order has to stay as written.
 */
using Automatic_transfer_board;
using System;
using Calrebex.Module.ProtocolServer.WiFiCom;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.BLL;
using System.Collections.Generic;
using System.Linq;
using Calrebex.Module.ProtocolServer.BleCom;
using EnterTestModeRsp = Calrebex.Module.ProtocolServer.WiFiCom.EnterTestModeRsp;
using GetMasterFirmwareFingerRsp = Calrebex.Module.ProtocolServer.WiFiCom.GetMasterFirmwareFingerRsp;
using SetCountryCodeReq = Calrebex.Module.ProtocolServer.WiFiCom.SetCountryCodeReq;
using EvriVan.Help;
using System.Windows;
using EvriVan.ModuleType.WiFi.Model;
using EvriVan.Help.ToolingBoard;
using System.Threading;
using System.Drawing;

namespace EvriVan.ModuleType.WiFi
{
    /// <summary>
    /// WiFi模块的授权流程，此类用于WiFi模块的授权
    /// </summary>
    public partial class NewWiFiBurnAuthorize : BurnAuthorize
    {
        /// <summary>
        /// 执行第二次授权
        /// </summary>
        /// <param name="wifiAuthorizeParam"></param>
        /// <returns></returns>
        private bool CancelSecondTest(WiFiAuthorizeParam wifiAuthorizeParam)
        {
            // One stopwatch times every step. testtimestop turns it into each record's UsedTime,
            // taking a label and a pair of numbers that differ per step.
            var wathch = new System.Diagnostics.Stopwatch();
            wathch.Start();

            #region 模块重新上电
            // The power cycle and reset must come first, because entering test mode below expects
            // a freshly started module.
            bool modelResetResult = this.ResetModule();
            if (!modelResetResult)
            {
                // A failed reset is recorded with a fail result, and the method returns without
                // showing a message of its own. ResetModule has already shown one for power
                // failures.
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "模组重新上电",
                    UsedTime = testtimestop(wathch, 2000, 10000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                });
                return false;
            }
            else
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "模组重新上电",
                    UsedTime = testtimestop(wathch, 2000, 10000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_PowerOnModuleAgain")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.success
                });
            }
            #endregion

            #region 进入产测模式1%
            // Start is called again before every timed step. On a Stopwatch that is already
            // running, Start has no effect, so whatever testtimestop does to the watch decides
            // what each step's time covers.
            wathch.Start();
            // The test-mode response is written by ref into wifiAuthorizeParam.EnterTestModeRsp.
            // That same object later decides the country-code version, the CPK auth id, and the
            // inputs to KeyCheck, GPIOandRF and both cloud checks.
            if (!wiFiAuthorizeBll.SwitchTestMode(ref wifiAuthorizeParam.EnterTestModeRsp, 120))
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "进入产测模式",
                    UsedTime = testtimestop(wathch, 3000, 8000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                });
                // Failures pass -1 and the red background to setContent, while successes pass a
                // fraction with dark orange.
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_FailedToEnterProductionTest"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            else
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "进入产测模式",
                    UsedTime = testtimestop(wathch, 3000, 8000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_EnteringProductionMeasurement")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.success
                });
            }
            #endregion

            #region 读取模组配置信息3%
            // reqAndRsp holds the module configuration read here, and it is passed unchanged to
            // KeyCheck and to both cloud validation calls further down.
            ConfigInfoReqAndRsp reqAndRsp = new ConfigInfoReqAndRsp();
            wathch.Start();
            if (!wiFiAuthorizeBll.GetConfig(ref reqAndRsp))
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "读取配置信息",
                    UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                });
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationFailed"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            else
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "读取配置信息",
                    UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformation")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.success
                });
            }
            #endregion
              // This success message is shown only once the configuration read has succeeded,
              // since the failure branch above has already returned.
              setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetConfigurationInformationSuccess"), 0.85, Style.BackgroundColor.DarkOrangeColor);

            #region 读取国家码
            // The country-code read runs only when the authorization parameters carry a non-empty
            // country. With a null or empty Country the whole region is skipped and no record is
            // added.
            if (!string.IsNullOrEmpty(wifiAuthorizeParam.SetCountryCodeReq.Country))
            {
                // The module's own test-mode response chooses the protocol. When it reports V2
                // support, the V2 read is checked against StrCountryCodeV2; otherwise the older
                // GetCountryCode call is used with no argument.
                if (wifiAuthorizeParam.EnterTestModeRsp.IsSupportCountryCodeV2)
                {
                    wathch.Start();
                    if (!wiFiAuthorizeBll.GetCountryCodeV2(wifiAuthorizeParam.StrCountryCodeV2))
                    {
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "读取国家码",
                            UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                        });
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        // Data on the success record is the country from the authorization
                        // parameters, not a value returned by the module.
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "读取国家码",
                            UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.success,
                            Data = wifiAuthorizeParam.SetCountryCodeReq.Country
                        });
                    }
                    setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.9, Style.BackgroundColor.DarkOrangeColor);
                }
                else
                {
                    wathch.Start();
                    if (!wiFiAuthorizeBll.GetCountryCode())
                    {
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "读取国家码",
                            UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                        });
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeFailed"), -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "读取国家码",
                            UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetCountryCode")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.success,
                            Data = wifiAuthorizeParam.SetCountryCodeReq.Country
                        });
                    }
                    setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetCountryCodeSuccess"), 0.9, Style.BackgroundColor.DarkOrangeColor);
                }
            }
            #endregion

            #region 根据云端返回设置无感配网
            // The telecom SP-info read runs only when the cloud token reports SupportNonInductive.
            // The response goes into wifiAuthorizeParam.InductiveinfoRsp.
            if (tokenInfo.result.SupportNonInductive)
            {
                wathch.Start();
                if (!wiFiAuthorizeBll.GetCurrencyConfig(SetCurrencyConfigEnum.SPInfo, wifiAuthorizeParam.InductiveinfoRsp))
                {
                    // This step only calls testtimestop for timing. It adds no TestItemRecord, and
                    // its status messages are literal strings rather than theme-dictionary
                    // lookups.
                    testtimestop(wathch, 1000, 3000, "读取电信无感配网");
                    setContent("读取电信无感配网失败", -1, Style.BackgroundColor.RedColor);
                    return false;
                }
                else
                {
                    testtimestop(wathch, 1000, 3000, "读取电信无感配网");
                    setContent("读取电信无感配网成功", -1, Style.BackgroundColor.DarkOrangeColor);
                }
            }
            #endregion

            #region 无感配网中英文报备
            // snQueryInfoModelRsp starts empty and is filled by JDRegister. Its first data entry
            // supplies the expected key compared below.
            SnQueryInfoModelRsp snQueryInfoModelRsp = new SnQueryInfoModelRsp();
            // This block runs only for chips whose model name contains "RTL" (case-sensitive),
            // when ShowOrderMsg is set and the cloud capability list is non-null and non-empty.
            if (tokenInfo.result.ModuleModelChip.Contains("RTL") && (tokenInfo.ShowOrderMsg && tokenInfo.result.CloudCapabilityList != null && tokenInfo.result.CloudCapabilityList.Any()))
            {              
                // Find returns the default value 0 when no element matches, so comparing its
                // result to 2 is a presence test for capability 2.
                if (tokenInfo.result.CloudCapabilityList.Find(p => p == 2) == 2)
                {
                    // Registration uses the work order code and this unit's Sn. On failure the
                    // method returns false here without adding a record or message.
                    if (!wiFiAuthorizeBll.JDRegister(WorkOrderInfo.result.OrderCode, Sn, ref snQueryInfoModelRsp))
                    {
                        return false;
                    }

                    string curJdKey = string.Empty;
                    // The key is read back from the module after registration, so it can be
                    // compared with the secret key the registration response carries.
                    if (!wiFiAuthorizeBll.GetJDkey(ref curJdKey))
                    {
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_11047"), -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    // Only the first entry of Result.Datas is compared. The comparison is an
                    // exact, case-sensitive string match.
                    if (curJdKey != snQueryInfoModelRsp.Result.Datas[0].JdSecretKey)
                    {
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_11048"), -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_01048"), 0.28, Style.BackgroundColor.DarkOrangeColor);
                        // When capability 2 is the only entry, for example a list of [2], the
                        // method returns true here. That skips the MAC read, MAC comparison, key
                        // check, fingerprint, RF, RSSI and cloud validation. A list such as [2, 5]
                        // carries on to the steps below.
                        if (tokenInfo.result.CloudCapabilityList.Count == 1)
                            return true;
                    }
                }
            }
            #endregion

            #region 读取Mac和Muid 20%
            wathch.Start();
            // GetMacAndMuidRsp is filled by ref. Its Mac feeds the cloud comparison, and either
            // its Mac or Muid becomes the CPK auth id.
            if (!wiFiAuthorizeBll.GetMacAndMuid(ref wifiAuthorizeParam.GetMacAndMuidRsp))
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "读取MAC",
                    UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetMac")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                });
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetMacFailed"), -1, Style.BackgroundColor.RedColor);
                return false;
            }
            else
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "读取MAC",
                    UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetMac")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.success,
                    Data = wifiAuthorizeParam.GetMacAndMuidRsp.Mac
                });
            }
            setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetMacSuccess"), 0.92, Style.BackgroundColor.DarkOrangeColor);
            #endregion

            #region[对比mac和云端返回的mac一致才能进行后面的操作]
            // The module MAC must equal the MAC in the cloud authorization response exactly, using
            // an ordinal, case-sensitive string comparison. A difference in letter case alone
            // fails this step.
            if (wifiAuthorizeParam.AuthModelRsp.result.mac != wifiAuthorizeParam.GetMacAndMuidRsp.Mac)
            {
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_ContrastMacFailed"), -1, Style.BackgroundColor.RedColor);
                // On a mismatch the message holding both MACs goes to the burn-authorize log with
                // Result false. It is also copied into the business layer's errorMsgInfo, so
                // whatever reads that object sees the same text.
                logInfo.Message = "对比Mac失败：云端返回Mac为：" + wifiAuthorizeParam.AuthModelRsp.result.mac + "模块Mac为：" + wifiAuthorizeParam.GetMacAndMuidRsp.Mac;
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                wiFiAuthorizeBll.errorMsgInfo.Msg = logInfo.Message;
                // The MAC comparison is not timed, so UsedTime is fixed at 1. Data has the form
                // "moduleMac-cloudMac", and the null-conditional operators turn a missing side
                // into an empty string.
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "对比Mac",
                    UsedTime = 1,
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.fail,
                    Data = wifiAuthorizeParam.GetMacAndMuidRsp?.Mac + "-" + wifiAuthorizeParam.AuthModelRsp?.result?.mac
                });
                return false;
            }
            else
            {
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_ContrastMacSuccess"), -1, Style.BackgroundColor.DarkOrangeColor);
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "对比Mac",
                    UsedTime = 1,
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.success,
                    Data = wifiAuthorizeParam.GetMacAndMuidRsp?.Mac + "-" + wifiAuthorizeParam.AuthModelRsp?.result?.mac
                });
            }
            #endregion

            #region 乐鑫方案则需CPK统计 22%
            CpkDataModel getCpkDataModel = new CpkDataModel();
            // CPK statistics run only when ShowOrderMsg is set, the chip model contains "esp" in
            // any letter case, and the settings' PlatformName is exactly "AuthAndRF".
            if (tokenInfo.ShowOrderMsg && tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
            {
                if (_setModel?.PlatformName == "AuthAndRF")
                {
                    wathch.Start();
                    var authId = string.Empty;
                    // The auth id depends on the test-mode protocol version. Versions 1 and 2 use
                    // the MAC, while version 3 or higher uses the MUID.
                    if (wifiAuthorizeParam.EnterTestModeRsp.ProtocolVersion < 3)
                    {
                        authId = wifiAuthorizeParam.GetMacAndMuidRsp.Mac;
                    }
                    else
                    {
                        authId = wifiAuthorizeParam.GetMacAndMuidRsp.Muid;
                    }

                    // A CPK failure adds a fail record and a red message but does not return.
                    // Authorization continues to the config-file step.
                    if (!wiFiAuthorizeBll.CpkStatistics(authId, ref getCpkDataModel))
                    {
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "乐鑫芯片平台CPK统计",
                            UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_CpkStatistics")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                        });
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_CpkFuncFail"), -1, Style.BackgroundColor.RedColor);
                    }
                    else
                    {
                        var usedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_CpkStatistics"));
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_CpkFuncSuccess"), -1, Style.BackgroundColor.DarkOrangeColor);
                        // TestResult is split on commas and each non-empty piece becomes its own
                        // success record. For example, "a,,b" gives two records with Data "a" and
                        // "b", both sharing the same UsedTime and normal range.
                        var resultTemp = getCpkDataModel.TestResult?.Split(',');
                        // Split always returns at least one element, so this test is true whenever
                        // TestResult is non-null. An empty TestResult splits to a single empty
                        // piece and therefore adds no record at all.
                        if (resultTemp != null && resultTemp.Length > 0)
                        {
                            foreach (var item in resultTemp)
                            {
                                if (!string.IsNullOrEmpty(item))
                                {
                                    var cpkItemRecord = new Calrebex.Module.LogTool.Models.TestItemRecord {
                                        Item = "乐鑫芯片平台CPK统计",
                                        UsedTime = usedTime,
                                        Result = Calrebex.Module.LogTool.Models.TestItemResult.success,
                                        Data = item
                                    };
                                    ((IDictionary<string, object>)cpkItemRecord.CallBack).Add("标准范围", getCpkDataModel.NomalRange);
                                    record.ItemRecords.Add(cpkItemRecord);
                                }
                            }
                        }
                        else
                        {
                            // This branch is reached only when TestResult is null. It adds one
                            // success record whose Data is null, still carrying the range.
                            var cpkRecord = new Calrebex.Module.LogTool.Models.TestItemRecord {
                                Item = "乐鑫芯片平台CPK统计",
                                UsedTime = usedTime,
                                Result = Calrebex.Module.LogTool.Models.TestItemResult.success,
                                Data = getCpkDataModel.TestResult
                            };
                            ((IDictionary<string, object>)cpkRecord.CallBack).Add("标准范围", getCpkDataModel.NomalRange);
                            record.ItemRecords.Add(cpkRecord);
                        }
                    }
                }
            }
            #endregion

            #region 写入配置文件 28%
            // The watch is started before the capability check, so when the config push is skipped
            // no record is added for this step.
            wathch.Start();
            // Convert.ToBoolean interprets the cloud flag. The OEM config file is pushed only when
            // the flag is true, and a failed push returns false without a message from this
            // method.
            if (Convert.ToBoolean(tokenInfo.result.SupportFirmwareConfig))
            {
                if (!wiFiAuthorizeBll.PushConfig())
                {
                    record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                        Item = "写入OEM配置文件",
                        UsedTime = testtimestop(wathch, 2000, 6000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer")),
                        Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                    });
                    return false;
                }
                else
                {
                    record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                        Item = "写入OEM配置文件",
                        UsedTime = testtimestop(wathch, 2000, 6000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_ParameterFileTransfer")),
                        Result = Calrebex.Module.LogTool.Models.TestItemResult.success
                    });
                }
            }
            #endregion

            #region keycheck
            wathch.Start();
            // The key check needs three earlier results together: the test-mode response, the
            // configuration read and the MAC/MUID response. It cannot move above any of those
            // steps.
            if (!wiFiAuthorizeBll.KeyCheck(wifiAuthorizeParam.EnterTestModeRsp, reqAndRsp, wifiAuthorizeParam.GetMacAndMuidRsp))
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "key校验",
                    UsedTime = testtimestop(wathch, 1000, 2000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_CloudKeyCheck")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                });
                return false;
            }
            else
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "key校验",
                    UsedTime = testtimestop(wathch, 1000, 2000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_CloudKeyCheck")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.success
                });
            }
            #endregion

            #region 控制12345等固件指纹匹配 60% 为了和百分比统一，保留 28%-58%的百分比范围商户使用，需要预留版本等获取的步骤
            var FirmwareFingerTest = new GetMasterFirmwareFingerRsp();
            wathch.Start();
            // The fingerprint is read into FirmwareFingerTest by ref. The record's Data joins the
            // master firmware name and version, and becomes an empty string when the response is
            // null.
            if (!wiFiAuthorizeBll.FirmwareFingerprint(ref FirmwareFingerTest, true))
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "获取固件指纹",
                    UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.fail,
                    Data = FirmwareFingerTest?.MasterFirmwareName + FirmwareFingerTest?.MasterFirmwareVer
                });
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintMatchingFailed"), -1, Style.BackgroundColor.RedColor);
                return false;
            }          
            else
            {
                record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                    Item = "获取固件指纹",
                    UsedTime = testtimestop(wathch, 1000, 3000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_GetFirmwareFingerprint")),
                    Result = Calrebex.Module.LogTool.Models.TestItemResult.success,
                    Data = FirmwareFingerTest?.MasterFirmwareName + FirmwareFingerTest?.MasterFirmwareVer
                });
                setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_FirmwareFingerprintFatchSuccessful"), 0.2, Style.BackgroundColor.DarkOrangeColor);
                // GPIO and RF testing runs only after a successful fingerprint read. It receives
                // 0.30 and the test-mode response, and a false result ends authorization.
                if (!GPIOandRF(0.30, wifiAuthorizeParam.EnterTestModeRsp))
                {
                    return false;
                }

                #region RSSI 测试
                //是否先执行WiFi RSSI 测试流程
                if (_setModel.WiFiType_BleRSSI && tokenInfo.ShowOrderMsg)
                {
                    wathch.Start();
                    // Without a configured test name, the literal "none" is sent as the SSID.
                    BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq()
                    {
                        Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName
                    };
                    BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();

                    if (!wiFiAuthorizeBll.BleTest(bleFunctionTestReq, ref bleFunctionTestRsp, _setModel.WiFiType_BleRSSIMinValue))
                    {
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "WBle信号强度",
                            UsedTime = testtimestop(wathch, 1000, 6000, "Ble " + EvriVan.Help.Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                        });
                        // Both outcomes store pass or fail and the threshold in
                        // testResult.Rssi_WBle. The measured value is stored only when the
                        // response carries a non-empty Rssi string.
                        testResult.Rssi_WBle.success = false;
                        testResult.Rssi_WBle.MinValue = _setModel.WiFiType_BleRSSIMinValue;
                        if (!string.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                        {
                            // int.Parse throws on a non-numeric Rssi, which would escape this
                            // method instead of returning false.
                            testResult.Rssi_WBle.Value = int.Parse(bleFunctionTestRsp?.Rssi);
                            // Last() is the record added just above, so the raw RSSI string
                            // becomes that record's Data.
                            record.ItemRecords.Last().Data = bleFunctionTestRsp?.Rssi;
                        }
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_11005") + $"  {bleFunctionTestReq.Ssid}", -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "WBle信号强度",
                            UsedTime = testtimestop(wathch, 1000, 6000, "Ble " + EvriVan.Help.Function.GetThemeDictionarytostring("Lang_RssiTest")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.success
                        });
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_01005"), 0.4, Style.BackgroundColor.DarkOrangeColor);
                        testResult.Rssi_WBle.success = true;
                        testResult.Rssi_WBle.MinValue = _setModel.WiFiType_BleRSSIMinValue;
                        if (!string.IsNullOrEmpty(bleFunctionTestRsp?.Rssi))
                        {
                            testResult.Rssi_WBle.Value = int.Parse(bleFunctionTestRsp.Rssi);
                            record.ItemRecords.Last().Data = bleFunctionTestRsp?.Rssi;
                        }
                    }

                }
                else if (!tokenInfo.ShowOrderMsg && !string.IsNullOrEmpty(_setModel.BleRssiTestName) && _setModel != null && _setModel.RssiTest)
                {
                    // The second RSSI path covers runs without ShowOrderMsg when RssiTest is on
                    // and a test name is set. It adds no TestItemRecord and does not touch
                    // testResult.
                    BleFunctionTestReq bleFunctionTestReq = new BleFunctionTestReq()
                    {
                        Ssid = string.IsNullOrEmpty(_setModel.BleRssiTestName) ? "none" : _setModel.BleRssiTestName
                    };
                    BleFunctionTestRsp bleFunctionTestRsp = new BleFunctionTestRsp();
                    // This assignment writes -80 into the shared settings object, so the threshold
                    // stays at -80 for any later code that reads WiFiType_BleRSSIMinValue.
                    _setModel.WiFiType_BleRSSIMinValue = -80;
                    if (!wiFiAuthorizeBll.BleTest(bleFunctionTestReq, ref bleFunctionTestRsp, _setModel.WiFiType_BleRSSIMinValue))
                    {
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_11005") + $"  {bleFunctionTestReq.Ssid}", -1, Style.BackgroundColor.RedColor);
                        return false;
                    }
                    else
                    {
                        setContent(EvriVan.Help.Function.GetThemeDictionarytostring("Lang_01005"), 0.4, Style.BackgroundColor.DarkOrangeColor);
                    }
                }
                #endregion


                #region 第二次云端验证60% 58%
                // The final cloud validation decides the overall result. Its method name depends
                // on whether the token carries order information.
                wathch.Start();
                if (tokenInfo.ShowOrderMsg)
                {
                    // With order information, validation sends the chip id, the request id from
                    // the node reset response, the current station code and Sn, and it adds a
                    // record either way.
                    if (!wiFiAuthorizeBll.CloudCheckWithChipId(wifiAuthorizeParam.EnterTestModeRsp, reqAndRsp, wifiAuthorizeParam.GetMacAndMuidRsp, Sn, nodeResetModelRsp.result.requestId, CurStationInfo.Code, wifiAuthorizeParam.ChipId, "s.pt.dev.production.auth.validate"))
                    {
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "校验服务信息",
                            UsedTime = testtimestop(wathch, 1000, 2000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.fail
                        });
                        return false;
                    }
                    else
                    {
                        record.ItemRecords.Add(new Calrebex.Module.LogTool.Models.TestItemRecord {
                            Item = "校验服务信息",
                            UsedTime = testtimestop(wathch, 1000, 2000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation")),
                            Result = Calrebex.Module.LogTool.Models.TestItemResult.success
                        });
                    }
                }
                else
                {
                    // Without order information, the token-based validation uses Sn and the same
                    // three module responses. It is only timed and adds no record.
                    if (!wiFiAuthorizeBll.TokenCloudCheck(wifiAuthorizeParam.EnterTestModeRsp, reqAndRsp, wifiAuthorizeParam.GetMacAndMuidRsp, Sn, "s.pt.dev.production.token.auth.validate"))
                    {
                        testtimestop(wathch, 1000, 2000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                        return false;
                    }
                    else
                    {
                        testtimestop(wathch, 1000, 2000, EvriVan.Help.Function.GetThemeDictionarytostring("Lang_VerificationServiceInformation"));
                    }
                }
                #endregion

                // true is reached only after every mandatory step above has passed. A CPK failure
                // does not block it.
                return true;
            }
            #endregion
        }

        /// <summary>
        /// 重启模块
        /// </summary>
        /// <returns></returns>
        private bool ResetModule()
        {
            // flag stays false on both power-failure returns and is set to true only once the chip
            // reset has been issued.
            var flag = false;
            // The tooling board power cycle runs only when the CancelSecondTest setting is on.
            // Power-off and power-on each abort with a red message and an error log on failure.
            if (this._setModel.CancelSecondTest)
            {
                if (!ToolingBoardHelper.PowerOff(wiFiComServer))
                {
                    setContent("Tooling Board Power Off Fail", -1, Style.BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power Off Fail");
                    return flag;
                }
                // A 100 ms pause separates power-off from power-on.
                Thread.Sleep(100);
                if (!ToolingBoardHelper.PowerOn(wiFiComServer))
                {
                    setContent("Tooling Board Power On Fail", -1, Style.BackgroundColor.RedColor);
                    Log.Log.Logger.Error("Tooling Board Power On Fail");
                    return flag;
                }
            }
            // The chip model is lowercased before matching, so "ECR6600-TS2D" and "ecr6600-ts2d"
            // both take the ECR6600-specific reset.
            if (this.tokenInfo.result.ModuleModelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                Function.ResetECR6600Model(wiFiComServer);
            }
            else
            {
                Function.ResetModel(wiFiComServer);
            }
            // Nothing from the reset call is checked here, so the method reports success whenever
            // the power steps pass or are skipped.
            flag = true;
            return flag;
        }
    }
}
