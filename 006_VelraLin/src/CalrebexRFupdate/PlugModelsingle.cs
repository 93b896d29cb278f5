namespace CalrebexRFupdate
{
    using System.Collections.Generic;

    /// <summary>
    /// 插件包记录：CalrebexRFpluginfos.json 中的一项
    /// </summary>
    public class PlugModelsingle
    {
        /// <summary>
        /// 包名，云端按此名查询版本
        /// </summary>
        public string Name { get; set; }

        public string FullName { get; set; }

        /// <summary>
        /// 本地已安装版本
        /// </summary>
        public string Version { get; set; }

        public string VersionPrincipal { get; set; }

        public string VersionDescription { get; set; }

        public string VersionRemark { get; set; }

        /// <summary>
        /// 包内插件及其所在文件夹
        /// </summary>
        public List<PlugInfo> PlugInfos { get; set; }
    }

    /// <summary>
    /// 插件信息
    /// </summary>
    public class PlugInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// 插件文件夹，相对于工作目录，如 "\\Itest\\"
        /// </summary>
        public string Path { get; set; }

        public string TypeName { get; set; }

        public string Version { get; set; }
    }
}
