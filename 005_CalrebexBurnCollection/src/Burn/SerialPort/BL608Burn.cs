namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// BL608硬烧录（与BL602同一烧录工具，芯片名称不同）
    /// </summary>
    public class BL608Burn : BL602Burn
    {
        protected override string ChipName => "bl608";
    }
}
