/*
 * Maps the YAML layout of an MT7682 tool configuration for YamlDotNet, giving every key explicitly
 * through an alias. The root holds a general section and three regions. Each region names an
 * address type and holds a list whose entries each wrap one rom under a rom key, which is why
 * RomClass sits between Region and Rom.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace Calrebex.BurnCollection.Model
{
    /// <summary>
    /// A region missing from the YAML leaves its property null.
    /// </summary>
    public class MktConfigModel
    {
        /// <summary>
        /// （.bin转burn.bin）封装成mt7682打包生产的MT7682_MP_Tool.cfg文件配置
        /// </summary>
        [YamlMember(Alias = "general", ApplyNamingConventions = false)]
        public General General { get; set; }

        /// <summary>
        /// main分区起始偏移地址
        /// </summary>
        [YamlMember(Alias = "main_region", ApplyNamingConventions = false)]
        public Region MainRegion { get; set; }

        /// <summary>
        /// nvdm分区起始偏移地址
        /// </summary>
        [YamlMember(Alias = "nvdm_region", ApplyNamingConventions = false)]
        public Region NvdmRegion { get; set; }
        
        /// <summary>
        /// nvdm retain分区起始偏移地址
        /// </summary>
        [YamlMember(Alias = "nvdm_retained_region", ApplyNamingConventions = false)]
        public Region NvdmRetainedRegion { get; set; }
    }

    /// <summary>
    /// Platform is the only member whose alias has the naming convention applied, so the key it
    /// matches depends on the convention the serializer or deserializer is built with; every other
    /// alias is used exactly as written.
    /// </summary>
    public class General
    {
        /// <summary>
        /// cfg文件版本
        /// </summary>
        [YamlMember(Alias = "config_version", ApplyNamingConventions = false)]
        public string ConfigVersion { get; set; }
        
        /// <summary>
        /// 芯片
        /// </summary>
        [YamlMember(Alias = "platform", ApplyNamingConventions = true)]
        public string Platform { get; set; }
    }

    /// <summary>
    /// File names the image and begin_address gives where it is written; both the address and the
    /// erase length are typed as int.
    /// </summary>
    public class Rom
    {
        /// <summary>
        /// 文件名字
        /// </summary>
        [YamlMember(Alias = "file", ApplyNamingConventions = false)]
        public string File { get; set; }
        
        [YamlMember(Alias = "name", ApplyNamingConventions = false)]
        public string Name { get; set; }
        
        /// <summary>
        /// 文件烧录时写入设备的地址
        /// </summary>
        [YamlMember(Alias = "begin_address", ApplyNamingConventions = false)]
        public int BeginAddress { get; set; }
        
        /// <summary>
        /// 设备擦除长度，为扇区的整数倍，实际擦除长度会上传到4K整数倍
        /// </summary>
        [YamlMember(Alias = "length", ApplyNamingConventions = false)]
        public int Length { get; set; }
    }

    public class RomClass
    {
        [YamlMember(Alias = "rom", ApplyNamingConventions = false)]
        public Rom Rom { get; set; }
    }

    public class Region
    {
        [YamlMember(Alias = "address_type", ApplyNamingConventions = false)]
        public string AddressType { get; set; }

        [YamlMember(Alias = "rom_list", ApplyNamingConventions = false)]
        public List<RomClass> RomList { get; set; }
    }

}
