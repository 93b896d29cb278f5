/*
 * Bundles a BLE test-mode response with two country-code request variants.
 */
using Calrebex.Module.ProtocolServer.BleCom;

namespace EvriVan.ModuleType.Ble.Model
{
    class BleAuthorizeParam
    {
        public EnterTestModeRsp EnterTestModeRsp;
        public SetCountryCodeReq SetCountryCodeReq;
        public SetCountryCodeReqV2 SetCountryCodeReqV2;
    }
}
