using System.Windows;

namespace EvriVan.Model
{
    /// <summary>
    /// 适配多语言
    /// </summary>
    public enum Language
    {
        /// <summary>
        /// Member names match two-letter language codes, so their string form can select a
        /// language.
        /// </summary>
        zh,
        en
    }
    /// <summary>
    /// 设备状态枚举
    /// </summary>
    public enum EnumStationStatus
    {
        /// <summary>
        /// fail is zero, so an unset status reads as failure.
        /// </summary>
        fail,
        Pass,

    }

    public enum ModularTypeEnum
    {
        WiFi,
        Ble,
        Zigbee,
        NB,
        GPRS
    }
    /// <summary>
    /// 无线模块设备Typeuuid密钥格式
    /// </summary>
    public enum KeyType
    {
        /// <summary>
        /// 预共享密钥
        /// </summary>
        psk

    }
    /// <summary>
    /// sn查询查询匹配方式
    /// </summary>
    public enum SnQueryKeyTypeEnum
    {
        /// <summary>
        /// sn序列号查询
        /// </summary>
        sn,

        /// <summary>
        /// mac地址查询
        /// </summary>
        mac
    }
    public enum PackCodeCreateTypeEnum
    {
        /// <summary>
        /// 系统自动创建
        /// </summary>
        Sys,

        /// <summary>
        /// 自定义创建
        /// </summary>
        Customize
    }

    /// <summary>
    /// 包带种类
    /// </summary>
    public enum PackageTypeEnum
    {
        /// <summary>
        /// 整盘装，包带卷标
        /// </summary>
        tape,

        /// <summary>
        /// 大包装，bt服务器电脑运行打包包标
        /// </summary>
        pack_big
    }

    public enum TcpReceiveDataEnum
    {
        QRData,//最新扫码数据
        QRDataReslutShow//返回结果
    }

    /// <summary>
    /// 烧录读取SN方式
    /// </summary>
    public enum ProductionInfoTypeEnum
    {
        /// <summary>
        /// SN
        /// </summary>
        SN, 

        /// <summary>
        /// Mac
        /// </summary>
        MAC,

        /// <summary>
        /// IMEI
        /// </summary>
        IMEI,
    }

    /// <summary>
    /// 日志导出单选框类型
    /// no_prompt，不再提示
    /// confirm，确认导出
    /// </summary>
    public enum RadioActionType
    {
        /// <summary>
        /// confirm is zero, so the default choice still asks before exporting.
        /// </summary>
        confirm, //确认型
        no_prompt,//不再提示型
    }

    /// <summary>
    /// 读档结果
    /// </summary>
    public enum ReadDataResult
    {
        Success,//读档成功
        NoData,//无数据
        NoExist,//文件不存在
    }
}
