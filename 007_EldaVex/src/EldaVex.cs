using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EldaVex
{
    /// <summary>
    /// 获取最新产测文件信息请求参数
    /// </summary>
    [Serializable]
    public class ItestdataReq
    {
        /// <summary>
        /// 产品手掌机尺寸
        /// </summary>
        public string productSize { get; set; }

        /// <summary>
        /// 仪器编码
        /// </summary>
        public string instrumentCode { get; set; }

        /// <summary>
        /// 金板编码
        /// </summary>
        public string goldCode { get; set; }
    }

    /// <summary>
    /// 文件信息
    /// </summary>
    [Serializable]
    public class ItestdataFileInfo
    {
        /// <summary>
        /// 文件名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 文件链接
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 全路径链接
        /// </summary>
        public string fullUrl { get; set; }
        /// <summary>
        /// 文件MD5值
        /// </summary>
        public string md5 { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        public string  size { get; set; }
    }

    /// <summary>
    /// 获取最新产测文件信息返回结果
    /// </summary>
    [Serializable]
    public class ItestdataRsp
    {
        /// <summary>
        /// 文件信息
        /// </summary>
        public ItestdataFileInfo file { get; set; }

        /// <summary>
        /// 产测文件名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 产品手掌机尺寸
        /// </summary>
        public string  productSize { get; set; }

        /// <summary>
        /// 产测文件负责人
        /// </summary>
        public string  owner { get; set; }

        /// <summary>
        /// 产测文件版本号
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 仪器编码
        /// </summary>
        public string  instrumentCode { get; set; }

        /// <summary>
        /// 金板编码
        /// </summary>
        public string goldCode { get; set; }

        /// <summary>
        /// 最大路损值
        /// </summary>
        public string  maxLineLoss { get; set; }
        
        /// <summary>
        /// 产测文件描述
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 文件更新时间
        /// </summary>
        public string  gmtModified { get; set; }

        /// <summary>
        /// 返回路损需要下载的标志位
        /// </summary>
        public string lineLossTime { get; set; }

        /// <summary>
        /// This is a string like the other flags in this response, so callers compare its text
        /// rather than a bool.
        /// </summary>
        public string isCalibration { get; set; }

        /// <summary>
        /// This is kept as a string and is not parsed here.
        /// </summary>
        public string maintainTime { get; set; }
    }


    /// <summary>
    /// 标准参数请求参数
    /// </summary>
    [Serializable]
    public class StandardparamReq
    {
        /// <summary>
        /// 厂商模组型号
        /// </summary>
        public string manufacturerModel { get; set; }

        /// <summary>
        /// 模组编码
        /// </summary>
        public string deviceCode { get; set; }
    }

    /// <summary>
    /// 标准参数返回
    /// </summary>
    [Serializable]
    public class StandardparamRsp
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public StandardparamRspdata result { get; set; }
        /// <summary>
        /// 异常抛出。可空
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 异常描述。可空
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// 成功标识
        /// </summary>
        public bool success { get; set; }

       

    }


    /// <summary>
    /// 标准参数返回
    /// </summary>
    [Serializable]
    public class StandardparamRspdata
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 厂商模组型号
        /// </summary>
        public string manufacturerModel { get; set; }

        /// <summary>
        /// 模组编码
        /// </summary>
        public string deviceCode { get; set; }


        /// <summary>
        /// 校录文件名
        /// </summary>
        public string fileName { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public int version { get; set; }

        /// <summary>
        /// 备注 txt
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        public string modifier { get; set; }

        /// <summary>
        /// GMT创建时间
        /// </summary>
        public string gmtCreate { get; set; }

        /// <summary>
        /// GMT修改时间 
        /// </summary>
        public string gmtModified { get; set; }

        /// <summary>
        /// 校录文件下载链接 txt
        /// </summary>
        public string fileUrl { get; set; }

    }
    //GetGoldPlateParam 获取金板参数
    /// <summary>
    /// GetGoldPlateParam 获取金板参数，请求消息
    /// </summary>
    [Serializable]
    public class GoldParamReq
    { /// <summary>
      /// 金板编码
      /// </summary>
        public string goldCode { get; set; }
    }

    /// <summary>
    /// GetGoldPlateParam 获取金板参数，返回消息
    /// </summary>
    [Serializable]
    public class GoldParamRsp
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public GoldParamRspdata result { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string  errorMsg { get; set; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool success { get; set; }

    }

    /// <summary>
    /// 金板参数返回的消息
    /// </summary>
    [Serializable]
    public class GoldParamRspdata
    {
        /// <summary>
        /// The id is carried as a string. No numeric parsing happens in this type.
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 金板编码
        /// </summary>
        public string  goldCode { get; set; }
        /// <summary>
        /// 状态为1发布 status
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 产品的masterId variable 
        /// </summary>
        public string manufacturerModel { get; set; }
        /// <summary>
        /// 金板参数 json txt
        /// </summary>
        public string param { get; set; } 
        /// <summary>
        /// 最大路损
        /// </summary>
        public float maxLineLoss { get; set; }
        /// <summary>
        /// 最小路损
        /// </summary>
        public float minLineLoss { get; set; } 
        /// <summary>
        /// 版本
        /// </summary>
        public int version { get; set; } 
        /// <summary>
        /// 备注
        /// </summary>
        public string  memo { get; set; } 
        /// <summary>
        /// 修改人
        /// </summary>
        public string  modifier { get; set; } 
        /// <summary>
        /// 创建时间
        /// </summary>
        public string gmtCreate { get; set; } 
        /// <summary>
        /// 修改时间
        /// </summary>
        public string gmtModified { get; set; }
        /// <summary>
        /// 校录文件下载链接
        /// </summary>
        public string fileUrl { get; set; }
        
    }

    //SearchLineLoss 查询中心文件
     /// <summary>
    /// SearchLineLoss 查询中心文件，请求消息，请求消息
     /// </summary>
    [Serializable]
    public class LinelossReq
    {
        /// <summary>
        /// 金板编码
        /// </summary>
        public string goldCode { get; set; }
        /// <summary>
        /// 厂商模组型号
        /// </summary>
        public string manufacturerModel { get; set; }
        /// <summary>
        /// 仪器编码
        /// </summary>
        public string instrumentCode { get; set; }
        /// <summary>
        ///   端口号
        /// </summary>
        public string portNum { get; set; }
    }

    /// <summary>
    /// SearchLineLoss 查询中心文件，请求消息，返回消息
    /// </summary>
    [Serializable]
    public class LinelossRsp
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public LinelossRspdata result { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool success { get; set; }

        

    }
     /// <summary>
    /// SearchLineLoss 查询中心文件的返回消息
     /// </summary>
    [Serializable]
    public class LinelossRspdata
    {
        /// <summary>
        /// The id is held as a string, matching the other *Rspdata types.
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 校准文件名
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// 厂商模组型号
        /// </summary>
        public string manufacturerModel { get; set; }
        /// <summary>
        /// 产测仪器SN
        /// </summary>
        public string instrumentCode { get; set; }
        /// <summary>
        /// 金板SN
        /// </summary>
        public string goldCode { get; set; }
        /// <summary>
        /// 校准文件地址
        /// </summary>
        public string fileUrl { get; set; }
        /// <summary>
        /// 文件上传时间
        /// </summary>
        public string fileTime { get; set; }


    }


    //dsUploadLineLoss 上传路损，这个是oss私有文件功能，暂时不用
 /// <summary>
 /// dsUploadLineLoss 上传路损，这个是oss私有文件功能，暂时不用,请求消息
 /// </summary>
    [Serializable]
    public class LinelossaddReq
    {
        /// <summary>
        /// 金板编码
        /// </summary>
        public string goldCode { get; set; }
        /// <summary>
        /// 厂商模组型号
        /// </summary>
        public string manufacturerModel { get; set; }
        /// <summary>
        /// 仪器编码
        /// </summary>
        public string instrumentCode { get; set; }
        /// <summary>
        /// 路损文件名
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// 端口号
        /// </summary>
        public string portNum { get; set; }
        /// <summary>
        /// 文件生成时间
        /// </summary>
        public string fileTime { get; set; }
    }
    /// <summary>
    /// dsUploadLineLoss 上传路损，这个是oss私有文件功能，暂时不用,返回消息
    /// </summary>
    [Serializable]
    public class LinelossaddRsp
    {
        /// <summary>
        /// 返回结果
        /// </summary>
        public LinelossaddRspdata result { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string  errorMsg { get; set; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool success { get; set; }
       

    }
    /// <summary>
    /// dsUploadLineLoss 上传路损，这个是oss私有文件功能，暂时不用的返回消息
    /// </summary>
     [Serializable]
    public class LinelossaddRspdata
    {
        /// <summary>
        /// UUID txt
        /// </summary>
         public string id { get; set; }
        /// <summary>
        /// 校准文件名
        /// </summary>
         public string fileName { get; set; }
        /// <summary>
         /// 厂商模组型号
        /// </summary>
         public string manufacturerModel { get; set; }
        /// <summary>
         /// 产测仪器sn
        /// </summary>
         public string instrumentCode { get; set; }
        /// <summary>
         /// 金板sn
        /// </summary>
         public string  goldCode { get; set; }
        /// <summary>
         /// 文件端口
        /// </summary>
         public string portNum { get; set; }

    }

    /// <summary>
    /// 1.7新的文件上传，请求消息
    /// </summary>
    [Serializable]
    public class FileUploadReq
    {
       
       /// <summary>
       /// 业务ID
       /// </summary>
        public string bizId { get; set; }
        /// <summary>
        /// 产测仪器:instrumentCode/金板:goldCode/模块:deviceCode
        /// </summary>
        public string bizType { get; set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 是否是ie询问
        /// </summary>
        public string isIE { get; set; }
    }

    /// <summary>
    /// /// 1.7新的文件上传，返回消息
    /// </summary>
    [Serializable]
    public class FileUploadRsp
    {
        /// <summary>
        /// 如果isIEQuery=0不返回{x-oss-meta-name:12345566}，如果是1则返回X-Transfer-Cloud=0、{x-oss-meta-name ： 12445555}，
        /// </summary>
        public FileUploadRspresult result { get; set; }

        /// <summary>
        /// 异常抛出，可空
        /// </summary>
        public string errorCode { get; set; }
        /// <summary>
        /// 异常描述，可空
        /// </summary>
        public string errorMsg { get; set; }
        /// <summary>
        /// 成功否
        /// </summary>
        public string success { get; set; }

    }

    /// <summary>
    /// The [Serializable] attribute here and on the other types affects binary and SOAP formatters
    /// only. XmlSerializer ignores it and uses the public properties.
    /// </summary>
    [Serializable]
    public class FileUploadRspresult
    {
        /// <summary>
        /// The fields below are returned by the upload-request call and hold the credentials the
        /// client needs for the upload itself. Values arrive as strings and are used as given.
        /// </summary>
        public string ossAccessId { get; set; }

        public string  signature { get; set; }

        public string cloudKey { get; set; }

        public string policy { get; set; }

        /// <summary>
        /// This is the target the file is uploaded to. It is separate from the url later sent in
        /// FileUploadSaveReq.
        /// </summary>
        public string uploadUrl { get; set; }

        public string  qSignAlgorithm { get; set; }

        public string qKeyTime { get; set; }


        /// <summary>
        /// This is the one boolean in the result; every other field is a string. A missing value
        /// deserializes as false.
        /// </summary>
        public bool uploadCos { get; set; }
    }

    /// <summary>
    /// 1.7新的文件上传，保存文件请求消息，这个是1.7版才用的
    /// </summary>
    [Serializable]
    public class FileUploadSaveReq
    {

        /// <summary>
        /// bizId identifies the object the file is attached to. Its meaning depends on bizType, so
        /// the two must be set together.
        /// </summary>
        public string bizId { get; set; }
        /// <summary>
        /// 产测仪器:instrumentCode/金板:goldCode/模块:deviceCode
        /// </summary>
        public string bizType { get; set; }
        /// <summary>
        /// 新oss文件名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// These three fields mirror url, md5 and size in ItestdataFileInfo and are all strings.
        /// size is not a number here.
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// The MD5 travels as text, and its format is not checked in this type.
        /// </summary>
        public string md5 { get; set; }

        /// <summary>
        /// The size is carried as a string, so any arithmetic needs parsing by the caller.
        /// </summary>
        public string size { get; set; }
    }

    /// <summary>
    /// 1.7新的文件上传，保存文件返回消息，这个是1.7版才用的
    /// </summary>
    [Serializable]
    public class FileUploadSaveRsp
    {

        /// <summary>
        /// The whole result is a plain string, not a nested object like the other responses.
        /// </summary>
        public string result { get; set; }
        
    }


    /// <summary>
    /// 端口号与com口对应关系
    /// </summary>
    [Serializable]
    public class RFport2Com
    {
        /// <summary>
        /// 端口号com
        /// </summary>
        public string COMnum { get; set; }
        /// <summary>
        /// RF端口select add
        /// </summary>
        public string RFport { get; set; }
        /// <summary>
        /// 公母头get
        /// </summary>
        public string Honst { get; set; }
        /// <summary>
        /// 抓路损使用的donglecomnum，手动点击窗口是发Dongle
        /// </summary>
        public string Donglecomnum { get; set; }
    }

    /// <summary>
    /// There are fourteen fixed channel slots, one property each. Adding a channel means adding a
    /// property, and every value is kept as unparsed text.
    /// </summary>
    [Serializable]
    public class WIFI2_4LineLoss
    {
        /// <summary>
        /// A channel with no value stays null, so readers must treat null as "not measured" rather
        /// than zero.
        /// </summary>
        public string Channel1Value { get; set; }
        public string Channel2Value { get; set; }
        public string Channel3Value { get; set; }
        public string Channel4Value { get; set; }
        public string Channel5Value { get; set; }
        public string Channel6Value { get; set; }
        public string Channel7Value { get; set; }
        public string Channel8Value { get; set; }
        public string Channel9Value { get; set; }
        public string Channel10Value { get; set; }
        public string Channel11Value { get; set; }
        public string Channel12Value { get; set; }
        public string Channel13Value { get; set; }
        public string Channel14Value { get; set; }

       
    }

    /// <summary>
    /// Each member's numeric value comes from its position, so IQ is 0 and is what a default
    /// InitRFPara holds. Add new modes at the end only: inserting or reordering shifts the numbers
    /// stored by binary serialization, while XmlSerializer writes the member names, so renaming
    /// breaks saved XML.
    /// </summary>
    [Serializable]
    public enum RFTestMode
    {
        IQ,
        FPGAMode = IQ,
        IQ2010 = IQ,
        Itest,
        ITestMode = Itest,
        ESP,
        BEKEN,
        RFTestCMB = BEKEN,
        BK = BEKEN,
        Welzek,
        CW = Welzek,
        IQxstream,
        CMW500GSMode = IQxstream,
        Silicon,
        WifiRFGold = Silicon,
        CalrebexMode,
        PinCaliMode = CalrebexMode,
        CMW100_GSD,
        ITestCustomMode = CMW100_GSD,
        CMW100 = CMW100_GSD,
        WT208,
        WT208B,
        Telink,
        XR806,
        HSRPWM01,
        B_ForMCU2,
        B_ForMCU3,
        dongleBA_ForMCU,
        dongleBLE_ForMCU,
        CMW500,
        CMW500_Two,
        探针法,
        线损法,
        天线法,
        探针法TCPServer,
        测试夹具法,
        探针法REST,
        测试夹具法TCPServer,
        探针法REST_V1,
        // 008 界面用的别名：A_ForMCU 打开 IQ 仪器设置，B_ForMCU 打开 Itest 设置，Xstream 即 IQxstream，IQSilicon_ForMCU 即 Silicon，Beken 即 BEKEN
        A_ForMCU = IQ,
        B_ForMCU = Itest,
        Xstream = IQxstream,
        IQSilicon_ForMCU = Silicon,
        Beken = BEKEN
    }


    /// <summary>
    /// GoldPlate is 0, so an uninitialised InitRFPara.ChipType reads as GoldPlate rather than as
    /// "unset". Insert members only at the end.
    /// </summary>
    [Serializable]
    public enum TestObject
    {
        GoldPlate,
        NotGoldPlate,
        SecondaryPlatform,
        null_test,
        amt,
        mt8820c,
        FinishedProduct,
        rkTester,
        Donglet,
        // 008 界面用的别名：金板测试、连接测试板测试、二级平台即前三个（其标签为 Lang_GoldPlate/Lang_NoGoldPlate/Lang_SecondaryPlatform）
        金板测试 = GoldPlate,
        连接测试板测试 = NotGoldPlate,
        二级平台 = SecondaryPlatform
    }

    /// <summary>
    /// This is a struct, so assigning it copies every field, but RFport2ComList is a reference and
    /// the copies share one list. In default(InitRFPara) every string and the list are null,
    /// IsCloud is false and both enums hold their first member.
    /// </summary>
    [Serializable]
    public struct InitRFPara
    {
        public RFTestMode SelectedTestMode;
        public string InstrumentSN;
        /// <summary>
        /// These two fields are ordinary strings copied in at start-up. Nothing in this type
        /// validates them.
        /// </summary>
        public string loginurltmp;
        public string sftversiontmp;
        public string ChipPlatform;
        /// <summary>
        /// When this is false, the cloud-related fields may be left null.
        /// </summary>
        public bool IsCloud;
        public string InstrumentIP;
        public string LocalIP;
        public string ItestTCPServerPort;
        /// <summary>
        /// This is null unless the caller assigns a list, so check it before iterating.
        /// </summary>
        public List<RFport2Com> RFport2ComList;
        public string ProductModel;
        public string GoldPlateSN;
        public string Equipment;
        public TestObject ChipType;
        /// <summary>
        /// This is a string, not a bool, so any flag semantics are decided by whoever reads it.
        /// </summary>
        public string ForceRF;
    }

    /// <summary>
    /// 上传路损接口事需要的参数
    /// </summary>
    [Serializable]
    public struct UploadLineLossPara
    {
        /// <summary>
        /// Every field is a string reference, so default(UploadLineLossPara) has all four set to
        /// null.
        /// </summary>
        public string ProductModel;
        public string GoldPlateSN;
        public string InstrumentSN;
        public string SelectRFnum;
    }

 #region LogRFtest       
      /// <summary>
      /// Every field in this log record is a string, so dates and results are stored as
      /// preformatted text.
      /// </summary>
      [Serializable]
        public class LogRFtest
        {
            public  string orderCode { get; set; }
            public  string productmodel { get; set; }
            public  string sn { get; set; }
            public  string GoldPlateSN { get; set; }
            public  string GoldPlateVer { get; set; }
            /// <summary>
            /// This date is kept as text, and no format is enforced here.
            /// </summary>
            public  string linelossdate { get; set; }
            public  string InstrumentSN { get; set; }
            public  string standardparameterVer { get; set; }
            /// <summary>
            /// This is free text, so nothing in this type restricts which result values appear.
            /// </summary>
            public  string RFTestResult { get; set; }
            public  string ErrorMsg { get; set; }
        }
 #endregion

 /// <summary>
 /// The single-letter property names are the identifiers these results use. Keep them as they are,
 /// because renaming them changes any serialized form built from property names.
 /// </summary>
 public class RFtestResultData
 {
 #region IQxstream产测仪结果字段
     
     public string ca { get; set; }
     public string i  { get; set; }
     public string s  { get; set; }
     public string u  { get; set; }
     public string c  { get; set; }
     public string d  { get; set; }
     #endregion
 }

 public class TotalRFTestResultData
    {
        /// <summary>
        /// This starts as an empty list, so callers can add to it without a null check unless
        /// someone assigns null.
        /// </summary>
        public List<RFtestResultData> DataList { get; set; } = new List<RFtestResultData>();

        /// <summary>
        /// This starts empty rather than null, so string operations on a new instance do not throw.
        /// </summary>
        public string DutMac { get; set; } = string.Empty;
    }

    /// <summary>
    /// 平台项
    /// </summary>
    [Serializable]
    public class ChipPlatformItem
    {
        /// <summary>
        /// 芯片平台名
        /// </summary>
        [XmlElement("Name")]
        public string Name
        {
            // The XmlElement name is fixed at "Name", so renaming the property leaves the XML
            // format unchanged. Changing the attribute string breaks existing files.
            get; set;
        }
        /// <summary>
        /// 测试包名 用于检修界面给成品仪器下达产测包列表
        /// </summary>
        [XmlElement("Package")]
        public string Package
        {
            // Same rule as Name: "Package" is the element name in saved XML, whatever the property
            // is called.
            get; set;
        }
    }

    /// <summary>
    /// 多平台项
    /// </summary>
    [Serializable]
    public class ItestCustomChipPlatform
    {
        /// <summary>
        /// 芯片平台集合 在玩完初始化返回的集合
        /// </summary>
        [XmlArrayItem("ChipPlatformItem")]
        public List<ChipPlatformItem> ChipPlatformCollections
        {
            // The property has a public setter, so the list can be replaced or nulled after
            // construction.
            get;set;
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. Because the list already
        /// exists, deserializing adds the items to it, and a freshly built object serializes an
        /// empty collection instead of leaving the element out.
        /// </summary>
        public ItestCustomChipPlatform()
        {
            // Setting the property to null later drops the collection element from the XML output.
            ChipPlatformCollections = new List<ChipPlatformItem>();
        }
    }

    /// <summary>
    /// com口与端口号对应关系
    /// </summary>
    [Serializable]
    public struct Com2RFport
    {
        /// <summary>
        /// Com口
        /// </summary>
        public string Comname;
        /// <summary>
        /// RFport
        /// </summary>
        public string RFport;
    }

    /// <summary>
    /// 解决1.7不同项目实现功能接口。
    /// 参考1.4接口。
    /// </summary>
    [Serializable]
    public struct DocablePara
    {
        /// <summary>
        /// Com口
        /// </summary>
        public string Comname;
        /// <summary>
        /// RFport
        /// </summary>
        public string RFport;
    }
}
