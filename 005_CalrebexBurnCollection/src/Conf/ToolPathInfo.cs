namespace Calrebex.BurnCollection.Conf
{ 
    /// <summary>
    /// 工具类路径
    /// </summary>
    public class ToolPathInfo
    {
        /// <summary>
        /// BK7231N烧录工具
        /// </summary>
        public static readonly string BK7231NTool = @"ExternalTools\BK\7231N\bk_writer.exe";

        /// <summary>
        /// BK7231S烧录工具
        /// </summary>
        public static readonly string BK7231STool = @"ExternalTools\BK\7231S\bk_writer.exe";

        /// <summary>
        /// BL602烧录工具
        /// </summary>
        public static readonly string BL602Tool = @"ExternalTools\bflb_eflash_command_tool\bflb_eflash_loader.exe";

        /// <summary>
        /// 鼎昇烧录工具
        /// </summary>
        public static readonly string ECTool = @"ExternalTools\EigenCOMM\FlashToolCLI.exe";

        /// <summary>
        /// 乐鑫烧录工具
        /// </summary>
        public static readonly string EspTool = @"ExternalTools\efrxx\esptool.exe";

        /// <summary>
        /// NXP烧录工具
        /// </summary>
        public static readonly string NxpTool = @"ExternalTools\NXP\DK6Programmer.exe";

        /// <summary>
        /// RDA烧录工具
        /// </summary>
        public static readonly string Rda5981Tool = @"ExternalTools\RDA\DownloadCmd.exe";

        /// <summary>
        /// RTL8720烧录工具
        /// </summary>
        public static readonly string RTL8720Tool = @"ExternalTools\AmebaZ2\RTL8720.bat";

        /// <summary>
        /// RTL8762C烧录工具
        /// </summary>
        public static readonly string RTL8762CTool = @"ExternalTools\RTL8762C\mpcli.exe";

        /// <summary>
        /// 华大烧录工具
        /// </summary>
        public static readonly string UnicoreTool = @"ExternalTools\Unicore\ComDownload.exe";

        /// <summary>
        /// 芯意工具
        /// </summary>
        public static readonly string XinYiTool = @"ExternalTools\XinYi\DownloadShell.exe";

        /// <summary>
        /// RK3308烧录工具
        /// </summary>
        public static readonly string RK3308Tool = @"ExternalTools\AVS-RK3308\Android_Console_Tool.exe";

        /// <summary>
        /// 展锐烧录ISP
        /// </summary>
        public static readonly string UnisocLZ201Tool = @"ExternalTools\Unisoc\LZ201\CmdDloader.exe";

        /// <summary>
        /// JLink烧录工具
        /// </summary>
        public static readonly string JLinkTool = @"ExternalTools\efrxx\commander.exe";
        /// <summary>
        /// NRF5x烧录工具
        /// </summary>
        public static readonly string Nrf5xTool = @"ExternalTools\nrf5x\myrun.bat";

        /// <summary>
        /// Tlsrxxxx Png Tools
        /// </summary>
        public static readonly string TlsrTool = "ExternalTools\\tlsr82xx";

        /// <summary>
        /// TR6260烧录工具
        /// </summary>
        public static readonly string TR6260Tool = @"ExternalTools\TR6260\AMT_Basic_DownLoadnWriteId_LA.exe";

        /// <summary>
        /// BK3432烧录工具
        /// </summary>
        public static readonly string BK3432Tool = @"ExternalTools\BK\3432\bk_writer.exe";

        /// <summary>
        /// MT7682M烧录工具
        /// </summary>
        public static readonly string MT7682MTool = @"ExternalTools\MT7682M\CODA.exe";

        /// <summary>
        /// Mtk2625 烧录工具
        /// </summary>
        public static readonly string MtkDownloadTool = @"ExternalTools\MtkDownload\MtkDownload.exe";

        /// <summary>
        /// XR806烧录工具
        /// </summary>
        public static readonly string Xradiotech806Tool = @"ExternalTools\PhoenixMC\XR806\phoenixMC_cli.exe";

        /// <summary>
        /// RTL8720CS 烧录工具
        /// </summary>
        public static readonly string RTL8720CSTool = @"ExternalTools\AmebaD\1-10_MP_Image_Tool.exe";

        /// <summary>
        /// RTL8710BN 烧录工具 安保D 与 RTL8720CS 一致
        /// </summary>
        public static readonly string RTL8710BNTool = @"ExternalTools\AmebaD\1-10_MP_Image_Tool.exe";

        /// <summary>
        /// Each tool path is relative, so it resolves against the process working directory unless
        /// the caller builds a full path. Launching from another working directory makes the tools
        /// unreachable.
        /// </summary>
        public static readonly string PHY6222Tool = @"ExternalTools\PHY6222\PhyPlusKit.exe";

        /// <summary>
        /// RTL8720CSTool and RTL8710BNTool point to the same executable, so a change to one path
        /// should be checked against the other.
        /// </summary>
        public static readonly string HS6221CTool = @"ExternalTools\Onmicro\OmBleIsp.exe";
        /// <summary>
        /// ECR6600Tool 烧录工具
        /// </summary>
        public static readonly string ECR6600Tool = @"ExternalTools\ECR6600\EswinFlashToolForCalreBex.exe";
        /// <summary>
        /// FR8016HTool 烧录工具
        /// </summary>
        public static readonly string FR8016HTool = @"ExternalTools\FR8016H\freqchip_flash_tool.exe";
        /// <summary>
        /// BK7271Tool 烧录工具
        /// </summary>
        public static readonly string BK7271Tool = @"ExternalTools\BK\BK7271\bk_writer.exe";
    }
}
