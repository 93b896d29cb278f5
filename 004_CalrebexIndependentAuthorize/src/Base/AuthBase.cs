/*
 * Provides the shared plumbing for authorization flows. Progress is reported by filling one
 * reusable ProgressEventArgs and raising progressEvent. A failure becomes a false result after a
 * localized description is fetched from the cloud and the error code and text are stored in
 * m_info.
 */
using Calrebex.IndependentAuthorize.Event;
using Calrebex.IndependentAuthorize.MessageCodes;
using CalrebexCloudIfLib;

namespace Calrebex.IndependentAuthorize.Base
{
    public class AuthBase
    {
        public Info m_info = new Info();
        public ProgressEventArgs m_ProgressEventArgs = new ProgressEventArgs();

        public string m_requestId;

        public event ProgressEventHandler progressEvent;

        protected void SendProgressMessage(int code, int progress)
        {
            m_ProgressEventArgs.Code = code;
            m_ProgressEventArgs.Progress = progress;
            m_ProgressEventArgs.Message = MessageCode.GetMsg(code, Language());
            // The same args object is changed and raised for every message, with a null sender, so
            // a subscriber that keeps it sees later values.
            progressEvent?.Invoke(null, m_ProgressEventArgs);
        }

        protected void SendErrorMessage(int code, string exMsg)
        {
            m_ProgressEventArgs.Code = code;
            m_ProgressEventArgs.Progress = 100;
            m_ProgressEventArgs.Message = exMsg;
            progressEvent?.Invoke(null, m_ProgressEventArgs);
        }

        /// <summary>
        /// Always returns false, so callers can write return Error(...). The error is raised with
        /// progress 100 and code 0.
        /// </summary>
        protected bool Error(string errorCode, string exErrorMsg = "")
        {
            m_info.m_errCode  = errorCode;
            var rsp = CalrebexCloudIf.GetErrorCodeInfo(new GetErrorCodeInfoReq { code = m_info.m_errCode, lang = m_info.m_lang }, "1.0");

            if (rsp.success)
            {
                m_info.m_errMsg = rsp.result?.desc + " " + exErrorMsg;
            }
            else
            {
                m_info.m_errMsg = exErrorMsg;
            }
            SendErrorMessage(0, m_info.m_errMsg);
            return false;
        }

        public LANGUAGE Language()
        {
            // Only exactly "en" selects English; any other value, null included, gives Chinese.
            if (m_info.m_lang == "en")
            {
                return LANGUAGE.ENGLISH;
            }
            else
            {
                return LANGUAGE.CHINESE;
            }
        }
    }
}
