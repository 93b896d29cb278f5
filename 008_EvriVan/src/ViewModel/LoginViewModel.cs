/*
 * Runs the login window's logic: it prepares per-user data folders, restores saved login settings,
 * and signs in either online through CalrebexCloudIf or offline. The constructor fills LogIn from
 * the saved JSON config and subscribes to an "AutoLogin" message that starts OnLineLogIn when
 * auto-login is enabled. OnLineLogIn calls logInFun, broadcasts the outcome to the view through
 * Messenger, and on success saves the settings. logInFun selects the server environment,
 * authenticates, and stores the user's factory code, factory name and username in SingletonInfo,
 * which the license activation later checks against.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Model;
using EvriVan.View;
using System;
using System.IO;
using System.Windows;
using CalrebexCloudIfLib;
using static EvriVan.Common.SoftwareInfo;

namespace EvriVan.ViewModel
{
    /// <summary>
    /// 登录
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        #region Fields

        private LogInModel logIn;

        #endregion

        #region Properties 
        public LogInModel LogIn
        {
            get
            {
                return logIn;
            }
            set
            {
                logIn = value;
                RaisePropertyChanged(() => LogIn);
            }
        }
        /// <summary>
        /// Holds the outcome of the most recent OnLineLogIn call and is false until one succeeds.
        /// </summary>
        public bool result { get; set; } = false;
        public LoginViewModel()
        {
            LogIn = new LogInModel();

            // The three folders under the roaming AppData directory are checked and created parent
            // first, so they exist before anything reads or writes inside them.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+"\\Calrebex"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex");
            }
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex\\CalrebexCloudAPI"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex\\CalrebexCloudAPI");
            }
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex\\SYLEVEX"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex\\SYLEVEX");
            }
            // Saved settings are restored only when the config file exists and parses to a
            // non-null model; otherwise LogIn keeps its defaults.
            if (File.Exists(FilePathHelp.LogInConfigPath()))
            {
                LogInModel logInModel = Function.JsontoModel<LogInModel>(FilePathHelp.LogInConfigPath());
                if (logInModel!=null)
                {
                    this.LogIn.AutoLogin = logInModel.AutoLogin;
                    this.LogIn.RecordPwd = logInModel.RecordPwd;
                    this.LogIn.UserName = logInModel.UserName;
                    // The stored password is DES-decrypted only when "remember password" was on
                    // and something was saved; otherwise the password field stays as LogInModel
                    // initialises it.
                    if(this.LogIn.RecordPwd&&!string.IsNullOrEmpty(logInModel.PassWord))
                    {
                        this.LogIn.PassWord = Function.DesDecrypt(logInModel.PassWord, "YOUR_KEY");
                    }
                }
            }
            // Auto-login waits for another component to send the "AutoLogin" message; the message
            // text is ignored, and only LogIn.AutoLogin decides whether a login starts.
            Messenger.Default.Register<string>(this, "AutoLogin",
            (msg) =>
            {
                if (this.LogIn.AutoLogin)
                {
                    OnLineLogIn();
                }
            });
        }
        #endregion

        #region Commands
        private RelayCommand onLineLogInCommand;
        /// <summary>
        /// 在线登录
        /// </summary>
        public RelayCommand OnLineLogInCommand
        {
            get
            {
                // Until a command is assigned through the setter, each read builds a new
                // RelayCommand around OnLineLogIn.
                if (onLineLogInCommand == null)
                    return new RelayCommand(OnLineLogIn, false);
                return onLineLogInCommand;
            }
            set
            {
                onLineLogInCommand = value;
            }
        }
        private RelayCommand outLineLogInCommand;
        /// <summary>
        /// 离线登录
        /// </summary>
        public RelayCommand OutLineLogInCommand
        {
            get
            {
                // Until a command is assigned through the setter, each read builds a new
                // RelayCommand around OutLineLogIn.
                if (outLineLogInCommand == null)
                    return new RelayCommand(OutLineLogIn, false);
                return outLineLogInCommand;
            }
            set
            {
                outLineLogInCommand = value;
            }
        }
        #endregion

        #region ICommand Functions
        /// <summary>
        /// 离线登录
        /// </summary>
        public void OutLineLogIn()
        {
            // The login window is told to collapse before IncomingCheckView opens, and ShowDialog
            // blocks here until that view closes.
            Messenger.Default.Send<string>("", "LoginMetroWindowCollapsed");
            IncomingCheckView incomingCheckView = new IncomingCheckView();
            incomingCheckView.ShowDialog();


        }
        /// <summary>
        /// 在线登录
        /// </summary>
        public void OnLineLogIn()
        {
             result = logInFun(LogIn.UserName, LogIn.PassWord);
            // The result is broadcast on both success and failure, so the view can react either
            // way.
            Messenger.Default.Send<bool>(result, "LogInViewResult");
            if (result)
            {
                string plainPwd = LogIn.PassWord;
                LogIn.PassWord = LogIn.RecordPwd ? Function.DesEncrypt(plainPwd, "YOUR_KEY") : string.Empty;
                Function.ModelToJson<LogInModel>(FilePathHelp.LogInConfigPath(), LogIn);
                LogIn.PassWord = plainPwd;
            }

        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool logInFun(string name, string password)
        {
            try
            {
                // Empty credentials are rejected locally with a message before any network call.
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
                {
                    Messenger.Default.Send<string>("错误信息：账号密码不能为空！", "LogInViewShowMsg");
                    return false;
                }

                // The configured login type picks the matching server environment; any value other
                // than Release, Preview or Daily falls back to RELEASE.
                if (ConfigLoginType == _LoginUrlType.Release)
                {
                    CalrebexCloudIf.SetUrlSftVer(SftVersion, SftName, CalrebexCloudIf._LoginUrlType.RELEASE);
                }
                else if (ConfigLoginType == _LoginUrlType.Preview)
                {
                    CalrebexCloudIf.SetUrlSftVer(SftVersion, SftName, CalrebexCloudIf._LoginUrlType.Preview);
                }
                else if (ConfigLoginType == _LoginUrlType.Daily)
                {
                    CalrebexCloudIf.SetUrlSftVer(SftVersion, SftName, CalrebexCloudIf._LoginUrlType.Daily);
                }
                else
                {
                    CalrebexCloudIf.SetUrlSftVer(SftVersion, SftName, CalrebexCloudIf._LoginUrlType.RELEASE);
                }


                UserLoginRspParas userLoginRspParas = CalrebexCloudIf.UserLogin(new UserLoginReqParas
                {
                    username = name,
                    password = password
                }, "1.0");
                // On a failed login, the server's error text is shown as it is and no user
                // information is fetched.
                if (!userLoginRspParas.success)
                {
                    Messenger.Default.Send<string>(userLoginRspParas.errorMsg, "LogInViewShowMsg");
                    return false;
                }
                GetUserInfoRsp getUserInfoRsp = CalrebexCloudIf.GetUserInfo(new GetUserInfoReq(), "1.0");
                // The null-conditional operators store null in the singleton when the user-info
                // response has no result, instead of throwing.
                SingletonInfo.GetInstance().factoryCode = getUserInfoRsp.result?.factoryCode;
                SingletonInfo.GetInstance().factoryName = getUserInfoRsp.result?.factoryName;
                SingletonInfo.GetInstance().username = getUserInfoRsp.result?.username;



                return true;
            }
            catch (Exception ex)
            {
                // Any exception during setup or the remote calls is written to the console and
                // treated as a failed login.
                Console.WriteLine(ex);
                return false;
            }
        }
        #endregion
    }
}
