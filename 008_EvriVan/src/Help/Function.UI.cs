/*
 * Gathers helpers the screens use for persistence, string encryption, license loading, device
 * discovery and notices. Reading config and licenses tolerates bad input by returning default or
 * empty values or skipping entries. The writers and DesEncrypt let exceptions reach the caller.
 * The reset helpers here reuse Pulse from the module partial. Notices are built on the application
 * dispatcher, so they can be raised from worker threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Serialization;
using Calrebex.Module;
using EvriVan.Help.LicenseVerification;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace EvriVan.Help
{
    /// <summary>
    /// 公共方法：界面用到的配置读写、加解密、串口连接、复位、提示
    /// </summary>
    public static partial class Function
    {
        /// <summary>
        /// 对象序列化为XML文本
        /// </summary>
        public static string XmlSerialize<T>(T obj)
        {
            using (StringWriter sw = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(sw, obj);
                return sw.ToString();
            }
        }

        /// <summary>
        /// 读XML配置文件；文件不存在或格式错误返回default
        /// </summary>
        public static T ReadConfig<T>(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return default(T);
                }
                using (StreamReader sr = new StreamReader(path))
                {
                    // A file whose content does not deserialize as T throws. The catch logs it and
                    // returns default(T), the same result as a missing file.
                    return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                Log.Log.SetInfo("ReadConfig " + path + "：" + ex.Message);
                return default(T);
            }
        }

        /// <summary>
        /// 对象写为JSON文件
        /// </summary>
        public static void ModelToJson<T>(string path, T model)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(model, Formatting.Indented));
        }

        /// <summary>
        /// DES加密（key取前8字节作密钥与向量），返回Base64
        /// </summary>
        public static string DesEncrypt(string text, string key)
        {
            using (DES des = DES.Create())
            {
                // The key is padded with spaces or cut to 8 characters, then UTF-8 encoded, and
                // the same bytes serve as key and IV. For example, "abc" becomes "abc     ".
                // DesDecrypt derives its bytes the same way, so both sides agree.
                byte[] k = Encoding.UTF8.GetBytes(key.PadRight(8).Substring(0, 8));
                // Uses DES's default mode and padding (CBC, PKCS7), then Base64-encodes the
                // result.
                return Convert.ToBase64String(des.CreateEncryptor(k, k).TransformFinalBlock(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text)));
            }
        }

        /// <summary>
        /// DES解密（DesEncrypt的逆）；密文无效返回空串
        /// </summary>
        public static string DesDecrypt(string text, string key)
        {
            try
            {
                using (DES des = DES.Create())
                {
                    byte[] k = Encoding.UTF8.GetBytes(key.PadRight(8).Substring(0, 8));
                    byte[] data = Convert.FromBase64String(text);
                    // Any Base64, padding or key error ends in the catch and yields an empty
                    // string, so a wrong key looks the same as empty plaintext.
                    return Encoding.UTF8.GetString(des.CreateDecryptor(k, k).TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 已导入且有效（能解开、未过期）的License；口令与导入时相同
        /// </summary>
        public static List<LicenseInfo> GetLicenseList()
        {
            List<LicenseInfo> list = new List<LicenseInfo>();
            if (!Directory.Exists(FilePathHelp.LicenseFilePath()))
            {
                return list;
            }
            foreach (string file in Directory.GetFiles(FilePathHelp.LicenseFilePath()))
            {
                // A file is skipped without error when verification returns null or its Expire is
                // earlier than now. All other files are returned.
                LicenseInfo info = new LicenseVerificationInfo().Verification(File.ReadAllText(file), "YOUR_LICENSE_PASSWORD");
                if (info != null && info.Expire >= DateTime.Now)
                {
                    list.Add(info);
                }
            }
            return list;
        }

        /// <summary>
        /// 建串口通讯服务（未打开，调用方Start）
        /// </summary>
        public static T ComConnect<T>(string portName, int baudRate) where T : class, ICommunicationServer, new()
        {
            // Only the port name and baud rate are set; the other ComPortParas settings keep their
            // defaults.
            return new CommunicationServerBuilder().UseSerialPort(new Calrebex.Model.ComPortParas { PortName = portName, BaudRate = baudRate }).Build<T>();
        }

        /// <summary>
        /// 列出已接入的JLink序列号（USB设备 VID_1366 下的实例名，去掉前导0）
        /// </summary>
        public static void JLinkGetSN(ref List<string> list)
        {
            // Enum\USB also keeps entries for devices seen earlier, so the result comes from the
            // registry record, not a live device query. A missing key leaves the list unchanged.
            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
            {
                if (usb == null)
                {
                    return;
                }
                foreach (string dev in usb.GetSubKeyNames().Where(n => n.StartsWith("VID_1366", StringComparison.OrdinalIgnoreCase)))
                {
                    using (RegistryKey key = usb.OpenSubKey(dev))
                    {
                        // Instance names containing '&' are system-generated IDs, not serial
                        // numbers, and are skipped. For example, "000123456789" is kept as
                        // "123456789".
                        foreach (string sn in key.GetSubKeyNames().Where(n => !n.Contains("&")))
                        {
                            string s = sn.TrimStart('0');
                            // The caller's list may already hold entries, and the same serial can
                            // appear under several vendor keys; Contains keeps each one once.
                            if (!list.Contains(s))
                            {
                                list.Add(s);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 十六进制字符串转字节数组（"3301.."）
        /// </summary>
        public static byte[] HexStringToBytes(string hex)
        {
            // Only spaces are removed. An odd-length string drops its last digit: "3A 0" becomes
            // "3A0" and gives one byte, 0x3A. A non-hex pair throws FormatException.
            hex = hex.Replace(" ", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// BK7231N复位进RF测试：拉低复位100ms后放开，CEN(PinPD)保持高
        /// </summary>
        public static void ResetModelhighBK7231N<T>(T server) where T : class, ICommunicationServer
        {
            // Same pulse as ResetModel2: PinPD high, Reset held for 100 ms.
            Pulse(server, true, 100);
        }

        /// <summary>
        /// Beken仪器下的BK7231N复位：同上，放开后再等模组起来(500ms)交给仪器
        /// </summary>
        public static void ResetModelhighBK7231NWithBeken<T>(T server) where T : class, ICommunicationServer
        {
            ResetModelhighBK7231N(server);
            // The extra 500 ms after release makes the call block for about 610 ms in total.
            Thread.Sleep(500);
        }

        /// <summary>
        /// 提示框，seconds秒后自动关闭
        /// </summary>
        public static void BroadcastNoticeError(string msg, string title, double seconds, Panuon.UI.Silver.MessageBoxIcon icon = Panuon.UI.Silver.MessageBoxIcon.Error)
        {
            // BeginInvoke queues the work and returns at once. When there is no current
            // Application, nothing is shown.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The icon appears only as its name in the title text. The height follows the
                // wrapped message.
                Window notice = new Window
                {
                    Title = title + " (" + icon + ")",
                    Content = new TextBlock { Text = msg, Margin = new Thickness(16), TextWrapping = TextWrapping.Wrap },
                    Width = 360,
                    SizeToContent = SizeToContent.Height,
                    Topmost = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
                // The timer ticks on the dispatcher, so Close runs on the UI thread. Stopping it
                // first makes the tick act only once.
                timer.Tick += (s, e) => { timer.Stop(); notice.Close(); };
                notice.Show();
                timer.Start();
            }));
        }
    }
}
