/*
 * Request and response shapes for reporting a finished package. The request names the order,
 * package type and package code, with integer gross and net weights. The response builds on
 * BaseResponse and returns result items that carry identifiers, material and size data, firmware
 * version, and creation and cycle dates as strings, with float weights.
 */
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class PackedFinishReq
    {
        public string orderCode { set; get; }
        public string packageType { set; get; }
        public string packageCode { set; get; }
        /// <summary>
        /// Weights are integers in the request but floats in each result item, so the request
        /// cannot carry a fractional weight.
        /// </summary>
        public int weight { set; get; }
        public int netWeight { set; get; }
    }
    public class PackedFinishRsp : BaseResponse
    {
        public List<PackedFinishResultItem> result { set; get; }
    }

    public class PackedFinishResultItem
    {
        public string ctei { set; get; }
        public string cuei { set; get; }
        public string moduleProductSize { set; get; }
        public string productSize { set; get; }
        public string createYear { set; get; }
        public string originMaterialCode { set; get; }
        public string pid { set; get; }
        public string cycleWeek { set; get; }
        public string mac { set; get; }
        public string clientMaterialCode { set; get; }
        public string baseMaterialCode { set; get; }
        public string sn { set; get; }
        public string firmwareVersion { set; get; }
        public string so { set; get; }
        public int packageNum { set; get; }
        public string realProductSize { set; get; }
        public string cmei { set; get; }
        public string originProductSize { set; get; }
        public string cycleDay { set; get; }
        public string tokenId { set; get; }
        public string batchNum { set; get; }
        public float weight { set; get; }
        public string createDay { set; get; }
        public string materialCode { set; get; }
        /// <summary>
        /// gmtCreate is a long, unlike the string date parts beside it, so the JSON must give it as
        /// a number.
        /// </summary>
        public long gmtCreate { set; get; }
        public string clientPO { set; get; }
        public string createMonth { set; get; }
        public string materialName { set; get; }
        public string cycleYear { set; get; }
        public float netWeight { set; get; }
        public string packageCode { set; get; }
        public string orderCode { set; get; }
        public string pn { set; get; }
        public string wifiName { set; get; }
        public string clientMaterialDesc { set; get; }
    }
}
