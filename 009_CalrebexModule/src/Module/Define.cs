using System;
using System.Collections.Generic;
using Calrebex.Model;

namespace Calrebex.Module
{
    /// <summary>
    /// 通用事件委托
    /// </summary>
    public delegate void TyEventHandler<T>(object sender, T data);

    /// <summary>
    /// 多帧接收时回调的返回值，决定是否继续接收：
    /// SUCCESS/Success/END/End 结束接收，结果为成功；Fail 结束接收，结果为失败；
    /// CONTINUE/Continue/ContinueReceive 接受此帧并继续接收，接收重试次数重新计算；
    /// Retry/RetryContinue/CatchRetry 不接受此帧，继续接收，计一次接收重试。
    /// </summary>
    public enum ReceiveControl
    {
        SUCCESS,
        Success,
        END,
        End,
        Fail,
        CONTINUE,
        Continue,
        ContinueReceive,
        Retry,
        RetryContinue,
        CatchRetry
    }

    /// <summary>
    /// 串口信号。Reset 接在 RTS 上，PinPD 接在 DTR 上；DSR、CTS 只能读。
    /// </summary>
    public enum SignalType
    {
        DSR,
        CTS,
        RTS,
        DTR,
        PinPD,
        Reset
    }

    /// <summary>
    /// 帧字段的类型。未标注的字段是 CheckRange（普通字段，在校验范围内）；
    /// Header/Constant 是帧头或常量；CheckBit/ActualCheck 是校验位或帧尾，不在校验范围内。
    /// 作为 ConvertFrameToBytes 的过滤条件时，NotHCCC 取除 Header、Constant、CheckBit、ActualCheck 以外的字段。
    /// </summary>
    public enum FrameFieldType
    {
        CheckRange,
        Header,
        Constant,
        CheckBit,
        ActualCheck,
        NotHCCC
    }

    /// <summary>
    /// 帧字段描述：字段按 FieldIndex 排列，长度为 Length，或由 LengthBy 指定的长度字段的值给出
    /// （长度字段的值计入其后除校验位外所有字段的字节数）。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FrameFormatAttribute : Attribute
    {
        public int FieldIndex { get; set; }

        public int Length { get; set; }

        public string LengthBy { get; set; }

        public FrameFieldType FieldType { get; set; }
    }

    /// <summary>
    /// 串口信号扩展（GetConnectExtensions&lt;IComPortSignal&gt;）
    /// </summary>
    public interface IComPortSignal
    {
        bool GetSignal(SignalType signal);

        void SetSignal(SignalType signal, bool value);

        void RegisterSerialPinChangedEventHandler(EventHandler<SerialSignalChangedEventArgs> handler);

        void RemoveSerialPinChangedEventHandler(EventHandler<SerialSignalChangedEventArgs> handler);
    }

    /// <summary>
    /// TCP服务端会话管理扩展（GetConnectExtensions&lt;ISessionManager&gt;）：写出的数据发给当前会话
    /// </summary>
    public interface ISessionManager
    {
        List<Session> GetAllSession();

        void SwitchCurrentSession(Session session);
    }
}
