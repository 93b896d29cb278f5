/*
 * Shared base for burn tools: derived classes report progress, status codes and log text through
 * three events, and build their return values through ReturnMessage and ReturnResult. Each event
 * has one args object kept in a field and reused, so every raise overwrites the same instance
 * before handing it to subscribers. Events are raised with a null sender and skipped when nobody
 * has subscribed. A result is built in two steps: ReturnMessage fills a BurnResultModel and passes
 * a bool through, and ReturnResult copies both into the CommonResultModel handed to callers.
 */
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn
{
    /// <summary>
    /// 烧录工具类 基类
    /// </summary>
    public class BurnBase
    {
        /// <summary>
        /// 烧录进度事件
        /// </summary>
        public event ProgressEventHandler BurnProgressEvent;

        /// <summary>
        /// 烧录信息事件
        /// </summary>
        public event MessageEventHandler BurnMessageEvent;

        /// <summary>
        /// 烧录日志事件
        /// </summary>
        public event LogEventHandler BurnLogEvent;

        /// <summary>
        /// 错误信息
        /// </summary>
        protected string errMsg;

        /// <summary>
        /// 进度事件参数
        /// </summary>
        protected ProgressEventArgs progressArgs = new ProgressEventArgs();
        
        /// <summary>
        /// 信息事件参数
        /// </summary>
        protected MessageEventArgs messageArgs = new MessageEventArgs();

        /// <summary>
        /// 日志事件参数
        /// </summary>
        protected LogEventArgs logArgs = new LogEventArgs();

        #region ============类方法===========

        /// <summary>
        /// 统一发送进度
        /// </summary>
        /// <param name="progress"></param>
        protected void SendBurnProgress(int progress)
        {
            if (BurnProgressEvent == null)
            {
                return;
            }

            // The same progressArgs instance is passed on every call, so a handler that keeps the
            // object sees later progress values, not the one it was raised with.
            progressArgs.Progress = progress;
            BurnProgressEvent.Invoke(null, progressArgs);
        }

        /// <summary>
        /// 统一发送信息
        /// </summary>
        /// <param name="code">编码</param>
        protected void SendBurnMessage(int code)
        {
            if (BurnMessageEvent == null)
            {
                return;
            }
            messageArgs.Code = code;
            // Message text is looked up from the code at send time, so Code and Message in
            // messageArgs are set together on each call.
            messageArgs.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(code);

            BurnMessageEvent.Invoke(null, messageArgs);
        }

        /// <summary>
        /// 统一发送日志
        /// </summary>
        /// <param name="logData"></param>
        protected void SendBurnLog(string logData)
        {
            if (BurnLogEvent == null)
            {
                return;
            }

            logArgs.LogData = logData;
            BurnLogEvent.Invoke(null, logArgs);
        }

        /// <summary>
        /// 构建返回信息
        /// </summary>
        /// <param name="code">编码</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns></returns>
        protected bool ReturnMessage(int code, out BurnResultModel retMsg, bool ret = false, string errMsg = "")
        {
            // The return value is the ret argument, not derived from the code: ReturnMessage(code,
            // out r) yields false while ReturnMessage(code, out r, true) yields true; errMsg
            // becomes MessageDetail.
            retMsg = new BurnResultModel()
            {
                Code = code,
                Message = InfoCodeDescription.GetCurrentInfoCodeDesc(code),
                MessageDetail = errMsg
            };

            return ret;
        }

        /// <summary>
        /// 构建对外结果
        /// </summary>
        /// <param name="result"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        protected CommonResultModel ReturnResult(bool result, BurnResultModel retMsg)
        {
            return new CommonResultModel()
            {
                Success = result,
                Code = retMsg.Code,
                Message = retMsg.Message,
                MessageDetail = retMsg.MessageDetail
            };
        }
        #endregion
    }
}
