/*
 * Parameter tree for an RF test tool: uppercase property names become JSON keys unchanged under
 * default serialization, with the ports and an attenuation value nested.
 */
namespace EvriVan.Model.BKRFTest
{
    /// <summary>
    /// BK RF测试工具（无仪器）的参数，序列化为JSON作命令行参数
    /// </summary>
    public class BKRFTestNoInstrument
    {
        public string CONFIG_PATH { get; set; }
        public PORT PORT { get; set; }
        public EXTERN EXTERN { get; set; }
        public string SN { get; set; }
    }

    public class PORT
    {
        public string DUT { get; set; }
        public string TESTER { get; set; }
    }

    public class EXTERN
    {
        public int ATTEN_SITE1_VALUE { get; set; }
    }
}
