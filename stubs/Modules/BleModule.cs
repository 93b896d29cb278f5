// Stand-in for a Bluetooth LE module (a device) in production-test mode: frames with header 66 AA,
// answers test mode, HID, config write/read (7/8), reset (10) and the general config area (28)
// from its own state. The MAC is kept as written (the tool writes it byte-reversed).
using Newtonsoft.Json.Linq;

namespace Stubs.Modules
{
    public class BleModule : ModuleStandIn
    {
        public bool NeedsDualAuthKeys { get; set; }
        public bool NeedsPid { get; set; } = true;
        public string Hid { get; set; }

        public BleModule() : base(new byte[] { 0x66, 0xaa }) { }

        protected override byte[] Answer(byte cmd, byte[] data)
        {
            switch (cmd)
            {
                case 0x00:
                    InTestMode = true;
                    return Bytes(new { isNeedWriteDualAuthKeys = NeedsDualAuthKeys, writePid = NeedsPid });
                case 29:
                    if (!FlashFaulty) Hid = (string)Json(data)["hid"];
                    return Bytes(new { ret = true });
                case 0x07:
                    return SetConfig(data);
                case 0x08:
                    {
                        JObject rsp = (JObject)Config.DeepClone();
                        rsp["ret"] = Config["auzkey"] != null;
                        return Bytes(rsp);
                    }
                case 0x0A:
                    InTestMode = false;
                    return new byte[] { 0x00 };
                case 28:
                    return GeneralConfig(data);
            }
            return null;
        }
    }
}
