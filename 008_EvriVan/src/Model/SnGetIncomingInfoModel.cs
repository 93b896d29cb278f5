/*
 * Models the lookup of incoming records by sn: SnInfo is the request body, and
 * SnGetIncomingInfoModel carries success, errorCode, errorMsg and a list of ResultItem records.
 * Unlike the BaseResponse types, it declares its status fields itself. In ResultItem, ten
 * properties carry an IncomingChcek attribute holding a label and a check name, so code reading
 * those attributes by reflection can pair each reply value with a check. uuid carries none.
 */
using Newtonsoft.Json;
using EvriVan.Model.Attribute;
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class SnInfo
    {
        public string sn { get; set; }
    }
    /// <summary>
    /// 根据SN获取入库信息 - RSP
    /// </summary>
    public class SnGetIncomingInfoModel
    {
        /// <summary>
        /// 结果
        /// </summary>
        public List<ResultItem> result { get; set; }
        /// <summary>
        /// 系统处理成功
        /// </summary>
        public bool success { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string errorMsg { get; set; }
    }

    public class ResultItem
    {
        /// <summary>
        /// Backing fields for the properties below. Each setter stores the value unchanged, with no
        /// trimming or validation, so a key missing from the reply leaves its field null.
        /// </summary>
        private string _authStatus;
        private string _countryCode;
        private string _firmwareKey;
        private string _firmwareName;
        private string _firmwareVersion;
        private string _imei;
        private string _mac;
        private string _pid;
        private string _sn;
        private string _ssid;
        private string _uuid;

        /// <summary>
        /// 授权状态
        /// </summary>
        [IncomingChcek("授权检测", "AuthCheck")]
        public string authStatus
        {
            get
            {
                return _authStatus;
            }

            set
            {
                _authStatus = value;
            }
        }
        /// <summary>
        /// 国家码
        /// </summary>
        [IncomingChcek("国家码检测", "CountryCodeCheck")]
        public string countryCode
        {
            get
            {
                return _countryCode;
            }

            set
            {
                _countryCode = value;
            }
        }
        /// <summary>
        /// 固件key
        /// </summary>
        [IncomingChcek("固件key检测", "FirmwarekeyCheck")]
        public string firmwareKey
        {
            get
            {
                return _firmwareKey;
            }

            set
            {
                _firmwareKey = value;
            }
        }
        /// <summary>
        /// 固件名称
        /// </summary>
        [IncomingChcek("版本检测", "FirmwareNameCheck")]
        [JsonProperty("fingerprint")]
        public string firmwareName
        {
            // firmwareName is filled from the JSON key fingerprint, so a reply key named
            // firmwareName does not reach this property.
            get
            {
                return _firmwareName;
            }

            set
            {
                _firmwareName = value;
            }
        }
        /// <summary>
        /// 固件版本
        /// </summary>
        [IncomingChcek("固件检测", "FirmwareVersionCheck")]
        public string firmwareVersion
        {
            // firmwareVersion has no JsonProperty, so it binds to the key of the same name, which
            // Json.NET matches case-insensitively when reading.
            get
            {
                return _firmwareVersion;
            }

            set
            {
                _firmwareVersion = value;
            }
        }
        /// <summary>
        /// IMEI
        /// </summary>
        [IncomingChcek("IMEI检测", "IMEICheck")]
        public string imei
        {
            get
            {
                return _imei;
            }

            set
            {
                _imei = value;
            }
        }
        /// <summary>
        /// 云端MAC
        /// </summary>
        [IncomingChcek("云端MAC", "MacCheck")]
        public string mac
        {
            // mac, pid and ssid are plain strings. No case or separator normalization happens
            // here, so any comparison elsewhere sees the exact reply text.
            get
            {
                return _mac;
            }

            set
            {
                _mac = value;
            }
        }
        /// <summary>
        /// 云端PID
        /// </summary>
        [IncomingChcek("云端PID", "PidCheck")]
        public string pid
        {
            get
            {
                return _pid;
            }

            set
            {
                _pid = value;
            }
        }
        /// <summary>
        /// 云端SN
        /// </summary>
        [IncomingChcek("SN检测", "SnCheck")]
        public string sn
        {
            get
            {
                return _sn;
            }

            set
            {
                _sn = value;
            }
        }
        /// <summary>
        /// 云端SSID
        /// </summary>
        [IncomingChcek("云端SSID", "SsidCheck")]
        public string ssid
        {
            get
            {
                return _ssid;
            }

            set
            {
                _ssid = value;
            }
        }
        /// <summary>
        /// 唯一标识Id
        /// </summary>
        public string uuid
        {
            // uuid alone lacks IncomingChcek, so any check driven by that attribute passes over
            // it. It still deserializes from the key uuid.
            get
            {
                return _uuid;
            }

            set
            {
                _uuid = value;
            }
        }
    }
}
