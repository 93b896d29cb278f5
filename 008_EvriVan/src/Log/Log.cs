/*
 * Provides one shared NLog logger, created when the Log class is first used. If no NLog
 * configuration exists yet, a daily file target for Info and above is installed first.
 */
using Newtonsoft.Json;
using NLog;

namespace EvriVan.Log
{
    /// <summary>
    /// 程序日志（NLog），按天写到程序目录 logs 下
    /// </summary>
    public static class Log
    {
        public static Logger Logger { get; } = CreateLogger();

        private static Logger CreateLogger()
        {
            // A configuration that is already present, for example one loaded from NLog.config, is
            // left as it is.
            if (LogManager.Configuration == null)
            {
                var config = new NLog.Config.LoggingConfiguration();
                var file = new NLog.Targets.FileTarget("file")
                {
                    FileName = "${basedir}/logs/${shortdate}.log",
                    Layout = "${longdate} ${level:uppercase=true} ${message} ${exception:format=tostring}"
                };
                // Debug and Trace calls write nothing under this rule.
                config.AddRule(LogLevel.Info, LogLevel.Fatal, file);
                LogManager.Configuration = config;
            }
            return LogManager.GetLogger("EvriVan");
        }

        /// <summary>
        /// 写一行信息
        /// </summary>
        public static void SetInfo(string info)
        {
            Logger.Info(info);
        }

        /// <summary>
        /// 以JSON写一条记录（如LogBurnAuthorizeInfo）
        /// </summary>
        public static void SetInfo<T>(T info)
        {
            // A null argument is written as the text "null".
            Logger.Info(JsonConvert.SerializeObject(info));
        }
    }
}
