/*
 * Attaches one chip name to a pre-burn method; only one instance is allowed on each method.
 */
namespace EvriVan.Model.Attribute
{
    /// <summary>
    /// 预烧录方法对应的芯片名（按token的芯片名反射选取）
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class PrepareBurnAttribute : System.Attribute
    {
        public PrepareBurnAttribute(string funName)
        {
            FunName = funName;
        }

        public string FunName { get; set; }
    }
}
