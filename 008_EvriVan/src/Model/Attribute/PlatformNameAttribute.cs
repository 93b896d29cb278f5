/*
 * Attaches one step name to a method; AllowMultiple keeps its default of false, so a method can
 * carry only one name.
 */
namespace EvriVan.Model.Attribute
{
    /// <summary>
    /// 工序步骤名：NewWay 按 SettingModel.NewPlatformName 的名字找带此特性的方法
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class PlatformNameAttribute : System.Attribute
    {
        public PlatformNameAttribute(string funName)
        {
            FunName = funName;
        }

        public string FunName { get; set; }
    }
}
