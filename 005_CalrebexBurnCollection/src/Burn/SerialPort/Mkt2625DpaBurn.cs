namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// MT2625DPA烧录（与Mtk2625同一下载工具，使用DPA的cfg文件）
    /// </summary>
    public class Mkt2625DpaBurn : Mtk2625Burn
    {
        public Mkt2625DpaBurn()
        {
            cfgPath = @"ExternalTools\MtkDownload\cfg\mt2625dpa_flash_download.cfg";
        }
    }
}
