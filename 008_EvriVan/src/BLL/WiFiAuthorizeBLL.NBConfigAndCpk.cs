/*
 * Drives a module over wiFiComServer to write authorization config, take the NB part out of AT
 * mode and write config partitions, and reads frequency-offset CPK results from log files on disk.
 * Each device step records its outcome in logInfo. On failure it also sets errorMsgInfo.Msg and
 * ErrorCode, with one code for no reply (call returned false) and another for a refused reply.
 * CpkStatistics reads the chip name from tokenInfo, which IsLoadTokenInfoDatabase assigns, so that
 * value has to be loaded before CPK files can be located.
 */
using EvriVan.Model;
using EvriVan.Log;
using EvriVan.Help;
using System;
using System.Collections.Generic;
using System.IO;
using Calrebex.Module.ProtocolServer.WiFiCom;
using System.IO.Ports;
using EvriVan.Model.Enum;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvriVan.BLL
{
    public partial class WiFiAuthorizeBLL
    {
        //路径
        private static readonly string _workDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Stores the token info whose result.ModuleModelChip later selects the CPK log folder.
        /// </summary>
        private void IsLoadTokenInfoDatabase(TokenInfoModel msg)
        {
            this.tokenInfo = msg;
        }

        /// <summary>
        /// Builds the request as an ExpandoObject so pskKey exists as a member only when the module
        /// reports IsPskkey; otherwise the request carries just authkey, uuid, imei and psk.
        /// </summary>
        public bool SetConfig2(EnterTestModeRsp enterTestModeRsp, AuthModelRsp rspParas, ProductionInfoDetailRsp ProductionInfo)
        {
            dynamic setConfitReq = new System.Dynamic.ExpandoObject();
            setConfitReq.authkey = rspParas.result.accessKey;
            setConfitReq.uuid = rspParas.result.uuid;
            setConfitReq.imei = ProductionInfo.Result.attributes.IMEI;
            setConfitReq.psk = ProductionInfo.Result.attributes.PSK;




            if (enterTestModeRsp.IsPskkey == true)
            {
                setConfitReq.pskKey = rspParas.result.pskKey;
            }

            // A false return is treated as a timeout (110102); a reply whose Ret is false is
            // treated as a write failure (110101).
            if (wiFiComServer.SetConfigInfo(setConfitReq, out BaseRsp baseRsp, 50, 60))
            {
                if (baseRsp.Ret == true)
                {
                    logInfo.Message = "写入配置信息成功";
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110101"); //--模块写入配置信息失败
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110101";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110102"); //--模块写入配置信息超时
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110102";
                return false;
            }
        }

        /// <summary>
        /// Sends the "ATOFF" bool test; a null response or Ret false counts as failure (110542),
        /// while a false call result counts as timeout (110541).
        /// </summary>
        public bool NB_ATSwitch()
        {
            BaseRsp boolTestRsp = new BaseRsp();
            if (wiFiComServer.BoolTest(new Calrebex.Module.ProtocolServer.WiFiCom.BoolTestReq()
            {
                TestItem = "ATOFF"
            }, out boolTestRsp, 50, 60))
            {
                if (boolTestRsp != null && boolTestRsp.Ret == true)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_01054"); //--模块NB退出AT模式成功
                    logInfo.Result = true;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    return true;
                }
                else
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110542"); //--模块NB退出AT模式失败
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110542";
                    return false;
                }
            }
            else
            {
                logInfo.Message = Function.GetThemeDictionarytostring("Lang_110541"); //--模块NB退出AT模式超时
                logInfo.Result = false;
                Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                errorMsgInfo.Msg = logInfo.Message;
                ErrorCode = "110541";
                return false;
            }
        }
        /// <summary>
        /// Finds the newest CPK log for info under today's dated folder and fills model with the
        /// last test-data line seen before the first range line. Yesterday's folder is searched
        /// only when today's has no match and the clock is in the first 30 seconds after midnight.
        /// Example: at 00:00:20 with today's folder empty it looks in yesterday's folder; at
        /// 00:00:31 it returns NoExist.
        /// </summary>
        public bool CpkStatistics(string info, ref CpkDataModel model)
        {
            DateTime today = DateTime.Now;
            string startTm = "00:00:00";
            string endTm = "00:00:30";
            // DateTime.Parse of a bare time yields today's date at that time, so TimeOfDay gives
            // 00:00:00 and 00:00:30 for the window check.
            TimeSpan startTs = DateTime.Parse(startTm).TimeOfDay;
            TimeSpan endTs = DateTime.Parse(endTm).TimeOfDay;
            TimeSpan todayDt = today.TimeOfDay;


            // Folder name is the upper-cased chip plus a suffix, e.g. chip "abc" gives
            // "ABC_fulian_link".
            var chip = tokenInfo.result.ModuleModelChip.ToUpper() + "_fulian_link";
            var fileInfos = new List<FileInfo>();
            try
            {
                // FindCpkFile returns false only when the dated folder is missing, so an existing
                // but empty folder reaches the Count check instead.
                if (FindCpkFile(info, chip, today.Date.ToString("yyyy-MM-dd"), ref fileInfos))
                {
                    if (fileInfos.Count() == 0)
                    {
                        //凌晨零点起30秒内搜索昨天文件夹
                        if (todayDt >= startTs && todayDt <= endTs)
                        {
                            if (FindCpkFile(info, chip, today.AddDays(-1).Date.ToString("yyyy-MM-dd"), ref fileInfos))
                            {
                                if (fileInfos.Count() == 0)
                                {
                                    model.ReadResult = ReadDataResult.NoExist;
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            model.ReadResult = ReadDataResult.NoExist;
                            return false;
                        }
                    }
                }
                else
                {
                    model.ReadResult = ReadDataResult.NoExist;
                    return false;
                }

                // Uses the file with the latest creation time; ReadLines streams lazily, so the
                // break below stops reading the rest of the file.
                var lines = File.ReadLines(fileInfos.OrderBy(x => x.CreationTime).LastOrDefault().FullName);
                // Matches four integers, each preceded by a space and followed by a comma, e.g. "
                // 12, -3, 4, 5," which after trimming becomes "12, -3, 4, 5,".
                Regex TestDataRegex = new Regex(@"( -?[0-9]\d*,){4}"); // 获取文本中的 "数值,数值,数值,数值"
                // Each side of the range needs at least two digits, e.g. "-20~20"; a line with
                // single-digit bounds fails both this and the detection pattern below.
                Regex NormalRegex = new Regex(@"(-?[0-9]\d)~(-?[0-9]\d)"); // 获取文本中的 "数值~数值"

                // Every matching test-data line overwrites TestResult, so the value kept is the
                // last one before the first range line.
                foreach (var line in lines)
                {
                    //匹配字符开头的字符串
                    if (Regex.IsMatch(line, @"^FREQ_OFFSET,( -?[0-9]\d*,){4}"))
                    {
                        string TestData = TestDataRegex.Match(line).ToString();
                        model.TestResult = TestData.Trim(' ').Replace("FREQ_OFFSET,", ""); // Trim(' ')去掉左右的空格，Replace("FREQ_OFFSET,", "")去掉前面
                    }
                    else if (Regex.IsMatch(line, @"FREQ_OFFSET \t(-?[0-9]\d)~(-?[0-9]\d)"))
                    {
                        string NormalStr = NormalRegex.Match(line).ToString();
                        model.NomalRange = NormalStr.Trim(' ').Replace("FREQ_OFFSET", ""); // Trim(' ')去掉左右的空格，Replace("FREQ_OFFSET", "")去掉前面
                        // The range line ends the scan; test-data lines after it are ignored.
                        break;
                    }
                }
                // NoData is set only when both values are empty; finding just one of them still
                // counts as Success.
                if (string.IsNullOrEmpty(model.TestResult) && string.IsNullOrEmpty(model.NomalRange))
                {
                    model.ReadResult = ReadDataResult.NoData;
                    return false;
                }

                model.ReadResult = ReadDataResult.Success;
                return true;

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }

        }

        /// <summary>
        /// Appends, without clearing, every top-level "fulian_link_&lt;info&gt;*.txt" in
        /// &lt;workDir&gt;\tools\efrxx\logs\&lt;chip&gt;\&lt;date&gt; to fileInfos; returns true
        /// even when nothing matches.
        /// </summary>
        private bool FindCpkFile(string info, string chip, string date, ref List<FileInfo> fileInfos)
        {
            var cpkDir = Path.Combine(_workDir, @"tools\efrxx\logs\" + chip + @"\" + date);
            if (Directory.Exists(cpkDir) == false)
            {
                return false;
            }

            var dir = new DirectoryInfo(cpkDir);
            foreach (var file in dir.GetFiles("fulian_link_" + info + "*.txt", SearchOption.TopDirectoryOnly))
            {
                fileInfos.Add(file);
            }
            return true;
        }

        /// <summary>
        /// Values longer than MAX_PARTITION_PACKAGE_SIZE go through a start, data and finish
        /// sequence; shorter ones go in a single write. The enum name is the partition key in every
        /// request, and the first failing step stops the write with its own error code.
        /// </summary>
        public bool WriteConfigPartition(WriteCertificateKeyEnum writeType, string value, int CRC32)
        {
            BaseRsp setPartitionRsp = new BaseRsp();
            //如果超过单包最大长度，就分段写入
            if (value.Length > MAX_PARTITION_PACKAGE_SIZE)
            {
                GeneralConfigPartitionStartReq startReq = new GeneralConfigPartitionStartReq();
                startReq.key = writeType.ToString();
                // Start announces the total length so the module knows how many characters the
                // data packets that follow will cover.
                startReq.size = value.Length;
                if (!this.wiFiComServer.GeneralConfigWritePartitionStart(startReq, out setPartitionRsp, 5, 300))
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110531"); //-通知模块分段写入开始超时
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110531";
                    return false;
                }
                else if (setPartitionRsp == null || setPartitionRsp?.Ret == false)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110532"); //-通知模块分段写入开始失败
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110532";
                    return false;
                }

                //循环指定发送多个数据包
                for (int i = 0; i < value.Length;)
                {
                    GeneralConfigPartitionDataReq dataReq = new GeneralConfigPartitionDataReq();
                    // If the limit were 200 and value had 450 characters, packets would go at
                    // offsets 0, 200 and 400 with sizes 200, 200 and 50.
                    int size = Math.Min(value.Length - i, MAX_PARTITION_PACKAGE_SIZE);
                    dataReq.key = writeType.ToString();
                    dataReq.value = value.Substring(i, size);
                    dataReq.offset = i;

                    if (!this.wiFiComServer.GeneralConfigWritePartitionData(dataReq, out setPartitionRsp, 5, 300))
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110533"); //-通知模块分段写入数据超时
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110533";
                        return false;
                    }
                    else if (setPartitionRsp == null || setPartitionRsp?.Ret == false)
                    {
                        logInfo.Message = Function.GetThemeDictionarytostring("Lang_110534"); //-通知模块分段写入数据失败
                        logInfo.Result = false;
                        Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                        errorMsgInfo.Msg = logInfo.Message;
                        ErrorCode = "110534";
                        return false;
                    }
                    // Advancing by the actual chunk size makes the final short chunk end exactly
                    // at value.Length.
                    i += size;
                }

                GeneralConfigPartitionFinishReq finishReq = new GeneralConfigPartitionFinishReq();
                finishReq.key = writeType.ToString();
                // The checksum comes from the caller and is not computed here; the finish step
                // gets a longer retry setting than the data packets.
                finishReq.crc32 = CRC32;
                if (!this.wiFiComServer.GeneralConfigWritePartitionFinish(finishReq, out setPartitionRsp, 50, 300))
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110535"); //-通知模块分段写入结束超时
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110535";
                    return false;
                }
                else if (setPartitionRsp == null || setPartitionRsp?.Ret == false)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110536"); //-通知模块分段写入结束失败
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110536";
                    return false;
                }
            }
            else
            {
                // The single-write path uses its own response type, whose success flag is the
                // lowercase ret.
                GeneralConfigWriteOnceRsp writeRsp = new GeneralConfigWriteOnceRsp();
                GeneralConfigWriteOnceReq onceReq = new GeneralConfigWriteOnceReq();
                onceReq.key = writeType.ToString();
                onceReq.value = value;
                if (!this.wiFiComServer.GeneralConfigWriteOnce(onceReq, out writeRsp, 5, 300))
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110537"); //-通知模块写入数据超时
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110537";
                    return false;
                }
                else if (writeRsp == null || writeRsp?.ret == false)
                {
                    logInfo.Message = Function.GetThemeDictionarytostring("Lang_110538"); //-通知模块写入数据失败
                    logInfo.Result = false;
                    Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
                    errorMsgInfo.Msg = logInfo.Message;
                    ErrorCode = "110538";
                    return false;
                }
            }

            // Both the chunked and the single-write paths reach this shared success log only when
            // every step succeeded.
            logInfo.Message = Function.GetThemeDictionarytostring("Lang_01053"); //-授权信息写入成功
            logInfo.Result = true;
            Log.Log.SetInfo<LogBurnAuthorizeInfo>(logInfo);
            return true;
        }

    }
}
