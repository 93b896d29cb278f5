using Calrebex.BurnCollection.Conf;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// BK7271硬烧录（与BK7231N同一烧录工具，工具目录与芯片参数不同）
    /// </summary>
    public class BK7271Burn : BK7231NBurn
    {
        protected override string ToolEnd => ToolPathInfo.BK7271Tool;

        protected override string ChipName => "BK7271";
    }
}
