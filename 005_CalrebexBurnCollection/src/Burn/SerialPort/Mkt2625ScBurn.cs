namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// MT2625SC烧录（与Mtk2625同一下载工具，使用SC的cfg文件）
    /// </summary>
    public class Mkt2625ScBurn : Mtk2625Burn
    {
        public Mkt2625ScBurn()
        {
            cfgPath = @"ExternalTools\MtkDownload\cfg\mt2625sc_flash_download.cfg";
        }
    }
}
