using System.Runtime.InteropServices;

namespace Calrebex.BurnCollection.Model
{
    /// <summary>
    /// Pack = 1 keeps the fields unpadded so the struct matches the binary header byte for byte: 40
    /// bytes of fixed fields, the name ending at offset 40, then 24 private bytes, 64 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct ImageBinHeader
    {
        public uint magic; //magic start pattern
        public uint version; //image format version
        public ushort hchsum; //header checksum
        public ushort dchsum; // body checksum
        public uint dsize; //data size
        public uint load_addr; //RAM load address
        public uint entry_point; // Entry pointer
        public uint img_len; //image length
        public uint img_attr; // info and property of image
        public uint next_section_addr; // next image offset
        /// <summary>
        /// The fixed sizes are needed for marshalling, so the arrays must hold exactly 4 and 24
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] name; // image name
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] priv; // 40 ~ 63:  24 private bytes
    };
}
