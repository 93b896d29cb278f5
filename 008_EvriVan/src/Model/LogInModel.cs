/*
 * Defines login data: a plain settings shape, the request and response for the user login call,
 * and a bindable model for the login form. The JsonProperty names on LogInModel match
 * LogInConfig's property names, so the same JSON can be read into either type. The response's
 * result is a public field of a library type rather than a property.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class LogInConfig
    {
        public string Account { get; set; }

        public string Password { get; set; }

        public bool RecordPwd { get; set; }

        public bool AutoLogin { get; set; }
    }

    public class UserLoginReq
    {
        public string username { get; set; }
        public string password { get; set; }
        public string token { get; set; }
    }

    public class UserLoginRsp : BaseResponse
    {
        public CalrebexCloudIfLib.UserLoginResult result;
    }

    public class LogInModel : ObservableObject
    {
        private string userName;
        /// <summary>
        /// Maps UserName to the Account key so it lines up with LogInConfig.Account.
        /// </summary>
        [JsonProperty("Account")]
        public string UserName
        {
            get { return userName; }
            set 
            {
                userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        private string passWord;
        /// <summary>
        /// Likewise, PassWord is written under Password to match LogInConfig.
        /// </summary>
        [JsonProperty("Password")]
        public string PassWord
        {
            get { return passWord; }
            set 
            {
                passWord = value;
                RaisePropertyChanged(() => PassWord);
            }
        }

        private bool recordPwd;
        [JsonProperty("RecordPwd")]
        public bool RecordPwd
        {
            get { return recordPwd; }
            set
            {
                recordPwd = value;
                RaisePropertyChanged(() => RecordPwd);
            }
        }

        private bool autoLogin;
        [JsonProperty("AutoLogin")]
        public bool AutoLogin
        {
            get { return autoLogin; }
            set
            {
                autoLogin = value;
                RaisePropertyChanged(() => AutoLogin);
            }
        }
        
    }
}
