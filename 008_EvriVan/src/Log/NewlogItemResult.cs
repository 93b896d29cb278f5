/*
 * Three outcomes for one log item.
 */
namespace EvriVan.Log
{
    public enum NewlogItemResult  //日志单个项目结果
    {
        /// <summary>
        /// Value 0, so an unset field reads NotTest.
        /// </summary>
        NotTest,
        Pass,
        Fail
    }
}
