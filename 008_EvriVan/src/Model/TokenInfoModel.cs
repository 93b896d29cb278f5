/*
 * Holds the reply and request models for token and work-order setup. BaseResponse supplies
 * success, errorMsg, errorCode, status and t, which GetFFSInfoRsp, ProductionInfoDetailRsp,
 * SupportFFSRsp, TokenInfoModel and SupportHomekit extend. TokenInfoModel adds firmware paths, a
 * sequence config and burn options beside the server's TokenInfoResult. None of these carry
 * JsonIgnore, so Json.NET reads and writes them with the server fields. TokenInfoInModel,
 * WorkOrderInModel and BindVOListItem derive from MvvmLight's ObservableObject so that edits made
 * through bound views raise PropertyChanged.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using EvriVan.Model.Enum;
using System;
using System.Collections.Generic;

namespace EvriVan.Model
{
    /// <summary>
    /// 授权码信息返回类
    ///  
    /// </summary>
    [Serializable]
    public class BaseResponse
    {
        /// <summary>
        /// success defaults to false, so a reply missing the key leaves it false. status is text
        /// and t is a long integer, and both are stored unchanged.
        /// </summary>
        public bool success { get; set; }

        public string errorMsg { get; set; }

        public string errorCode { get; set; }

        public string status { get; set; }

        public long t { get; set; }
    }

    /// <summary>
    /// 授权码信息返回类
    ///  
    /// </summary>
    [Serializable]
    public class TokenInfoModel : BaseResponse
    {
        /// <summary>
        /// 序列信息
        /// </summary>
        public SequenceConfigModel SequenceConfigInfo { get; set; }

        /// <summary>
        /// Null when the reply has no result key, as are the other reference-typed properties of
        /// this class when absent.
        /// </summary>
        public TokenInfoResult result { get; set; }

        /// <summary>
        /// 生产固件路径
        /// </summary>
        public string FirmwarePath { get; set; }
        /// <summary>
        /// 生产产测固件路径
        /// </summary>
        public string FirmwareProductPath { get; set; }


        /// <summary>
        /// esp限功率用到的param和bin
        /// </summary>
        public string EspLimitedPowerPath { get; set; }
        /// <summary>
        /// 生产配置文件路径
        /// </summary>
        public string ConfigPath { get; set; }
        /// <summary>
        /// 展示Order详细信息
        /// </summary>
        public bool ShowOrderMsg { get; set; }

        /// <summary>
        /// 蓝牙烧录方式
        /// </summary>
        public SettingModel.bleBurn BleBurnWay { get; set; }
        /// <summary>
        /// Null until assigned; each NewBleBurnInfo ties an Id to an existence flag and a burn
        /// state.
        /// </summary>
        public List<NewBleBurnInfo> NewBleBurnInfoList { get; set; }
    }

    /// <summary>
    /// BurnState has no StringEnumConverter, so Json.NET writes it as the enum's number rather than
    /// its name.
    /// </summary>
    public class NewBleBurnInfo
    {
        public int Id { get; set; }
        public bool IsExist { get; set; }
        public BurnStateEnum BurnState { get; set; }
    }

    /// <summary>
    /// Every property except BinMd5 and BinUrl names its JSON key explicitly, so renaming a
    /// property leaves the wire format unchanged. EffectiveTime and Expires are ints, so they hold
    /// values only up to 2147483647, and a larger number in the reply fails to deserialize.
    /// </summary>
    [Serializable]
    public class TokenInfoResult
    {
        /// <summary>
        /// 授权码,配置之后才能使用
        /// </summary>
        [JsonProperty(PropertyName = "amount")]
        public int Amount { get; set; }

        /// <summary>
        /// 有效期,时间戳
        /// </summary>
        [JsonProperty(PropertyName = "effectiveTime")]
        public int EffectiveTime { get; set; }

        /// <summary>
        /// 失效期,时间戳
        /// </summary>
        [JsonProperty(PropertyName = "expires")]
        public int Expires { get; set; }

        /// <summary>
        /// Id, ProductionId and ProductId are three distinct keys. All are kept as strings, and
        /// Json.NET converts a numeric JSON value into text for them.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// 授权码ID
        /// </summary>
        [JsonProperty(PropertyName = "productionId")]
        public string ProductionId { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        [JsonProperty(PropertyName = "productId")]
        public string ProductId { get; set; }

        /// <summary>
        /// 是否测试
        /// </summary>
        [JsonProperty(PropertyName = "test")]
        public string Test { get; set; }

        /// <summary>
        /// UsedAmount and Amount are read independently, and this class neither computes nor
        /// enforces any remaining count.
        /// </summary>
        [JsonProperty(PropertyName = "usedAmount")]
        public int UsedAmount { get; set; }

        /// <summary>
        /// 授权产生的wifi名称
        /// </summary>
        [JsonProperty(PropertyName = "wifiHotspotName")]
        public string WifiHotspotName { get; set; }

        /// <summary>
        /// wifi密码
        /// </summary>
        [JsonProperty(PropertyName = "wifiPassword")]
        public string WifiPassword { get; set; }

        /// <summary>
        /// 芯片型号
        /// </summary>
        [JsonProperty(PropertyName = "desc")]
        public string Desc { get; set; }
        /// <summary>
        /// 厂商代号
        /// </summary>
        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// productkey
        /// </summary>
        [JsonProperty(PropertyName = "productKey")]
        public string ProductKey { get; set; }

        /// <summary>
        ///  
        ///  固件唯一标识
        /// </summary>
        [JsonProperty(PropertyName = "fingerprint")]
        public string Fingerprint { get; set; }
        /// <summary>
        /// 固件版本
        /// </summary>
        [JsonProperty(PropertyName = "firmwareVersion")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// 固件类型
        /// </summary>
        [JsonProperty(PropertyName = "firmwareType")]
        public int FirmwareType { get; set; }

        /// <summary>
        /// GPIO 测试
        /// </summary>
        [JsonProperty(PropertyName = "gpioTest")]
        public string GpioTest { get; set; }

        /// <summary>
        /// WIFI测试
        /// </summary>
        [JsonProperty(PropertyName = "wifiTest")]
        public string WifiTest { get; set; }

        /// <summary>
        /// Test, GpioTest and WifiTest above are strings, not bools, and BaselineVersion is
        /// likewise plain text. RefreshUserarea below is a real bool that defaults to false when
        /// absent.
        /// </summary>
        [JsonProperty(PropertyName = "baselineVersion")]
        public string BaselineVersion { get; set; }

        /// <summary>
        /// 是否刷新userarea
        /// </summary>
        [JsonProperty(PropertyName = "refreshUserarea")]
        public bool RefreshUserarea { get; set; }

        /// <summary>
        ///  userarea固件 MD5
        /// </summary>
        [JsonProperty(PropertyName = "userareaFirmwareMd5")]
        public string UserareaFirmwareMd5 { get; set; }

        /// <summary>
        ///  userarea固件 URL
        /// </summary>
        [JsonProperty(PropertyName = "userareaFirmwareUrl")]
        public string UserareaFirmwareUrl { get; set; }

        /// <summary>
        /// 是否支持生产配置
        /// </summary>
        [JsonProperty(PropertyName = "supportFirmwareConfig")]
        public string SupportFirmwareConfig { get; set; }
        /// <summary>
        /// 生产配置文件MD5
        /// </summary>
        [JsonProperty(PropertyName = "firmwareConfigMd5")]
        public string FirmwareConfigMd5 { get; set; }

        /// <summary>
        /// 生产配置文件URL
        /// </summary>
        [JsonProperty(PropertyName = "firmwareConfigUrl")]
        public string FirmwareConfigUrl { get; set; }

        /// <summary>
        /// This key is written as SnPrefix with a capital S, unlike its neighbours, though Json.NET
        /// still matches it case-insensitively when reading.
        /// </summary>
        [JsonProperty(PropertyName = "SnPrefix")]
        public string SnPrefix { get; set; }
        [JsonProperty(PropertyName = "firmwareChip")]
        public string FirmwareChip { get; set; }

        [JsonProperty(PropertyName = "firmwareProtocolType")]
        public string FirmwareProtocolType { get; set; }

        /// <summary>
        /// The firmware, userarea, config, sub-firmware, E3s and power param downloads each come as
        /// a URL and MD5 pair. This class does not compare any download against its MD5.
        /// </summary>
        [JsonProperty(PropertyName = "productionFirmwareMd5")]
        public string ProductionFirmwareMd5 { get; set; }

        [JsonProperty(PropertyName = "productionFirmwareUrl")]
        public string ProductionFirmwareUrl { get; set; }

        [JsonProperty(PropertyName = "moduleModelChip")]
        public string ModuleModelChip { get; set; }
        /// <summary>
        /// 生产子固件下载路径
        /// </summary>
        [JsonProperty(PropertyName = "productionSubFirmwareUrl")]
        public string ProductionSubFirmwareUrl { get; set; }

        [JsonProperty(PropertyName = "productionSubFirmwareMd5")]
        public string ProductionSubFirmwareMd5 { get; set; }
        /// <summary>
        /// 国家码(模组维度)
        /// </summary>
        [JsonProperty(PropertyName = "countryCode")]
        public string CountryCode { get; set; }

        /// <summary>
        /// BinMd5 and BinUrl are never read from or written to JSON, so they stay null until code
        /// sets them.
        /// </summary>
        [JsonIgnore]
        public string BinMd5 { get; set; }

        [JsonIgnore]
        public string BinUrl { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// FlashSize takes the key flashRunSize, so the property name differs from the wire name.
        /// </summary>
        [JsonProperty(PropertyName = "flashRunSize")]
        public string FlashSize { get; set; }
        [JsonProperty(PropertyName = "moduleType")]
        public string ModuleType { get; set; }

        [JsonProperty(PropertyName = "firmwareKey")]
        public string FirmwareKey { get; set; }

        /// <summary>
        /// Left null rather than empty when the reply omits cloudCapabilityList, so callers must
        /// handle both null and an empty list.
        /// </summary>
        [JsonProperty(PropertyName = "cloudCapabilityList")]
        public List<int> CloudCapabilityList { get; set; }

        /// <summary>
        /// TokenReplacement and SupportNonInductive are bools and default to false when the reply
        /// omits them.
        /// </summary>
        [JsonProperty(PropertyName = "tokenReplacement")]
        public bool TokenReplacement { get; set; }

        [JsonProperty(PropertyName = "supportNonInductive")]
        public bool SupportNonInductive { get; set; }

        [JsonProperty(PropertyName = "productionWay")]
        public string ProductionWay { get; set; }

        [JsonProperty(PropertyName = "e3sProductionFirmwareUrl")]
        public string E3sProductionFirmwareUrl { get; set; }

        [JsonProperty(PropertyName = "e3sProductionFirmwareMd5")]
        public string E3sProductionFirmwareMd5 { get; set; }
        /// <summary>
        /// power param 文件MD5
        /// </summary>
        [JsonProperty(PropertyName = "powerParamFileMd5")]
        public string PowerParamFileMd5 { get; set; }
        /// <summary>
        /// power param 文件URL
        /// </summary>
        [JsonProperty(PropertyName = "powerParamFileUrl")]
        public string PowerParamFileUrl { get; set; }
    }


    /// <summary>
    /// 授权码信息请求输入类
    ///  
    /// </summary>
    public class TokenInfoInModel : ObservableObject
    {


        /// <summary>
        /// Backing field for TokenId; it holds the trimmed value.
        /// </summary>
        private string _tokenId;

        /// <summary>
        /// 授权码ID
        /// </summary>
        [JsonProperty(PropertyName = "tokenId")]
        public string TokenId
        {
            get { return _tokenId; }
            // The setter trims before storing, so "  T1 " becomes "T1". A null value throws
            // NullReferenceException at Trim, including when JSON sets tokenId to null.
            set
            {
                _tokenId = value;
                _tokenId = _tokenId.Trim();
                // Raised on every assignment, even when the trimmed value equals the old one.
                RaisePropertyChanged(() => TokenId);
            }
        }

        /// <summary>
        /// SFT版本
        /// </summary>
        [JsonProperty(PropertyName = "sftVersion")]
        public string SftVersion { get; set; }

        /// <summary>
        /// 软件名字
        /// </summary>
        [JsonProperty(PropertyName = "softwareName")]
        public string SoftwareName { get; set; }
    }

    /// <summary>
    /// 工单请求输入类
    /// </summary>
    [Serializable]
    public class WorkOrderInModel : ObservableObject
    {
        private string _orderCode;

        /// <summary>
        /// MO工单号
        /// </summary>
        [JsonProperty(PropertyName = "orderCode")]
        public string OrderCode
        {
            get { return _orderCode; }
            // Follows the same trim rule as TokenId: "  MO01 " is stored as "MO01", and null
            // throws at Trim before PropertyChanged is raised.
            set
            {
                _orderCode = value;
                _orderCode = _orderCode.Trim();
                RaisePropertyChanged(() => OrderCode);
            }
        }
    }

    /// <summary> 
    /// 是否支持homekit测试
    ///  
    /// </summary>
    public class SupportHomekit : BaseResponse
    {
        /// <summary>
        /// A public field rather than a property; Json.NET binds public fields by default, so the
        /// key result still fills it.
        /// </summary>
        public bool result;
    }

    /// <summary>
    /// 外壳绑定关系
    /// </summary>
    public class BindVOListItem : ObservableObject
    {
        /// <summary>
        /// 模组型号
        /// </summary>
        [JsonProperty(PropertyName = "manufacturerModel")]
        public string ManufacturerModel
        {
            // ManufacturerModel and MaterialCode raise PropertyChanged by string name, so each
            // literal must match its property name or bound views stop updating after a rename.
            get { return manufacturerModel; }
            set
            {
                manufacturerModel = value;
                base.RaisePropertyChanged("ManufacturerModel");
            }
        }

        private string manufacturerModel;

        /// <summary>
        /// 外壳物料编码
        /// </summary>
        [JsonProperty(PropertyName = "materialCode")]
        public string MaterialCode
        {
            get { return _materialCode; }
            set
            {
                _materialCode = value;
                base.RaisePropertyChanged("MaterialCode");
            }
        }

        /// <summary>
        /// The properties below are auto-properties without notification, so changing them after
        /// binding does not refresh the view. They map to JSON by their own names.
        /// </summary>
        private string _materialCode;


        /// <summary>
        /// download模板md5
        /// </summary>
        public string downloadTemplateCodeMD5 { get; set; }

        /// <summary>
        /// 工序
        /// </summary>
        public string process { get; set; }

        /// <summary>
        /// 购买图地址
        /// </summary>
        public string imgUrl { get; set; }

        /// <summary>
        /// 模板二进制文件路径
        /// </summary>
        public string templateCodeUrl { get; set; }

        /// <summary>
        /// 模板名字
        /// </summary>
        public string templateName { get; set; }

        /// <summary>
        /// 外壳mac串码长度
        /// </summary>
        public int macNumber { get; set; }

        /// <summary>
        /// 生产日期(空代表不打印日期)
        /// </summary>
        public string productionPeriod { get; set; }
    }
}
