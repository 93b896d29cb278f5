// Stand-in for the WiFi/NB and BLE modules (devices) as 008's production-test protocol reaches them
// (009 WiFiComServer / BleComServer, codes in Calrebex.Module.ProtocolServer.ModuleCommand): the commands
// beyond those WiFiModule and BleModule answer. The module keeps what is written (country codes, Ckey,
// key/value config, config file, FFS data, HomeKit data) and reads it back; GPIO groups, RSSI and the
// firmware fingerprint come from its settings. Files arrive in chunks and are kept only when the CRC32
// and length announced by the tool match what came in. A WiFi module also takes a serial upgrade of its
// image, switches to its RF production-test firmware and reports whether FFS and HomeKit data are kept.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs.Modules
{
    /// <summary>State and answers shared by the WiFi and BLE families.</summary>
    public class ProductionTest
    {
        public string FirmwareName { get; set; } = "calrebex_wifi_app";
        public string FirmwareVersion { get; set; } = "1.0.0";
        /// <summary>GPIO groups that fail the loop-back test.</summary>
        public HashSet<string> FaultyGpioGroups { get; } = new HashSet<string>();
        public int WifiRssi { get; set; } = -45;
        public int BleRssi { get; set; } = -50;
        public bool RfCalibrated { get; set; } = true;
        /// <summary>Switch tests (e.g. "usb") that fail.</summary>
        public HashSet<string> FailingItems { get; } = new HashSet<string>();
        public string Country { get; set; } = "";
        public byte[] CountryV2 { get; set; } = new byte[0];
        public string Ckey { get; set; }
        public Dictionary<string, string> KeyValues { get; } = new Dictionary<string, string>();
        public byte[] ConfigFile { get; private set; }
        public JObject Ffs { get; private set; }
        public JObject Homekit { get; private set; }

        readonly List<byte> incoming = new List<byte>();
        int announcedLength, announcedCrc, packages, announcedPackages;
        string target;

        public bool FlashFaulty { get; set; }

        static JObject Json(byte[] data, int offset = 0) => JObject.Parse(Encoding.UTF8.GetString(data, offset, data.Length - offset));
        static byte[] Bytes(JToken value) => Encoding.UTF8.GetBytes(value.ToString(Newtonsoft.Json.Formatting.None));
        static byte[] Ret(bool ok) => Bytes(new JObject { ["ret"] = ok });
        static int Crc(byte[] bytes) => (int)ModuleStandIn.Crc32(bytes);
        static int Crc(string text) => Crc(Encoding.UTF8.GetBytes(text ?? ""));

        void Begin(string to, int length, int crc, int count = 0)
        {
            incoming.Clear();
            target = to;
            announcedLength = length;
            announcedCrc = crc;
            announcedPackages = count;
            packages = 0;
        }

        bool Complete(bool checkLength)
        {
            byte[] data = incoming.ToArray();
            bool ok = target != null && (!checkLength || data.Length == announcedLength) && (announcedPackages == 0 || packages == announcedPackages) && Crc(data) == announcedCrc;
            if (ok && !FlashFaulty)
            {
                if (target == "config" || target == "9") ConfigFile = data;
                else if (target == "ffs") Ffs = Json(data);
                else if (target == "10") Homekit = Json(data);
            }
            target = null;
            return ok;
        }

        /// <summary>Answers a command both families share; null when it is not one of them.</summary>
        public byte[] Answer(byte cmd, byte[] data)
        {
            switch (cmd)
            {
                case 0x02:
                    if (data.Length == 1)
                        return Ret(FaultyGpioGroups.Count == 0);
                    {
                        var failed = Json(data)["G"].Select(g => (string)g).Where(FaultyGpioGroups.Contains).ToList();
                        return Bytes(new JObject { ["ret"] = failed.Count == 0, ["G"] = new JArray(failed) });
                    }
                case 0x30:
                    return Bytes(new JObject { ["ret"] = true, ["firmName"] = FirmwareName, ["firmVer"] = FirmwareVersion });
                case 0x31:
                    return Bytes(new JObject { ["ret"] = true, ["rssi"] = WifiRssi.ToString() });
                case 0x1B:
                    return Bytes(new JObject { ["ret"] = true, ["rssi"] = BleRssi.ToString() });
                case 0x32:
                    if (!FlashFaulty) Ckey = (string)Json(data)["ckey"];
                    return Ret(true);
                case 0x33:
                    return Bytes(new JObject { ["ret"] = Ckey != null, ["ckey"] = Ckey });
                case 0x34:
                    if (!FlashFaulty) Country = (string)Json(data)["country"];
                    return Ret(true);
                case 0x35:
                    return Bytes(new JObject { ["ret"] = true, ["country"] = Country });
                case 0x22:
                    if (!FlashFaulty) CountryV2 = data;
                    return Ret(data.Length > 0);
                case 0x36:
                    {
                        JObject req = Json(data);
                        string key = (string)req["key"];
                        if ((int)req["type"] == 0x04)
                            return Bytes(new JObject { ["ret"] = KeyValues.ContainsKey(key), ["value"] = KeyValues.GetValueOrDefault(key) });
                        if (!FlashFaulty) KeyValues[key] = (string)req["value"];
                        return Ret(true);
                    }
                case 0x37:
                    {
                        JObject req = Json(data);
                        Begin("config", (int)req["len"], (int)req["crc32"]);
                        return Ret(true);
                    }
                case 0x38:
                    incoming.AddRange(data);
                    return Ret(target == "config");
                case 0x39:
                    {
                        JObject req = Json(data);
                        return Ret((int)req["len"] == announcedLength && (int)req["crc32"] == announcedCrc && Complete(true));
                    }
                case 0x3A:
                    return Ret(RfCalibrated);
                case 0x3B:
                    if (!FlashFaulty) Homekit = Json(data);
                    return Ret(true);
                case 0x3C:
                    {
                        JObject rsp = Homekit == null ? new JObject() : (JObject)Homekit.DeepClone();
                        rsp["ret"] = Homekit != null;
                        rsp["Ver"] = "1";
                        return Bytes(rsp);
                    }
                case 0x3D:
                    return Ret(!FailingItems.Contains((string)Json(data)["testItem"]));
                case 0x44:
                    {
                        JObject req = Json(data);
                        Begin((string)req["cmd"], 0, (int)req["Crc32"], (int)req["PackageNum"]);
                        return Ret(true);
                    }
                case 0x45:
                    return Ret(Complete(false));
            }
            return null;
        }

        /// <summary>BLE data packets (command = the cmd announced by 0x44); a config file alone when no transfer is open.</summary>
        public byte[] Packet(byte cmd, byte[] data)
        {
            if (target == null && cmd == 0x09)
            {
                if (!FlashFaulty) ConfigFile = data;
                return Ret(true);
            }
            if (target != cmd.ToString("X") || data.Length < 2 || (data[0] << 8 | data[1]) != packages)
                return Ret(false);
            incoming.AddRange(data.Skip(2));
            packages++;
            return Ret(true);
        }

        /// <summary>Extended command F0, sub-commands 0C 04..07: FFS data written as one JSON in chunks.</summary>
        public byte[] Extended(byte[] data)
        {
            if (data.Length < 3 || data[1] != 0x0C)
                return null;
            byte[] body;
            switch (data[2])
            {
                case 0x04:
                    Begin("ffs", (int)Json(data, 3)["length"], 0);
                    body = Ret(true);
                    break;
                case 0x05:
                    incoming.AddRange(data.Skip(3));
                    body = Ret(target == "ffs" && incoming.Count <= announcedLength);
                    break;
                case 0x06:
                    announcedCrc = (int)Json(data, 3)["crc32"];
                    body = Ret(Complete(true));
                    break;
                case 0x07:
                    {
                        JObject f = Ffs ?? new JObject();
                        body = Bytes(new JObject
                        {
                            ["ret"] = Ffs != null,
                            ["KeyDataCRC32"] = Crc((string)f["KeyData"]),
                            ["CertDataCRC32"] = Crc((string)f["CertData"]),
                            ["PIDDataCRC32"] = Crc((string)f["PIDData"]),
                            ["PINDataCRC32"] = Crc((string)f["PINData"]),
                            ["DSNDataCRC32"] = Crc((string)f["DSNData"]),
                            ["DpssDataCRC32"] = Crc((string)f["DpssData"]),
                        });
                        break;
                    }
                default:
                    return null;
            }
            return data.Take(3).Concat(body).ToArray();
        }
    }

    /// <summary>A WiFi/NB module answering 008's production-test commands as well.</summary>
    public class WiFiProductionModule : WiFiModule
    {
        public ProductionTest Test { get; } = new ProductionTest();
        /// <summary>Test-mode flags bit4 and bit5.</summary>
        public bool NewGpio { get; set; }
        public bool CountryCodeV2 { get; set; }
        /// <summary>Packet size (KB) the module asks for when the upgrade starts; null leaves the tool's default.</summary>
        public int? UpgradePackSize { get; set; }
        /// <summary>Application image as last upgraded over serial (kept only when size and CRC32 match).</summary>
        public byte[] Image { get; private set; }
        /// <summary>True once switched to the RF production-test firmware.</summary>
        public bool RfFirmware { get; private set; }
        readonly List<byte> upgrade = new List<byte>();
        int upgradeSize = -1, upgradeCrc;

        protected override byte[] Answer(byte cmd, byte[] data)
        {
            Test.FlashFaulty = FlashFaulty;
            switch (cmd)
            {
                case 0x00:
                    {
                        byte[] rsp = base.Answer(cmd, data);
                        byte extra = (byte)((NewGpio ? 0x10 : 0) | (CountryCodeV2 ? 0x20 : 0));
                        if (Family != WiFiFamily.WiFi || extra == 0) return rsp;
                        return new[] { rsp[0], (byte)((rsp.Length > 1 ? rsp[1] : 0) | extra) };
                    }
                case 0x08:
                    {
                        JObject rsp = (JObject)Config.DeepClone();
                        rsp["ret"] = Config["auzkey"] != null || Config["authkey"] != null;
                        return Encoding.UTF8.GetBytes(rsp.ToString());
                    }
                case 0x23:
                    return Test.CountryV2;
                case 0xF0:
                    return Test.Extended(data) ?? base.Answer(cmd, data);
                // serial upgrade: parameters (size, CRC32), start, packets, end (checks what came in)
                case 0x0E:
                    {
                        JObject req = Json(data);
                        upgradeSize = (int)req["size"];
                        upgradeCrc = (int)req["crc32"];
                        upgrade.Clear();
                        return Encoding.UTF8.GetBytes(new JObject { ["ret"] = true }.ToString());
                    }
                case 0x0F:
                    return Encoding.UTF8.GetBytes(new JObject { ["ret"] = upgradeSize >= 0, ["packSize"] = UpgradePackSize }.ToString());
                case 0x10:
                    upgrade.AddRange(data);
                    return Encoding.UTF8.GetBytes(new JObject { ["ret"] = upgradeSize >= 0 && upgrade.Count <= upgradeSize }.ToString());
                case 0x11:
                    {
                        byte[] image = upgrade.ToArray();
                        bool ok = upgradeSize == image.Length && (int)Crc32(image) == upgradeCrc;
                        if (ok && !FlashFaulty) Image = image;
                        upgradeSize = -1;
                        return Encoding.UTF8.GetBytes(new JObject { ["ret"] = ok }.ToString());
                    }
                case 0x47:
                    RfFirmware = true;
                    return Encoding.UTF8.GetBytes(new JObject { ["ret"] = true }.ToString());
                case 0x48:
                    return Encoding.UTF8.GetBytes(new JObject { ["ret"] = Test.Ffs != null }.ToString());
                case 0x49:
                    return Encoding.UTF8.GetBytes(new JObject { ["ret"] = Test.Homekit != null }.ToString());
            }
            return Test.Answer(cmd, data) ?? base.Answer(cmd, data);
        }
    }

    /// <summary>A BLE module answering 008's production-test commands as well.</summary>
    public class BleProductionModule : BleModule
    {
        public ProductionTest Test { get; } = new ProductionTest();
        public bool IsCountry { get; set; }

        protected override byte[] Answer(byte cmd, byte[] data)
        {
            Test.FlashFaulty = FlashFaulty;
            switch (cmd)
            {
                case 0x00:
                    {
                        JObject rsp = Json(base.Answer(cmd, data));
                        rsp["isCountry"] = IsCountry;
                        return Encoding.UTF8.GetBytes(rsp.ToString());
                    }
                case 0x09:
                case 0x10:
                    return Test.Packet(cmd, data);
                case 0x23:
                    return Encoding.UTF8.GetBytes(new JObject { ["ret"] = Test.CountryV2.Length > 0, ["info"] = Encoding.UTF8.GetString(Test.CountryV2) }.ToString());
                case 0x46:
                    return Encoding.UTF8.GetBytes(new JObject { ["ret"] = Hid != null, ["hid"] = Hid }.ToString());
            }
            return Test.Answer(cmd, data) ?? base.Answer(cmd, data);
        }
    }
}
