/*
 * Request and response for querying pushed radio messages.
 */
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class RadioQueryPushReq
    {
        /// <summary>
        /// Defaults to tool, so a new request carries that value unless it is overwritten.
        /// </summary>
        public string publishSystem { get; set; } = "tool";
    }

    public class RadioQueryPushRsp : BaseResponse
    {
        /// <summary>
        /// The result is read as a bare list of items, not as the datas and totalCount wrapper.
        /// </summary>
        public List<RadioQueryPushDatasItem> result { get; set; }
    }

    public class RadioQueryPushResult
    {
        public List<RadioQueryPushDatasItem> datas { get; set; }
        
        public int totalCount { get; set; }
    }

    public class RadioQueryPushDatasItem
    {
        public string title { get; set; }
        public string radioCode { get; set; }
        public string content { get; set; }
    }
}
