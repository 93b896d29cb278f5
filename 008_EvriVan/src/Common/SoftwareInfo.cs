/*
 * Holds process-wide static settings: which login endpoint to use, the software type, version,
 * name and identity, plus upgrade and fingerprint flags. LoginUrl is worked out from
 * ConfigLoginType on every read, so setting ConfigLoginType first changes every later LoginUrl
 * result.
 */
namespace EvriVan.Common
{
    class SoftwareInfo
    {
        /// <summary>
        /// 版本类型
        /// </summary>
        public enum _LoginUrlType
        {
            Release = 0,/*正式*/
            Preview = 1,/*预发*/
            Daily = 2/*日常*/
        }
        /// <summary>
        /// 配置项目
        /// </summary>
        public static _LoginUrlType ConfigLoginType { get; set; } = _LoginUrlType.Release;
        /// <summary>
        /// Nothing is cached: each read switches on the current ConfigLoginType, and every returned
        /// address ends in a question mark, ready for a query string.
        /// </summary>
        public static string LoginUrl
        {
            get
            {
                switch (ConfigLoginType)
                {
                    case _LoginUrlType.Release:
                        return "https://pt1.portal.example/pt.json?";

                    case _LoginUrlType.Preview:
                        return "http://gw.preview.example/pt.json?";

                    case _LoginUrlType.Daily:
                        return "https://daily.portal.example/pt.json?";

                    // Reached only when ConfigLoginType holds an undeclared value, such as
                    // (_LoginUrlType)5, and then it falls back to the Release address.
                    default:
                        return "https://pt1.portal.example/pt.json?";
                }
            }
        }
        /// <summary>
        /// 软件类型
        /// </summary>
        public enum _SftType
        {
            Release = 0,/*正式*/
            Inner = 1,/*内测*/
        }
        /// <summary>
        /// 软件类型
        /// </summary>
        public static _SftType ConfigSftType { get; } = _SftType.Release;
        /// <summary>
        /// 强制升级
        /// </summary>
        public static bool ConfirmUpgrade = false;
        /// <summary>
        /// 软件版本
        /// </summary>
        public static string SftVersion { get; } = "2.7.2";
        /// <summary>
        /// 软件名称
        /// </summary>
        public static string SftIdentity { get; set; } = "SYLEVEX";
        /// <summary>
        /// SftName starts with the same value as SftIdentity, but it is a separate property, so
        /// setting one leaves the other unchanged.
        /// </summary>
        public static string SftName { get; set; } = "SYLEVEX";
        /// <summary>
        /// 指纹识别
        /// </summary>
        public static bool IsFingerCheck = true;
    }
}
