// Stand-in for a Zigbee module (a device) in production-test mode: answers the Zigbee commands
// (test mode on a channel, MAC, PID, reset, auth key, firmware key) from its own state.
using Newtonsoft.Json.Linq;

namespace Stubs.Modules
{
    public class ZigbeeModule : ModuleStandIn
    {
        public string Mac { get; set; } = "0022A3B1C2D3";
        public string Pid { get; set; } = "00000000";
        public string AuthKey { get; set; }
        public string Uuid { get; set; }
        public string FirmwareKey { get; set; }
        public int Channel { get; private set; }
        /// <summary>Test-mode flags byte: bit0 single-board test, bit1 set = no PID write, bit2 write signature, bit3 write auth key.</summary>
        public byte Flags { get; set; } = 0x08;

        public ZigbeeModule() : base(new byte[] { 0x55, 0xaa }) { }

        protected override byte[] Answer(byte cmd, byte[] data)
        {
            switch (cmd)
            {
                case 0x00:
                    InTestMode = true;
                    Channel = data.Length > 0 ? data[0] : 0;
                    return new[] { (byte)Channel, Flags };
                case 0x01:
                    return Bytes(new { mac = Mac });
                case 0x03:
                    if (!FlashFaulty) Pid = (string)Json(data)["PID"];
                    return Bytes(new { ret = true });
                case 0x04:
                    InTestMode = false;
                    return new byte[] { 0x00 };
                case 0x05:
                    return Bytes(new { PID = Pid });
                case 0x86:
                    {
                        JObject req = Json(data);
                        if (!FlashFaulty)
                        {
                            AuthKey = (string)req["auzKey"];
                            Uuid = (string)req["uuid"];
                        }
                        return Bytes(new { ret = true, cu = !string.IsNullOrEmpty((string)req["uuid"]) });
                    }
                case 0x87:
                    return Bytes(new { ret = AuthKey != null, auzKey = AuthKey, uuid = Uuid });
                case 0xE0:
                    if (!FlashFaulty) FirmwareKey = (string)Json(data)["key"];
                    return Bytes(new { ret = true });
            }
            return null;
        }
    }
}
