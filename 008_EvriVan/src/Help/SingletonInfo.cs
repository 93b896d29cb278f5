/*
 * Keeps one shared SingletonInfo object holding the login user, factory, received SNs, board and
 * RF test objects. Every caller gets that same object from GetInstance, so a value set anywhere is
 * seen everywhere.
 */
using System.Collections.Generic;
using EvriVan.Model;

namespace EvriVan.Help
{
    /// <summary>
    /// 全局单例：登录用户与工厂、扫码/视觉收到的SN、工装板与RF测试实例
    /// </summary>
    public class SingletonInfo
    {
        /// <summary>
        /// Built once when the type is initialized. The two lists start empty, and Pinboard and
        /// RFTest stay null until something assigns them.
        /// </summary>
        private static readonly SingletonInfo instance = new SingletonInfo();

        /// <summary>
        /// Private, so GetInstance is the only way to reach an instance.
        /// </summary>
        private SingletonInfo()
        {
        }

        public static SingletonInfo GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 工厂编码
        /// </summary>
        public string factoryCode { get; set; }

        /// <summary>
        /// 工厂名称
        /// </summary>
        public string factoryName { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// 各通道的SN（视觉/自动化下发）
        /// </summary>
        public List<string> SNXList { get; set; } = new List<string>();

        /// <summary>
        /// 收到的单片数据
        /// </summary>
        public List<DatasItem> RecvSNDataList { get; set; } = new List<DatasItem>();

        /// <summary>
        /// 自动化工装板
        /// </summary>
        public Automatic_transfer_board.CalrebexAutomaticBoard Pinboard { get; set; }

        /// <summary>
        /// RF测试
        /// </summary>
        public VelraLin.RFbusiness RFTest { get; set; }
    }
}
