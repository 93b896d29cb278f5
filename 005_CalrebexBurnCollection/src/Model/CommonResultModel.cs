/*
 * Adds a success flag to BurnResultModel's code and messages.
 */
namespace Calrebex.BurnCollection.Model
{
    public class CommonResultModel : BurnResultModel
    {
        /// <summary>
        /// 结果是否成功
        /// </summary>
        public bool Success { get; set; }
    }
}
