using EvriVan.Model.Attribute;
using System;

namespace EvriVan.ModuleType
{
    /// <summary>
    /// Incoming-inspection contract. Every check reports its result through the callback and
    /// returns a bool.
    /// </summary>
    public abstract class abstractIncomingCheck
    {
        /// <summary>
        /// 进入检查模式
        /// </summary>
        /// <returns></returns>
        public abstract bool EnterTestMode();

        /// <summary>        
        /// Mac
        /// </summary>
        /// <returns></returns>
        public abstract bool GetMac(Action<string, bool> a);

        /// <summary>
        /// 固件名
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public abstract bool GetFirmwareName(Action<string, bool> a);

        /// <summary>
        /// 版本号
        /// </summary>
        public abstract bool GetFirmwareVersion(Action<string, bool> a);   

        /// <summary>
        /// Unlike the other getters, this callback also carries an int, and the caller passes a
        /// request object.
        /// </summary>
        public abstract bool GetSignal(Action<string, bool, int> a, object req);

        public abstract bool GetSsid(Action<string, bool> a);

        public abstract bool GetCountryCode(Action<string, bool> a);

        public abstract bool GetPid(Action<string, bool> a);

        public abstract bool GetIMEI(Action<string, bool> a);

        public abstract bool GetSn(Action<string, bool> a);

        public abstract bool GetFirmwarekeyCheck(Action<string, bool> a);

        public abstract bool GetauthStatus(Action<string, bool> a);

        /// <summary>
        /// Default for module types without this check: it reports through the callback with flag
        /// true and returns true. Types that support the check override it.
        /// </summary>
        [IncomingChcek("FFS检测", "FFSCheck")]
        public virtual bool FFSCheck(Action<string, bool> a)
        {
            a("不需要检测亚马逊授权标识", true);
            return true;
        }

        /// <summary>
        /// Same default behaviour as FFSCheck.
        /// </summary>
        [IncomingChcek("HomeKit检测", "HomeKitCheck")]
        public virtual bool HomeKitCheck(Action<string, bool> a)
        {
            a("不需要检测亚马逊授权标识", true);
            return true;
        }

    }
}
