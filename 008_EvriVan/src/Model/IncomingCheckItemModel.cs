/*
 * Holds the incoming-inspection switches, one bool per check (SN, MAC, PID, SSID, firmware,
 * version, signal, IMEI, country code, firmware key, app, auth, FFS, HomeKit), plus the SN to
 * compare against. The switches are marked XmlElement and tagged with IncomingChcek, which carries
 * a display text and a key string. Sn is XmlIgnore, so an XmlSerializer round trip keeps the
 * switches but drops the entered SN. IDataErrorInfo lets WPF validation flag Sn as required only
 * while SnCheck is on.
 */
using GalaSoft.MvvmLight;
using EvriVan.Model.Attribute;
using System.ComponentModel;
using System.Xml.Serialization;

namespace EvriVan.Model
{
    /// <summary>
    /// 来料检测Item
    /// </summary>
    public class IncomingCheckItemModel : ObservableObject, IDataErrorInfo
    {
        #region Private Member

        /// <summary>
        /// Each backing bool defaults to false, so a newly created or deserialized object with no
        /// matching elements has every check switched off.
        /// </summary>
        private bool snCheck;
        private bool macCheck;
        private bool pidCheck;
        private bool ssidCheck;
        private bool firmwareCheck;
        private bool firmwareVersionCheck;
        private bool signalCheck;
        private bool imeiCheck;
        private bool countryCheck;
        private bool firmwarekeyCheck;
        private bool appCheck;
        private bool authCheck;
        private bool ffsCheck;
        private bool homeKitCheck;

        private string sn;

        #endregion

        #region Interface Realize

        /// <summary>
        /// Always returns an empty string, so no object-level error is reported; all validation
        /// runs per property through the indexer.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// WPF passes the bound property name as colunmnName, and only "Sn" can fail. With SnCheck
        /// true and Sn null or empty, the indexer returns the prompt text. With SnCheck false and
        /// Sn empty it returns null, as it does for any other name.
        /// </summary>
        public string this[string colunmnName]
        {
            get
            {
                // Toggling SnCheck raises a change only for SnCheck, so that alone does not
                // re-validate a binding on Sn. The error appears or clears when Sn's binding is
                // next evaluated.
                if (string.IsNullOrEmpty(Sn) && SnCheck && colunmnName == "Sn")
                {
                    return "请输入SN";
                }
                return null;
            }
        }

        #endregion

        #region Public Property

        /// <summary>
        /// SN检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("SN检测", "SnCheck")]
        public bool SnCheck
        {
            get { return snCheck; }
            set
            {
                // Unlike Sn, the check setters raise PropertyChanged on every assignment, even
                // when the value is unchanged.
                snCheck = value;
                this.RaisePropertyChanged(() => SnCheck);
            }
        }

        /// <summary>
        /// MAC检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("MAC检测", "MacCheck")]
        public bool MacCheck
        {
            get { return macCheck; }
            set
            {
                macCheck = value;
                this.RaisePropertyChanged(() => MacCheck);
            }
        }

        /// <summary>
        /// PID检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("PID检测", "PidCheck")]
        public bool PidCheck
        {
            get { return pidCheck; }
            set
            {
                pidCheck = value;
                this.RaisePropertyChanged(() => PidCheck);
            }
        }

        /// <summary>
        /// SSID检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("SSID检测", "SsidCheck")]
        public bool SsidCheck
        {
            get { return ssidCheck; }
            set
            {
                ssidCheck = value;
                this.RaisePropertyChanged(() => SsidCheck);
            }
        }

        /// <summary>
        /// 固件检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("固件检测", "FirmwareNameCheck")]
        public bool FirmwareCheck
        {
            // The IncomingChcek key here is "FirmwareNameCheck", not the property name, and
            // CountryCheck carries "CountryCodeCheck". Keys therefore cannot be derived from
            // property names.
            get { return firmwareCheck; }
            set
            {
                firmwareCheck = value;
                this.RaisePropertyChanged(() => FirmwareCheck);
            }
        }

        /// <summary>
        /// 固件版本检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("版本检测", "FirmwareVersionCheck")]
        public bool FirmwareVersionCheck
        {
            get { return firmwareVersionCheck; }
            set
            {
                firmwareVersionCheck = value;
                this.RaisePropertyChanged(() => FirmwareVersionCheck);
            }
        }

        /// <summary>
        /// 信号强度检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("信号强度检测", "SignalCheck")]
        public bool SignalCheck
        {
            get { return signalCheck; }
            set
            {
                signalCheck = value;
                this.RaisePropertyChanged(() => SignalCheck);
            }
        }

        /// <summary>
        /// IMEI检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("IMEI检测", "IMEICheck")]
        public bool IMEICheck
        {
            get { return imeiCheck; }
            set
            {
                imeiCheck = value;
                this.RaisePropertyChanged(() => IMEICheck);
            }
        }

        /// <summary>
        /// 国家码检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("国家码检测", "CountryCodeCheck")]
        public bool CountryCheck
        {
            get { return countryCheck; }
            set
            {
                countryCheck = value;
                this.RaisePropertyChanged(() => CountryCheck);
            }
        }

        /// <summary>
        /// 固件key认证
        /// </summary>
        [XmlElement]
        [IncomingChcek("固件key检测", "FirmwarekeyCheck")]
        public bool FirmwarekeyCheck
        {
            get { return firmwarekeyCheck; }
            set
            {
                firmwarekeyCheck = value;
                this.RaisePropertyChanged(() => FirmwarekeyCheck);
            }
        }

        /// <summary>
        /// APP检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("APP检测", "AppCheck")]
        public bool AppCheck
        {
            get { return appCheck; }
            set
            {
                appCheck = value;
                this.RaisePropertyChanged(() => AppCheck);
            }
        }

        /// <summary>
        /// 授权检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("授权检测", "AuthCheck")]
        public bool AuthCheck
        {
            get { return authCheck; }
            set
            {
                authCheck = value;
                this.RaisePropertyChanged(() => AuthCheck);
            }
        }

        /// <summary>
        /// FFS检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("FFS检测", "FFSCheck")]
        public bool FFSCheck
        {
            get { return ffsCheck; }
            set
            {
                ffsCheck = value;
                this.RaisePropertyChanged(() => FFSCheck);
            }
        }

        /// <summary>
        /// HomeKit检测
        /// </summary>
        [XmlElement]
        [IncomingChcek("HomeKit检测", "HomeKitCheck")]
        public bool HomeKitCheck
        {
            get { return homeKitCheck; }
            set
            {
                homeKitCheck = value;
                this.RaisePropertyChanged(() => HomeKitCheck);
            }
        }

        /// <summary>
        /// 检测SN
        /// </summary>
        [XmlIgnore]
        public string Sn
        {
            // Sn is the only string on this class and the only member the indexer validates.
            get { return sn; }
            set
            {
                // object.Equals compares the strings by value, so assigning the same SN again
                // returns early and raises no change. Null to null also counts as equal.
                if (object.Equals(value, sn))
                {
                    return;
                }
                // Raising the change here makes a binding with data-error validation re-read the
                // indexer for Sn.
                sn = value;
                this.RaisePropertyChanged(() => Sn);
            }
        }
        #endregion
    }
}
