/*
 * Base class for chip-specific burners. It gives them shared services: claiming a port during a
 * burn, validating burn inputs, and watching whether a device port is present. Ports being burned
 * are kept in a static list guarded by its own lock. AddPort must succeed before a burn, and
 * DelPort releases the port afterwards. Port watching has two layers. One static background task,
 * shared by all instances, refreshes the list of active ports every 500 ms while any port is
 * registered. Each StartCheckPort call also starts a per-instance task that compares PortName
 * against that list and raises PortInfoEvent when the presence state changes. PortName must be set
 * before StartCheckPort or StopCheckPort is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Event;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.UsbPort
{
    /// <summary>
    /// 通用硬烧录基类
    /// </summary>
    public class SpecifiedBurnBase : BurnBase, IBurnBase, IBurn
    {
        #region 公开属性
        /// <summary>
        /// COM端口 （检测串口在线使用）
        /// </summary>
        public string PortName { get; set; }
        #endregion

        #region 事件
        /// <summary>
        /// 通知端口信息的事件
        /// </summary>
        public event PortEventHandler PortInfoEvent;

        /// <summary>
        /// A single args object is reused for every event this instance raises. Handlers receive
        /// the same object each time, with IsExist and PortName overwritten.
        /// </summary>
        private PortEventArgs portArgs = new PortEventArgs();
        #endregion

        #region 私有变量
        /// <summary>
        /// 是否需要检测端口
        /// </summary>
        protected bool isNeedCheck = true;
        /// <summary>
        /// 检测端口任务
        /// </summary>
        static Task checkTask;
        /// <summary>
        /// 检测任务线程锁
        /// </summary>
        static object portCheckObj = new object();
        /// <summary>
        /// 是否正在检测端口
        /// </summary>
        static bool isChecking = false;
        /// <summary>
        /// 当前活跃端口
        /// </summary>
        static string[] currentPorts;
        /// <summary>
        /// 被检测的端口集合
        /// </summary>
        static List<string> checkPortList;

        /// <summary>
        /// 正在烧录的端口列表
        /// </summary>
        private static List<string> burningPorts = new List<string>();
        /// <summary>
        /// 烧录端口线程锁
        /// </summary>
        private static object buringObj = new object();

        /// <summary>
        /// 是否已经存在
        /// </summary>
        bool isExist;
        /// <summary>
        /// 是否进入烧录模式
        /// </summary>
        bool isWait;
        #endregion

        #region 公开方法
        /// <summary>
        /// 厂家烧录方式，已重写具体实现类
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        /// <param name="firmwareList"></param>
        /// <param name="toolRootPath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public virtual bool BurnFirmware(string port, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            // The default does nothing and reports failure with a null retMsg. Each burner
            // subclass overrides it with its own tool call.
            retMsg = null;
            return false;
        }

        /// <summary>
        /// 厂家烧录方式，已重写具体实现类
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="firmwareList"></param>
        /// <returns></returns>
        public virtual CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            // The default returns null. Subclasses override it to call their long overload with
            // the configured tool root.
            return null;
        }

        /// <summary>
        /// 开始检测端口
        /// </summary>
        /// <returns></returns>
        public virtual bool StartPortCheck() { return false; }

        /// <summary>
        /// 停止检查端口
        /// </summary>
        /// <returns></returns>
        public virtual bool StopPortCheck() { return false; }

        #endregion

        #region 端口占用、烧录
        /// <summary>
        /// 占用端口
        /// </summary>
        /// <param name="port">被占用的端口</param>
        /// <returns>是否占用成功</returns>
        protected bool AddPort(string port)
        {
            // The lock is static, so all burner instances share it. A port already in the list
            // cannot be claimed a second time, and the caller then returns PortIsUsed.
            lock (buringObj)
            {
                if (burningPorts.Exists(t => t == port))
                    return false;
                burningPorts.Add(port);
            }
            return true;
        }

        /// <summary>
        /// 释放端口
        /// </summary>
        /// <param name="port">需释放端口</param>
        protected void DelPort(string port)
        {
            lock (buringObj)
            {
                // Releasing a port that is not in the list does nothing, so DelPort can run from a
                // finally block even after a failed burn.
                if (burningPorts.Exists(t => t == port))
                    burningPorts.Remove(port);
            }
        }

        /// <summary>
        /// 开始端口检测
        /// </summary>
        /// <returns>是否成功开启</returns>
        protected bool StartCheckPort(ChipProductType prdType)
        {
            // Each PortName can be registered only once. A second StartCheckPort for the same port
            // returns false and starts no new watcher.
            lock (portCheckObj)
            {
                if (checkPortList == null)
                {
                    checkPortList = new List<string>();
                }
                if (checkPortList.Exists(p => p == PortName))
                {
                    return false;
                }

                // Registering the port keeps the shared poll loop running, because that loop runs
                // while checkPortList is non-empty.
                checkPortList.Add(PortName);
                //锁定原串口检测状态，使线程不停检测
                isNeedCheck = true;
                // Only one shared poll task exists at a time. If it is already running, adding the
                // port to the list is enough for it to be polled.
                if (!isChecking)
                {
                    //线程运行中时，直接修改关键参数即可。当线程结束，重新开启线程
                    checkTask = new Task(() =>
                    {
                        int i = 0;
                        // The inner loop refreshes currentPorts every 500 ms until the list is
                        // empty. The outer counter then allows two more passes, which end at once
                        // unless a port has been registered again meanwhile.
                        while (i < 3)
                        {
                            while (checkPortList.Count > 0)
                            {
                                currentPorts = CheckPortInfo(prdType);
                                System.Threading.Thread.Sleep(500);
                            }
                            i++;
                        }
                        // Clearing isChecking lets the next StartCheckPort create a fresh poll
                        // task.
                        isChecking = false;
                    });
                    checkTask.Start();
                    isChecking = true;
                }
            }

            //新开线程，避免等待
            Task t = new Task(() =>
            {
                // A port that is currently being burned counts as present. Otherwise the task
                // waits one second and queries the ports directly rather than relying on
                // currentPorts.
                if (burningPorts.Contains(PortName))
                {
                    isExist = true;
                }
                else
                {
                    //检查端口是否存在
                    System.Threading.Thread.Sleep(1000);
                    string[] ports = CheckPortInfo(prdType);
                    isExist = ports != null && ports.Contains(PortName);
                }
                //先通知端口的状态
                SendPortInfo(isExist);

                // From here on the watcher reads the currentPorts snapshot from the shared task
                // every 100 ms. It loops until StopCheckPort clears isNeedCheck.
                bool currentExist = isExist;
                int count = 0;//串口被移除前需多读8次
                while (isNeedCheck)
                {
                    // During a burn the device may disappear and reappear, so presence is not
                    // re-evaluated while the port is claimed.
                    if (burningPorts.Contains(PortName))
                    {
                        //正在烧录时，将不再重新查询活跃端口
                        isWait = true;
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        //不在烧录时，需要等待1秒后再去确认活跃端口
                        if (isWait)
                        {
                            isWait = false;
                            // After a burn, the one-second wait gives the shared 500 ms poll time
                            // to refresh currentPorts before it is trusted again.
                            System.Threading.Thread.Sleep(1000);
                        }

                        currentExist = currentPorts != null && currentPorts.Contains(PortName);
                        if (isExist != currentExist)
                        {
                            // A change is reported only on the ninth poll that disagrees with the
                            // last reported state, after count has climbed from 0 to 8. Count is
                            // reset only when a change is reported, so a disagreeing poll still
                            // counts toward it after agreeing polls in between.
                            if (count == 8)
                            {
                                count = 0;
                                isExist = currentExist;
                                SendPortInfo(currentExist);
                            }
                            else
                            {
                                count++;
                            }
                        }
                        System.Threading.Thread.Sleep(100);
                    }
                }
            });
            t.Start();

            return true;
        }

        /// <summary>
        /// 停止端口检测
        /// </summary>
        /// <returns>是否成功停止</returns>
        protected bool StopCheckPort()
        {
            // isNeedCheck is cleared before any check, so this instance's watcher loop stops even
            // when the method then returns false.
            isNeedCheck = false;
            if (checkPortList == null || checkPortList.Count <= 0)
            {
                return false;
            }
            lock (portCheckObj)
            {
                // Removing the port lets the shared poll task finish once no registered ports
                // remain. If the port was never registered, the method returns false.
                var del = checkPortList.FirstOrDefault(p => p == PortName);
                if (del == null)
                {
                    return false;
                }
                checkPortList.Remove(del);
            }

            return true;
        }

        /// <summary>
        /// 烧录入参校验
        /// </summary>
        /// <param name="portName">目标端口</param>
        /// <param name="toolPath">工具EXE地址</param>
        /// <param name="firmwareList">固件列表</param>
        /// <param name="retMsg">校验失败时的返回结果</param>
        /// <returns>校验是否通过</returns>
        protected bool IsInputParasCorrect(string portName, string toolPath,
            IList<FirmwareInfoModel> firmwareList, out BurnResultModel retMsg)
        {
            // The checks run in a fixed order and the first failure decides the code: port, then
            // firmware list, then every firmware file, then the tool executable.
            if (string.IsNullOrEmpty(portName))
            {
                return ReturnMessage(SerialPortCode.NoSerialPort, out retMsg);
            }
            if (firmwareList == null || firmwareList.Count == 0)
            {
                return ReturnMessage(CommonCode.NoFirmInfo, out retMsg);
            }
            foreach (var fw in firmwareList)
            {
                if (string.IsNullOrEmpty(fw.FilePath) || !new System.IO.FileInfo(fw.FilePath).Exists)
                {
                    return ReturnMessage(CommonCode.NoBurnFileExist, out retMsg);
                }
            }
            if (!new System.IO.FileInfo(toolPath).Exists)
            {
                return ReturnMessage(CommonCode.NoToolExe, out retMsg);
            }
            // On success retMsg is null, so callers must not read it unless validation failed.
            retMsg = null;
            return true;
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 发送使用中的端口 
        /// </summary>
        /// <param name="isExist">端口是否存在</param>
        private void SendPortInfo(bool isExist)
        {
            // The event is raised only when a handler is attached, and the sender is always null.
            if (PortInfoEvent != null)
            {
                portArgs.IsExist = isExist;
                portArgs.PortName = PortName;
                PortInfoEvent(null, portArgs);
            }
        }

        /// <summary>
        /// 查询当前可用端口
        /// </summary>
        /// <param name="prdType">芯片类型</param>
        /// <returns>当前端口信息</returns>
        private string[] CheckPortInfo(ChipProductType prdType)
        {
            // Only the two chip types below have a detection helper.
            if (prdType == ChipProductType.RockchipRK3308)
            {
                return UsbHelper.GetRK3308BootPort();
            }
            else if (prdType == ChipProductType.UnisocUIS8910DM)
            {
                return UsbHelper.GetUnisocLZ201Port();
            }
            // Any other type yields null. The watcher treats null as port absent.
            return null;
        }
        #endregion
    }
}
