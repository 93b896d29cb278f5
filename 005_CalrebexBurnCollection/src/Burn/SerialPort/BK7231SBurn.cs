using Calrebex.BurnCollection.Conf;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// BK7231S硬烧录（与BK7231N同一烧录工具，工具目录与芯片参数不同）
    /// </summary>
    public class BK7231SBurn : BK7231NBurn
    {
        protected override string ToolEnd => ToolPathInfo.BK7231STool;

        protected override string ChipName => "BK7231S";
    }
}
