/*
 * JSON shapes for the Bluetooth protocol. BaseReq is an empty body, BaseRsp reads the "ret" flag,
 * and EnterTestModeRsp maps two camel-case keys onto bool properties.
 */
using Newtonsoft.Json;

namespace Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth
{
    public class BaseReq
    {
    }

    public class BaseRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
    }

    /// <summary>
    /// 进入测试模式回复（JSON）
    /// </summary>
    public class EnterTestModeRsp
    {
        [JsonProperty(PropertyName = "isNeedWriteDualAuthKeys")]
        public bool IsNeedWriteDualAuthKeys { get; set; }

        [JsonProperty(PropertyName = "writePid")]
        public bool WritePid { get; set; }
    }
}
