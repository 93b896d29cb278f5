using System;
using System.Threading;

namespace Calrebex.IndependentAuthorize
{
    /// <summary>
    /// 雪花算法ID生成：41位毫秒时间戳 | 10位机器号 | 12位序列号。
    /// 状态为静态，每次 new Snowflake() 生成的ID在本进程内也不重复。
    /// </summary>
    public class Snowflake
    {
        private static readonly long Epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks / TimeSpan.TicksPerMillisecond;
        private static readonly object m_lock = new object();
        private static long m_lastTimestamp = -1;
        private static long m_sequence = 0;
        private readonly long m_workerId;

        public Snowflake(long workerId = 1)
        {
            m_workerId = workerId & 0x3FF;
        }

        public long GetId()
        {
            lock (m_lock)
            {
                long timestamp = Now();
                if (timestamp == m_lastTimestamp)
                {
                    m_sequence = (m_sequence + 1) & 0xFFF;
                    if (m_sequence == 0)
                    {
                        // 本毫秒序列号用完，等待下一毫秒
                        while ((timestamp = Now()) <= m_lastTimestamp)
                        {
                            Thread.Sleep(0);
                        }
                    }
                }
                else
                {
                    m_sequence = 0;
                }
                m_lastTimestamp = timestamp;
                return ((timestamp - Epoch) << 22) | (m_workerId << 12) | m_sequence;
            }
        }

        private static long Now()
        {
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }
    }
}
