using System;

namespace EvriVan.Model.Enum
{
    /// <summary>
    /// 自动化授权类型--根据此枚举调用不同的授权方法
    /// </summary>
    public enum AutomationTypeEnum
    {
        /// <summary>
        /// Members are grouped by authorization path: five work order modes followed by five token
        /// modes in the same order of scenarios.
        /// </summary>
        WorkOrder_traditional,     //工单模式-传统
        WorkOrder_newmode1,        //工单模式-以旧换新
        WorkOrder_newmode2,        //工单模式-以新换新
        WorkOrder_newmode3,        //工单模式-整机生产
        WorkOrder_newmode4,        //工单模式-跨工厂模式
        /// <summary>
        /// Token numbering starts at newmode1 for the traditional mode, so the suffix does not line
        /// up with the work order suffixes.
        /// </summary>
        Token_newmode1,            //Token模式-传统模式
        Token_newmode2,            //Token模式-以旧换新
        Token_newmode3,            //Token模式-以新换新
        Token_newmode4,            //Token模式-整机生产
        Token_newmode5,            //Token模式-跨工厂模式
        Integrator,                //集成商模式
        IntergratorMac,            //集成商模式-MAC
    }

    /// <summary>
    /// 烧录状态
    /// </summary>
    public enum BurnStateEnum
    {
        /// <summary>
        /// Start and end mark the span of a burn, while success and failed carry its outcome.
        /// </summary>
        BurnStart,      //开始烧录
        BurnEnd,        //结束烧录
        BurnSuccess,    //烧录成功运行
        BurnFailed,     //烧录失败运行
    }

    /// <summary>
    /// 协议串口连接操作
    /// </summary>
    public enum EnumOperate
    {
        Network,
        Disconnect,
    }

    /// <summary>
    /// 协议串口运行方式
    /// </summary>
    public enum EnumRun
    {
        Auto,
        Manual,
    }

    /// <summary>
    /// 烧录状态
    /// </summary>
    public enum EnumState
    {
        /// <summary>
        /// Lowercase and capitalized members are mixed, so string comparisons against these names
        /// must match case exactly.
        /// </summary>
        success,
        failed,
        Ongoing,
        Unongo,
    }

    /// <summary>
    /// RF测试类型
    /// </summary>
    public enum RFTestTypeEnum
    {
        IQ,
        Itest,
        ESP,
        BK,
    }

    /// <summary>
    /// Token类型
    /// </summary>
    public enum TokenTypeEnum
    {
        /// <summary>
        /// Member names are Chinese identifiers, so their string form is Chinese text.
        /// </summary>
        正常流程,
        以旧换新
    }

    /// <summary>
    /// 写入证书的KEY名称
    /// </summary>
    public enum WriteCertificateKeyEnum
    {
        /// <summary>
        /// Member names double as certificate key names, so renaming one changes the key that is
        /// written.
        /// </summary>
        deviceCertificate,
        privateKey

    }

}
