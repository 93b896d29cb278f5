/*
 * Plain holder of public values with no behaviour of its own; callers set and read its members
 * directly.
 */
using Newtonsoft.Json;
using Calrebex.Module;

using CalrebexCloudIfLib;

namespace Calrebex.IndependentAuthorize
{
    public class Info
    {
        /// <summary>
        /// The two error properties, m_tokenInfo and m_CraftLineNodes start as null, while the
        /// other fields start with the values given.
        /// </summary>
        public string m_errCode { get; set; }
        public string m_errMsg { get; set; }
        public string m_workOrder = "";
        public TokenInfo m_tokenInfo;
        public string m_stationCode = "undefine";
        public int m_defaultZigbeeChannelNum = 11;
        public string m_lang = "zh";
        public CalrebexCloudIfLib.GetCraftLineRsp.CraftLineNodes m_CraftLineNodes;

        public bool useAdbTcp = false;

    }
}
