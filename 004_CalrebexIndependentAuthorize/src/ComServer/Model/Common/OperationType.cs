/*
 * Operation kinds: single write or read, partitioned start, data and finish steps, and a CRC32
 * read.
 */
namespace Calrebex.IndependentAuthorize.ComServer.Model.Common
{
    /// <summary> 操作类型枚举定义 </summary>
    public enum OperationType
    {
        WRITE_ONCE,
        PARTITION_START,
        PARTITION_DATA,
        PARTITION_FINISH,
        READ_ONCE,
        READ_CRC32
    }
}
