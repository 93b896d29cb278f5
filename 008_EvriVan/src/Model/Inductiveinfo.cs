/*
 * Plain record of an SN, a custModel and two part codes. It has no JSON attributes, so Json.NET
 * would use the property names as keys.
 */
namespace EvriVan.Model
{
    public class Inductiveinfo
    {
        /// <summary>
        /// 感应条
        /// </summary>
        public string CXEI { get; set; }
        /// <summary>
        /// 收纳盒
        /// </summary>
        public string CXCC { get; set; }
        public string SN { get; set; }
        public string custModel { get; set; }
    }
}
