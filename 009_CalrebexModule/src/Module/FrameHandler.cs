/*
 * Buffers received bytes and pulls typed frames out of them by matching against a partly filled
 * expected frame. It serves both request/reply exchanges and listeners for frames that arrive
 * unasked. OnReceived appends to the buffer, wakes every thread blocked in WaitFrame, then runs
 * each registered listener so it can take out the frames that match it. SendWaitFrame and
 * SendWaitMultiFrame clear the buffer, write the serialized request and then wait on the buffer's
 * monitor until TryTakeFrame finds a match or the time runs out. Listeners and waiters take frames
 * from the same buffer, so a frame removed by one is gone for the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Calrebex.Util;

namespace Calrebex.Module
{
    /// <summary>
    /// 帧的收发。收到的字节先放入缓存，再按帧类型的 FrameFormat 描述解析；
    /// 一帧与期望帧匹配是指期望帧中已赋值的字段（如帧头、版本、命令）都相同，且校验位正确。
    /// </summary>
    public class FrameHandler
    {
        /// <summary>
        /// 缓存上限，超过时丢弃最早的数据
        /// </summary>
        private const int MaxBufferSize = 65536;

        private readonly CommunicationServer server;

        /// <summary>
        /// Shared by the receiving thread and any waiting senders, and also the monitor object for
        /// Wait and PulseAll.
        /// </summary>
        private readonly List<byte> buffer = new List<byte>();

        /// <summary>
        /// Each entry is a closure bound to one expected frame and its handler.
        /// </summary>
        private readonly List<Action> frameHandlers = new List<Action>();

        internal FrameHandler(CommunicationServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// 发送一帧并等待与 expect 匹配的回复帧。
        /// 每次发送后最多等 receiveRetryTimes 次、每次 receiveRetryInterval 毫秒；
        /// 收不到时重发，共发 sendRetryTimes 次（0 为一直重发）；写失败立即返回 false。
        /// </summary>
        public bool SendWaitFrame<TSend, TRecv>(TSend send, TRecv expect, out TRecv recv, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            recv = default(TRecv);
            // Serialized once, so each retry resends the same bytes.
            byte[] data = CommunicationHelper.FrameToBytes(send);
            // With sendRetryTimes 0 this condition is always true, so only a matching reply or a
            // failed write ends the loop.
            for (int i = 0; sendRetryTimes == 0 || i < sendRetryTimes; i++)
            {
                // Clearing before each write stops leftover bytes, such as a late reply to an
                // earlier send, from matching this request.
                Clear();
                if (!server.ConnectEntity.Write(data, 0, -1))
                {
                    return false;
                }
                // Each WaitFrame blocks for up to receiveRetryInterval ms, so one send waits at
                // most receiveRetryTimes × interval, for example 5 × 300 = 1500 ms, before
                // resending. A receiveRetryTimes of 0 or less skips waiting entirely.
                for (int j = 0; j < receiveRetryTimes; j++)
                {
                    if (WaitFrame(expect, receiveRetryInterval, out recv))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 发送一帧并接收多个与 expect 匹配的回复帧，每帧交给 handler，由其返回值决定是否继续（见 ReceiveControl）。
        /// handler 结束接收时返回其结果；接收重试用完仍无结果时按 SendWaitFrame 的规则重发，最后返回 false。
        /// </summary>
        public bool SendWaitMultiFrame<TSend, TRecv>(TSend send, TRecv expect, Func<TRecv, ReceiveControl> handler, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval)
        {
            byte[] data = CommunicationHelper.FrameToBytes(send);
            for (int i = 0; sendRetryTimes == 0 || i < sendRetryTimes; i++)
            {
                Clear();
                if (!server.ConnectEntity.Write(data, 0, -1))
                {
                    return false;
                }
                // Counts timeouts and rejected frames since the last accepted frame, not since the
                // send.
                int retry = 0;
                while (retry < receiveRetryTimes)
                {
                    TRecv frame;
                    if (!WaitFrame(expect, receiveRetryInterval, out frame))
                    {
                        retry++;
                        continue;
                    }
                    switch (handler(frame))
                    {
                        case ReceiveControl.SUCCESS:
                        case ReceiveControl.Success:
                        case ReceiveControl.END:
                        case ReceiveControl.End:
                            return true;
                        case ReceiveControl.Fail:
                            return false;
                        case ReceiveControl.CONTINUE:
                        case ReceiveControl.Continue:
                        case ReceiveControl.ContinueReceive:
                            // Example with receiveRetryTimes 3: two timeouts, then a frame
                            // answered with Continue sets this back to 0, so three more misses are
                            // needed before a resend.
                            retry = 0;
                            break;
                        // Retry, RetryContinue, CatchRetry and any other value end up here. The
                        // frame has already been taken out of the buffer, so it will not be
                        // offered again.
                        default:
                            retry++;
                            break;
                    }
                }
            }
            // Reached only after every send is used up. Frames accepted earlier with Continue do
            // not make the result true.
            return false;
        }

        /// <summary>
        /// 发送一帧不等回复，写失败时重发，最多 sendRetryTimes 次（至少一次）
        /// </summary>
        public bool SendNoWait<T>(T frame, int sendRetryTimes)
        {
            return server.DataHandler.SendNoWait(CommunicationHelper.FrameToBytes(frame), sendRetryTimes);
        }

        /// <summary>
        /// 注册帧接收处理：收到与 frame 匹配的帧时调用 handler
        /// </summary>
        public void RegisterFrameReceivedHandler<T>(T frame, TyEventHandler<T> handler)
        {
            lock (frameHandlers)
            {
                frameHandlers.Add(() =>
                {
                    T received;
                    while (TryTakeFrame(frame, out received))
                    {
                        handler(server, received);
                    }
                });
            }
        }

        /// <summary>
        /// 清空接收缓存并取消所有帧接收处理
        /// </summary>
        public void Reset()
        {
            lock (frameHandlers)
            {
                frameHandlers.Clear();
            }
            Clear();
        }

        internal void Clear()
        {
            lock (buffer)
            {
                buffer.Clear();
            }
        }

        internal void OnReceived(byte[] data)
        {
            lock (buffer)
            {
                // Keeps only the newest bytes. Example: 65,000 buffered plus 1,000 new gives
                // 66,000, so the oldest 464 are dropped.
                buffer.AddRange(data);
                if (buffer.Count > MaxBufferSize)
                {
                    buffer.RemoveRange(0, buffer.Count - MaxBufferSize);
                }
                // Wakes all waiters, since each is looking for its own expected frame and only
                // that waiter can tell whether the new bytes complete it.
                Monitor.PulseAll(buffer);
            }
            List<Action> current;
            lock (frameHandlers)
            {
                current = new List<Action>(frameHandlers);
            }
            // Listeners run after the buffer lock is released; each TryTakeFrame takes the lock
            // again on its own, so a woken waiter and a listener can reach the buffer in either
            // order.
            foreach (Action action in current)
            {
                action();
            }
        }

        private bool WaitFrame<T>(T expect, int timeout, out T frame)
        {
            // Timing across wakeups keeps the total wait at timeout. A wakeup with no match waits
            // only for the time that is left.
            Stopwatch watch = Stopwatch.StartNew();
            lock (buffer)
            {
                while (!TryTakeFrame(expect, out frame))
                {
                    int remain = timeout - (int)watch.ElapsedMilliseconds;
                    if (remain <= 0)
                    {
                        return false;
                    }
                    // Monitor.Wait releases the buffer lock so OnReceived can append, and takes
                    // the lock back before the next check.
                    Monitor.Wait(buffer, remain);
                }
                return true;
            }
        }

        /// <summary>
        /// 从缓存中取出第一个与 expect 匹配的完整帧，连同它前面的数据一起移出缓存
        /// </summary>
        private bool TryTakeFrame<T>(T expect, out T frame)
        {
            lock (buffer)
            {
                // Trying every offset skips leading noise or a partial frame. Each call costs up
                // to one ParseFrame per buffered byte.
                for (int start = 0; start < buffer.Count; start++)
                {
                    int used;
                    // A positive result means a match, and used is the number of bytes the frame
                    // takes starting at start.
                    if (CommunicationHelper.ParseFrame(buffer, start, expect, out frame, out used) > 0)
                    {
                        // Example: start 4 and used 12 remove 16 bytes, so the 4 bytes before the
                        // frame are discarded with it.
                        buffer.RemoveRange(0, start + used);
                        return true;
                    }
                }
                frame = default(T);
                return false;
            }
        }
    }
}
