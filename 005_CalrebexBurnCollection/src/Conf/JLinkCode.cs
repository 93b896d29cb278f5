namespace Calrebex.BurnCollection.Conf
{
    /// <summary>
    /// JLink result codes start at 130000, apart from the serial (1000xx), USB (1500xx) and upgrade
    /// (90000 to 91027) ranges.
    /// </summary>
    public class JLinkCode
    {
        /// <summary>
        /// 没有传入SN
        /// </summary>
        public static readonly int SNIsEmpty = 130000;
        /// <summary>
        /// 没有找到此文件
        /// </summary>
        public static readonly int NotFindFile = 130001;
        /// <summary>
        /// JLink没有与电脑连接，请检查
        /// </summary>
        public static readonly int NoDebugConnectPC = 130002;
        /// <summary>
        /// JLinkARM.dll错误
        /// </summary>
        public static readonly int JLinkARMError = 130003;
        /// <summary>
        /// 无法打开文件
        /// </summary>
        public static readonly int CanNotOpenFile = 130004;
        /// <summary>
        /// 与JLink连接断开
        /// </summary>
        public static readonly int ConnectionInterrupted = 130005;
        /// <summary>
        /// JLink未知错误
        /// </summary>
        public static readonly int UnknownError = 130006;
    }
}
