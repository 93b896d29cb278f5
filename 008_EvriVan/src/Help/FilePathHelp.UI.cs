/*
 * Builds the per-user paths for settings, statistics, login, incoming-check and license data, all
 * in one folder under the roaming application-data directory. A sibling folder holds the cloud API
 * log. Each call only recomputes a path and creates nothing, so the folder must exist before
 * anything is written there.
 */
using System;
using System.IO;

namespace EvriVan.Help
{
    /// <summary>
    /// 文件路径：界面的配置与数据文件放在 %APPDATA%\Calrebex\SYLEVEX（登录时建好），云接口日志在 %APPDATA%\Calrebex\CalrebexCloudAPI
    /// </summary>
    public static partial class FilePathHelp
    {
        /// <summary>
        /// Joins the application-data root, one fixed parent folder and name, so different names
        /// give sibling folders under the same parent.
        /// </summary>
        private static string AppDataDir(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Calrebex", name);
        }

        /// <summary>
        /// 系统设置（SettingModel XML）
        /// </summary>
        public static string SettingIniPath()
        {
            return Path.Combine(AppDataDir("SYLEVEX"), "Setting.xml");
        }

        /// <summary>
        /// 本地统计（LocalData XML）
        /// </summary>
        public static string LocalDataPath()
        {
            return Path.Combine(AppDataDir("SYLEVEX"), "LocalData.xml");
        }

        /// <summary>
        /// 登录信息（LogInModel JSON）
        /// </summary>
        public static string LogInConfigPath()
        {
            return Path.Combine(AppDataDir("SYLEVEX"), "LogIn.json");
        }

        /// <summary>
        /// 来料检设置（IncomingCheckModel XML）
        /// </summary>
        public static string IncomingSettingPath()
        {
            return Path.Combine(AppDataDir("SYLEVEX"), "IncomingSetting.xml");
        }

        /// <summary>
        /// 来料检项目（IncomingCheckItemModel XML）
        /// </summary>
        public static string IncomingItemSettingPath()
        {
            return Path.Combine(AppDataDir("SYLEVEX"), "IncomingItemSetting.xml");
        }

        /// <summary>
        /// 已导入License的目录
        /// </summary>
        public static string LicenseFilePath()
        {
            // Unlike the others this is a directory, not a file. GetLicenseList reads every file
            // in it.
            return Path.Combine(AppDataDir("SYLEVEX"), "License");
        }

        /// <summary>
        /// 云接口日志
        /// </summary>
        public static string CloudLogPath()
        {
            return Path.Combine(AppDataDir("CalrebexCloudAPI"), "CloudApi.log");
        }
    }
}
