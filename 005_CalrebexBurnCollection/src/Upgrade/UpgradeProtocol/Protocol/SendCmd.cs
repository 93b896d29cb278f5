namespace Calrebex.BurnCollection.Upgrade.UpgradeProtocol.Protocol
{
    /// <summary>
    /// Linux模组升级命令字（与WiFi模组同一命令字：0进入测试模式、14配置升级参数、15开始升级、16传输文件、17结束升级、10重启）
    /// </summary>
    public enum SendCmd : byte
    {
        /// <summary>
        /// 进入测试模式
        /// </summary>
        SendEnterTestMode = 0,

        /// <summary>
        /// 重启设备
        /// </summary>
        Reboot = 10,

        /// <summary>
        /// 配置升级参数
        /// </summary>
        ConfigUpgradeParas = 14,

        /// <summary>
        /// 开始升级
        /// </summary>
        StartUpgrade = 15,

        /// <summary>
        /// 传输文件数据
        /// </summary>
        TransferFileData = 16,

        /// <summary>
        /// 结束升级
        /// </summary>
        EndUpgrade = 17
    }
}
