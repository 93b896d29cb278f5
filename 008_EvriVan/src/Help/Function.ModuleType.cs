/*
 * Drives module reset lines through serial control signals, and adds small JSON helpers plus a
 * per-channel record used to detect stacked boards. Every reset variant goes through Pulse, which
 * sets PinPD, waits 10 ms, then holds Reset high for a set time. The variants differ only in the
 * PinPD level and that hold time. The stacked-board checks compare the current module with the
 * last JSON record saved for the channel id, so a check has nothing to compare against until a
 * save has run for that id.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Calrebex.Module;
using EvriVan.Model;
using Newtonsoft.Json;

namespace EvriVan.Help
{
    /// <summary>
    /// 模组流程用到的公共方法：复位（串口信号：Reset接RTS，PinPD接DTR）、对象克隆与JSON、叠板记录
    /// </summary>
    public static partial class Function
    {
        #region 复位

        /// <summary>
        /// 复位模组：PinPD拉低，Reset拉高100ms后放开。出错只记日志
        /// </summary>
        public static void ResetModel<T>(T obj) where T : class, ICommunicationServer
        {
            Pulse(obj, false, 100);
        }

        /// <summary>
        /// 复位模组并保持PinPD为高（正常启动），供下载工具接管串口前使用
        /// </summary>
        public static void ResetModel2<T>(T obj) where T : class, ICommunicationServer
        {
            Pulse(obj, true, 100);
        }

        /// <summary>
        /// ECR6600复位：Reset保持500ms
        /// </summary>
        public static void ResetECR6600Model<T>(T obj) where T : class, ICommunicationServer
        {
            Pulse(obj, false, 500);
        }

        /// <summary>
        /// BK7231N/TR6260烧录前复位：PinPD为高，Reset 50ms，烧录工具在模组启动时握手
        /// </summary>
        public static void ResetModelBK7231NBurn<T>(T obj) where T : class, ICommunicationServer
        {
            // PinPD high with a short 50 ms pulse: the same as ResetModel2 but half the hold time.
            Pulse(obj, true, 50);
        }

        /// <summary>
        /// Same as ResetModel except that Reset is held for 200 ms; ResetModelPHY6222 below is
        /// identical.
        /// </summary>
        public static void ResetModelZigbee<T>(T obj) where T : class, ICommunicationServer
        {
            Pulse(obj, false, 200);
        }

        public static void ResetModelPHY6222<T>(T obj) where T : class, ICommunicationServer
        {
            Pulse(obj, false, 200);
        }

        /// <summary>
        /// Identical to ResetModel2 and ResetModelhighBK7231N: PinPD high, Reset held for 100 ms.
        /// </summary>
        public static void ResetModel_rtl8762c<T>(T obj) where T : class, ICommunicationServer
        {
            Pulse(obj, true, 100);
        }

        /// <summary>
        /// PHY6222 GPIO测试：把PinPD（DTR）拉高再放低，模组测量对应引脚的电平变化
        /// </summary>
        public static void GPIOPHY6222<T>(T obj) where T : class, ICommunicationServer
        {
            try
            {
                // Any failure, including looking up the signal extension, is only logged, and
                // PinPD may then be left high.
                IComPortSignal signal = obj.GetConnectExtensions<IComPortSignal>();
                signal.SetSignal(SignalType.PinPD, true);
                Thread.Sleep(100);
                signal.SetSignal(SignalType.PinPD, false);
            }
            catch (Exception e)
            {
                Log.Log.SetInfo($"GPIOPHY6222：{e.Message}");
            }
        }

        /// <summary>
        /// PinPD is set first and given 10 ms before Reset is pulsed, so its level is already
        /// stable during the pulse. The call blocks for about 10 + resetTime ms, for example 510 ms
        /// for the 500 ms variant.
        /// </summary>
        private static void Pulse<T>(T obj, bool pinPD, int resetTime) where T : class, ICommunicationServer
        {
            try
            {
                IComPortSignal signal = obj.GetConnectExtensions<IComPortSignal>();
                signal.SetSignal(SignalType.PinPD, pinPD);
                Thread.Sleep(10);
                signal.SetSignal(SignalType.Reset, true);
                Thread.Sleep(resetTime);
                signal.SetSignal(SignalType.Reset, false);
            }
            catch (Exception e)
            {
                Log.Log.SetInfo($"ResetModel：{e.Message}");
            }
        }

        #endregion

        /// <summary>
        /// 取一行工具输出中的百分数（如 "Writing at 0x00010000... (50 %)" 得 50）；没有时为0
        /// </summary>
        public static int Get_num(string str)
        {
            // The first number followed by optional spaces and '%' wins. For example, "12 of 30
            // (40 %)" gives 40, and a null line is treated as empty.
            Match match = Regex.Match(str ?? "", @"(\d+)\s*%");
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        /// <summary>
        /// 深拷贝（经JSON）；也作扩展方法 x.Clone() 用
        /// </summary>
        public static T Clone<T>(this T obj)
        {
            // Copies by a JSON round-trip, so only the members Json.NET serializes survive in the
            // copy.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// 读JSON文件为对象；文件不存在或内容不对时为null
        /// </summary>
        public static T JsontoModel<T>(string path) where T : class
        {
            try
            {
                // Read and parse errors are logged and turned into null, the same as a missing
                // file, so callers cannot tell these cases apart.
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception e)
            {
                Log.Log.SetInfo($"JsontoModel：{e.Message}");
                return null;
            }
        }

        #region 叠板记录（每个通道一份：最后在该通道授权的模组）

        /// <summary>
        /// 授权成功后记下本通道的SN与MAC
        /// </summary>
        public static void SaveStackedBoardInfo(string id, string sn, string mac)
        {
            // The time is stored as local-time text. Each save overwrites the file, so only the
            // last module per channel is kept.
            WriteStackedBoard(id, new StackedBoard { time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SN = sn, mac = mac });
        }

        public static void SaveStackedBoardInfo_Token(string id, string mac)
        {
            // The "_Token" suffix keeps token-mode records in a separate file from the SN record
            // of the same channel.
            WriteStackedBoard(id + "_Token", new StackedBoard_Token { time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), mac = mac });
        }

        /// <summary>
        /// 本通道记录的模组与当前模组比对：同一MAC却是另一个SN，或同一SN却是另一个MAC，即有叠板风险（返回false）。
        /// 没有记录或没有MAC时通过。msg为记录内容
        /// </summary>
        public static bool CheckStackedBoardInfo(string id, string sn, string mac, ref string msg)
        {
            StackedBoard saved = JsontoModel<StackedBoard>(StackedBoardFile(id));
            // With no record or an empty MAC the check passes and msg is left unchanged.
            if (saved == null || string.IsNullOrEmpty(mac))
            {
                return true;
            }
            msg = $"{id} {saved.time} SN:{saved.SN} MAC:{saved.mac}";
            bool sameMac = string.Equals(saved.mac, mac, StringComparison.OrdinalIgnoreCase);
            // Fails exactly when one of MAC and SN matches but not the other. For example, saved
            // SN A with MAC X against current SN B with MAC X gives sameMac true and an SN
            // mismatch, so false. Both matching or both different passes.
            return sameMac == (saved.SN == sn);
        }

        /// <summary>
        /// token模式没有SN：本通道记录的MAC又出现即有叠板风险（返回false）
        /// </summary>
        public static bool CheckStackedBoardInfo_Token(string id, string mac, ref string msg)
        {
            StackedBoard_Token saved = JsontoModel<StackedBoard_Token>(StackedBoardFile(id + "_Token"));
            if (saved == null || string.IsNullOrEmpty(mac))
            {
                return true;
            }
            msg = $"{id} {saved.time} MAC:{saved.mac}";
            // Any match with the saved MAC fails, even for the same module again, because there is
            // no SN to tell modules apart.
            return !string.Equals(saved.mac, mac, StringComparison.OrdinalIgnoreCase);
        }

        private static string StackedBoardFile(string id)
        {
            // One JSON file per id in a StackedBoard folder under the application base directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StackedBoard", id + ".json");
        }

        private static void WriteStackedBoard(string id, object record)
        {
            try
            {
                // The folder is created on each write. A failed write is only logged, so a later
                // check compares against an older record or none.
                Directory.CreateDirectory(Path.GetDirectoryName(StackedBoardFile(id)));
                File.WriteAllText(StackedBoardFile(id), JsonConvert.SerializeObject(record));
            }
            catch (Exception e)
            {
                Log.Log.SetInfo($"SaveStackedBoardInfo：{e.Message}");
            }
        }

        #endregion
    }
}
