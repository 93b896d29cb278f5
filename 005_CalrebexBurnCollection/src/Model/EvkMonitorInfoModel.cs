namespace Calrebex.BurnCollection.Model
{
    /// <summary>
    /// One programmer slot. Only slots that are both present and usable are reported as IDs.
    /// </summary>
    public class EvkMonitorInfoModel
    {
        /// <summary>
        /// 端口ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 是否插入
        /// </summary>
        public bool IsExist { get; set; }

        /// <summary>
        /// 是否可使用
        /// </summary>
        public bool IsCanUse { get; set; }
    }
}
