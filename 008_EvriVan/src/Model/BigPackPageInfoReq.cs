/*
 * Request and response shapes for querying package information by order code, package type and
 * package code, with optional name/value attributes. The response builds on BaseResponse and lists
 * package codes, each with its package count.
 */
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class BigPackPageInfoReq
    {
        public string orderCode { set; get; }
        public string packageType { set; get; }
        public string packageCode { set; get; }
        public List<CustomAttributesItem> customAttributes { set; get; }
    }

    public class CustomAttributesItem
    {
        public string attributeName { set; get; }
        public string attributeValue { set; get; }
    }

    public class BigPackPageInfoPsp:BaseResponse
    {
        public List<BigPackPageInfoDataItem> result { set; get; }
    }
    public class BigPackPageInfoDataItem
    {
        public string packageCode { set; get; }
        public int packageNum { set; get; }
    }
}
