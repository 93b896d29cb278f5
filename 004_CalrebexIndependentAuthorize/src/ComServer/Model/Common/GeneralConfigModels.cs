/*
 * Bodies for the general config area, whose operations all go through one shared command. Each
 * request class fixes its OperationType in a get-only type property, so choosing the class chooses
 * the operation. A value is written whole with WRITE_ONCE, or in pieces: PARTITION_START with the
 * total size, then PARTITION_DATA pieces each with an offset, then PARTITION_FINISH with a CRC32.
 */
namespace Calrebex.IndependentAuthorize.ComServer.Model.Common
{
    // 通用配置区的所有操作共用同一指令，模块按 type（OperationType）区分操作

    public class GeneralConfigWriteOnceReq
    {
        public OperationType type { get; } = OperationType.WRITE_ONCE;
        public string key { get; set; }
        public string value { get; set; }
    }

    public class GeneralConfigWriteOnceRsp
    {
        public bool ret { get; set; }
    }

    public class GeneralConfigPartitionStartReq
    {
        public OperationType type { get; } = OperationType.PARTITION_START;
        public string key { get; set; }
        public int size { get; set; }
    }

    public class GeneralConfigPartitionDataReq
    {
        public OperationType type { get; } = OperationType.PARTITION_DATA;
        public string key { get; set; }
        public string value { get; set; }
        public int offset { get; set; }
    }

    public class GeneralConfigPartitionFinishReq
    {
        public OperationType type { get; } = OperationType.PARTITION_FINISH;
        public string key { get; set; }
        /// <summary>
        /// crc32 is a signed int, so a checksum of 0x80000000 or above is carried as a negative
        /// number; for example, 0xFFFFFFFF is held as -1.
        /// </summary>
        public int crc32 { get; set; }
    }

    public class GeneralConfigReadOnceReq
    {
        public OperationType type { get; } = OperationType.READ_ONCE;
        public string key { get; set; }
    }

    public class GeneralConfigReadOnceRsp
    {
        public bool ret { get; set; }
        public string value { get; set; }
    }

    public class GeneralConfigReadCRC32Req
    {
        public OperationType type { get; } = OperationType.READ_CRC32;
        public string key { get; set; }
    }

    public class GeneralConfigReadCRC32Rsp
    {
        public bool ret { get; set; }
        public int crc32 { get; set; }
    }
}
