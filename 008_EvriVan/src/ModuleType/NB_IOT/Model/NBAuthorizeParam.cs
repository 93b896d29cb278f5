/*
 * Bundles an EnterTestModeRsp, a SetCountryCodeReq and an InductiveinfoRsp as public fields of one
 * object.
 */
using Calrebex.Module.ProtocolServer.WiFiCom;
using EvriVan.Model;

namespace EvriVan.ModuleType.NB_IOT.Model
{
    internal class NBAuthorizeParam
    {
        public EnterTestModeRsp EnterTestModeRsp;
        public SetCountryCodeReq SetCountryCodeReq;
        public InductiveinfoRsp InductiveinfoRsp;
    }
}
