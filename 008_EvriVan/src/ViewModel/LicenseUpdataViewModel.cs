/*
 * Lets the user pick a license file and activate it by verifying it and copying it into the
 * application's license folder. SelectFile stores the chosen path in LicensePath, which the view
 * is notified of. ActiveLicense then reads that path, verifies the text with
 * LicenseVerificationInfo, and checks the result in turn against the software identity, the
 * factory code the login step put in SingletonInfo, and the expiry time. Each failed check shows a
 * warning and stops before anything is copied.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using EvriVan.Model;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using EvriVan.Help;
using System.Windows.Forms;
using EvriVan.Help.LicenseVerification;
using Panuon.UI.Silver;
using EvriVan.Common;
using MessageBoxIcon = Panuon.UI.Silver.MessageBoxIcon;

namespace EvriVan.ViewModel
{
    /// <summary>
    /// License
    /// </summary>
    public class LicenseUpdataViewModel : ViewModelBase
    {
        #region Fields

        private string licensePath;
        #endregion

        #region Properties
        public string LicensePath
        {
            get
            {
                return licensePath;
            }
            set
            {
                licensePath = value;
                // Raising the change notification is what lets a bound view show the path
                // SelectFile just chose.
                RaisePropertyChanged(() => LicensePath);
            }
        }
        public LicenseUpdataViewModel()
        {
            // Starting empty makes ActiveLicense warn "License为空" until a file has been selected.
            LicensePath = string.Empty;
        }
        #endregion

        #region Commands
        private RelayCommand selectLicenseCommand;
        /// <summary>
        /// 选择
        /// </summary>
        public RelayCommand SelectLicenseCommand
        {
            get
            {
                // Until a command is assigned through the setter, each read builds a new
                // RelayCommand around SelectFile.
                if (selectLicenseCommand == null)
                    return new RelayCommand(SelectFile, false);
                return selectLicenseCommand;
            }
            set
            {
                selectLicenseCommand = value;
            }
        }

        private RelayCommand activeLicenseCommand;
        /// <summary>
        /// 激活
        /// </summary>
        public RelayCommand ActiveLicenseCommand
        {
            get
            {
                // Until a command is assigned through the setter, each read builds a new
                // RelayCommand around ActiveLicense.
                if (activeLicenseCommand == null)
                    return new RelayCommand(ActiveLicense, false);
                return activeLicenseCommand;
            }
            set
            {
                activeLicenseCommand = value;
            }
        }
        #endregion

        #region ICommand Functions
        /// <summary>
        /// 选择
        /// </summary>
        private void SelectFile()
        {

            // The filter lists both *.license and *.*, so any file can be chosen; RestoreDirectory
            // puts the working directory back after the dialog closes.
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择License",
                Filter = "LicenseFile|*.license;*.*",
                FileName = string.Empty,
                FilterIndex = 1,
                Multiselect = false,
                RestoreDirectory = true,
                DefaultExt = "license"
            };

            // LicensePath changes only on OK, so cancelling keeps the previous selection.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                LicensePath = dialog.FileName;
               
            }
        }

        /// <summary>
        /// 激活
        /// </summary>
        private void ActiveLicense()
        {
            if (string.IsNullOrEmpty(LicensePath))
            {
                Function.BroadcastNoticeError("License为空", "提示", 4, MessageBoxIcon.Warning);
                return;
            }
            // The whole file is read as text and passed to Verification with a fixed password; a
            // null result means the content could not be verified and goes to the "License信息异常"
            // warning below.
            string license = File.ReadAllText(LicensePath);
            LicenseVerificationInfo licenseVerificationInfo = new LicenseVerificationInfo();
            LicenseInfo licenseInfo = licenseVerificationInfo.Verification(license, "YOUR_LICENSE_PASSWORD");
            if (licenseInfo != null)
            {
                // The checks run in a fixed order: tool identity, then factory, then expiry. The
                // first mismatch decides which warning the user sees.
                if(!licenseInfo.SoftwareIdentity.Equals(SoftwareInfo.SftIdentity))
                {
                    Function.BroadcastNoticeError("不是该工具License", "提示", 4, MessageBoxIcon.Warning);
                    return;
                }
                // The factory code in SingletonInfo is the one logInFun stored after a successful
                // online login, so this check needs that login to have run first.
                if (!licenseInfo.FactoryCode.Equals(SingletonInfo.GetInstance().factoryCode))
                {
                    Function.BroadcastNoticeError("不是该工厂License", "提示", 4, MessageBoxIcon.Warning);
                    return;
                }
                // A license whose Expire is earlier than the current local time is rejected; one
                // expiring later today still passes.
                if (licenseInfo.Expire < DateTime.Now)
                {
                    Function.BroadcastNoticeError("License已过期", "提示", 4, MessageBoxIcon.Warning);
                    return;
                }
                // The license folder is created before the copy, because File.Copy needs the
                // target directory to exist.
                if (!Directory.Exists(FilePathHelp.LicenseFilePath()))
                {
                    Directory.CreateDirectory(FilePathHelp.LicenseFilePath());
                }
                string factoryCode = licenseInfo.FactoryCode;
                // Only these four factory codes with function code SYLEVEX_00001 lead to a copy;
                // any other license that passed the checks above ends with no copy and no message.
                switch (factoryCode)
                {
                    case "ebxvjpij":
                    case "mietenzi":
                    case "mfqjlcjy":
                    case "hzty":
                        if (licenseInfo.FunctionCode.Equals("SYLEVEX_00001"))
                        {
                            // The file keeps its own name in the license folder, so selecting
                            // D:\keys\a.license copies it to LicenseFilePath()\a.license.
                            File.Copy(LicensePath, FilePathHelp.LicenseFilePath() + "\\" + Path.GetFileName(LicensePath));
                        }
                        break;
                }

            }
            else
            {
                Function.BroadcastNoticeError("License信息异常", "提示", 4, MessageBoxIcon.Warning);
                return;
            }
        }
        #endregion
    }
}
