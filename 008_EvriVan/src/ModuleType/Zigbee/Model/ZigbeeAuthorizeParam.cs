/*
 * Plain holder that bundles five protocol request and response objects so they can be passed
 * around together as one value.
 */
using EvriVan.Model;

namespace EvriVan.ModuleType.Zigbee.Model
{
    class ZigbeeAuthorizeParam
    {
        public EnterTestModeRsp EnterTestModeRsp;
        public EnterTestModeReq EnterTestModeReq;
        public PIDReq PIDReq;
        public MACRsp MACRsp;
        public AuthModelRsp AuthModelRsp;
    }
}
