// Stand-in for a WiFi-protocol module (a device): the WiFi family (plain WiFi firmware, Android and
// Linux boards) as the production-test commands reach it. It keeps what is written (MAC, SN, config,
// general config area, secure-chip session) and reads it back; a reset leaves test mode.
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs.Modules
{
    public enum WiFiFamily { WiFi, Android, Linux }

    public class WiFiModule : ModuleStandIn
    {
        public WiFiFamily Family { get; set; } = WiFiFamily.WiFi;
        /// <summary>WiFi protocol version reported in the test-mode reply (WiFi family).</summary>
        public byte ProtocolVersion { get; set; } = 3;
        public bool HasEncryptChip { get; set; }
        public bool NeedsDualAuthKeys { get; set; }
        public bool NeedsPskKey { get; set; }
        public string Mac { get; set; } = "A1B2C3D4E5F6";
        public string Muid { get; set; } = "";
        public string Sn { get; set; } = "";
        /// <summary>Secure-chip session: 0 idle, 1 application selected, 2 initialised, 3 authenticated.</summary>
        public int ChipState { get; private set; }
        string randomA;

        public WiFiModule() : base(new byte[] { 0x55, 0xaa }) { }

        protected override byte[] Answer(byte cmd, byte[] data)
        {
            switch (cmd)
            {
                case 0x00:
                    InTestMode = true;
                    ChipState = 0;
                    if (Family == WiFiFamily.Android)
                        return Bytes(new { deviceType = "android" });
                    if (Family == WiFiFamily.Linux)
                        return Bytes(new { deviceType = "linux", isNeedWritePskkey = NeedsPskKey });
                    byte flags = (byte)((HasEncryptChip ? 1 : 0) | (NeedsDualAuthKeys ? 2 : 0) | (NeedsPskKey ? 4 : 0));
                    return flags == 0 ? new[] { ProtocolVersion } : new[] { ProtocolVersion, flags };
                case 0x09:
                    return Bytes(new { ret = true, mac = Family == WiFiFamily.Android ? Colons(Mac) : Mac, muid = Muid });
                case 0x06:
                    return Bytes(new { mac = Mac });
                case 0x01:
                case 0x05:
                    if (!FlashFaulty) Mac = (string)Json(data)["mac"];
                    return Bytes(new { ret = true });
                case 0x07:
                case 0x03:
                    return SetConfig(data);
                case 0x08:
                case 0x04:
                    return Encoding.UTF8.GetBytes(Config.ToString());
                case 0x0A:
                    InTestMode = false;
                    ChipState = 0;
                    return Family == WiFiFamily.WiFi ? new byte[] { 0x00 } : Bytes(new { data = new { success = true } });
                case 0xF0:
                    return Extended(data);
                case 21:
                    ChipState = HasEncryptChip ? 1 : 0;
                    return Bytes(new { ret = HasEncryptChip });
                case 22:
                    if (ChipState < 1) return Bytes(new { ret = false });
                    ChipState = 2;
                    randomA = System.Guid.NewGuid().ToString("N").Substring(0, 16);
                    return Bytes(new { selChipID = "CHIP" + Mac, randomA, authCode1 = "AC1" + randomA });
                case 23:
                    {
                        JObject req = Json(data);
                        bool ok = ChipState == 2 && !string.IsNullOrEmpty((string)req["randomB"]) && !string.IsNullOrEmpty((string)req["authCode2"]);
                        ChipState = ok ? 3 : 0;
                        return Bytes(new { ret = ok });
                    }
                case 28:
                    return GeneralConfig(data);
            }
            return null;
        }

        /// <summary>Command F0: protocol type(1) | sub-command(2) | data; the reply repeats the first three bytes.</summary>
        byte[] Extended(byte[] data)
        {
            byte[] body = null;
            if (data[1] == 0x00 && data[2] == 0x0F)
            {
                if (!FlashFaulty) Sn = (string)JObject.Parse(Encoding.UTF8.GetString(data, 3, data.Length - 3))["sn"];
                body = Bytes(new { ret = true });
            }
            else if (data[1] == 0x00 && data[2] == 0x10)
            {
                body = Bytes(new { sn = Sn });
            }
            if (body == null) return null;
            byte[] reply = new byte[3 + body.Length];
            System.Array.Copy(data, reply, 3);
            System.Array.Copy(body, 0, reply, 3, body.Length);
            return reply;
        }

        static string Colons(string mac)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mac.Length; i += 2)
                sb.Append(i == 0 ? "" : ":").Append(mac, i, System.Math.Min(2, mac.Length - i));
            return sb.ToString();
        }
    }
}
