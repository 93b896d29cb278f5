/*
 * Holds one process-wide instance carrying each board's IO pin lists, created on the first
 * GetInstance call.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Automatic_transfer_board.Helper
{
    /// <summary>
    /// 单例模式
    /// </summary>
    public class SingletonInfo
    {
        //创建唯一对象
        private static SingletonInfo _singleton;
        public List<PinboardIO> PinboardIOList;//存储每个点板相应的IO

        private SingletonInfo()
        {
            PinboardIOList= new List<PinboardIO>();
        }
        public static SingletonInfo GetInstance()
        {
            // CompareExchange stores only the first instance when threads race; a losing thread's
            // new object is discarded.
            if (_singleton == null)
                System.Threading.Interlocked.CompareExchange(ref _singleton, new SingletonInfo(), null);
            return _singleton;
        }
    }
}
