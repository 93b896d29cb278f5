using Calrebex.Module.ProtocolServer.WiFiCom;

namespace EvriVan.ModuleType.WiFi.Model
{
    /// <summary>
    /// WiFi授权参数
    /// </summary>
    class WiFiAuthorizeParam
    {
        /// <summary>
        /// 是否支持多语言
        /// </summary>
        public EnterTestModeRsp EnterTestModeRsp;
        /// <summary>
        /// 国家码
        /// </summary>
        public SetCountryCodeReq SetCountryCodeReq;
        /// <summary>
        /// 国家码
        /// </summary>
        public string StrCountryCodeV2;
        /// <summary>
        /// 授权信息管控
        /// </summary>
        public EvriVan.Model.InductiveinfoRsp InductiveinfoRsp;
        /// <summary>
        /// mac、muid、uuid
        /// </summary>
        public GetMacAndMuidRsp GetMacAndMuidRsp;
        /// <summary>
        /// 授权模式
        /// </summary>
        public EvriVan.Model.AuthModelRsp AuthModelRsp;
        /// <summary>
        /// 芯片ID
        /// </summary>
        public string ChipId;
    }
}
