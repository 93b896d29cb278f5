/*
 * Marks a method or property as an incoming-check item, with a display name and an ID string that
 * reflection-based code can read.
 */
namespace EvriVan.Model.Attribute
{
    /// <summary>
    /// 来料检测项：中文名与编号
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property)]
    public class IncomingChcekAttribute : System.Attribute
    {
        public IncomingChcekAttribute(string chName, string idName)
        {
            Ch_Name = chName;
            ID_Name = idName;
        }

        public string Ch_Name { get; set; }
        public string ID_Name { get; set; }
    }
}
