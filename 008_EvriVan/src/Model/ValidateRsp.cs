/*
 * Deserialized response: result is null when the payload omits it, and amount and successAmount
 * default to 0.
 */
namespace EvriVan.Model
{
    /// <summary>
    /// 授权校验/检查应答：工单授权总数与已成功数
    /// </summary>
    public class ValidateRsp : BaseResponse
    {
        public ValidateResult result { get; set; }
    }

    public class ValidateResult
    {
        public int amount { get; set; }
        public int successAmount { get; set; }
    }
}
