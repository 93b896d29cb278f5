/*
 * Runs an incoming-inspection test of a wireless module over a serial port and exposes the
 * bindable settings, a start/stop command and the list of selected test items. The constructor
 * loads saved settings and check selections, fills the module-type choices and builds the item
 * list. Start picks a check object by module type, and Run<T> opens a new port connection of the
 * matching server type. In automatic mode a DSR pin change calls Implement<T>; in manual mode it
 * is called at once. Either way TestingProcess<T> runs on a task, calls the check method matched
 * to each item by its IncomingChcekAttribute ID and, in network mode, compares each reading with a
 * cloud record fetched by SN. ComServer, abstract_IncomingCheck, t and dy are shared across these
 * steps, and SaveConfig writes both models back as XML.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using EvriVan.Help;
using EvriVan.Model;
using EvriVan.Model.Attribute;
using EvriVan.Model.Enum;
using EvriVan.ModuleType;
using EvriVan.ModuleType.Ble;
using EvriVan.ModuleType.WiFi;
using EvriVan.ModuleType.Zigbee;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.Module.ProtocolServer.WiFiCom;
using NLog;
using System.Dynamic;

namespace EvriVan.ViewModel
{
    public class IncomingCheckViewModel : ViewModelBase
    {
        /// <summary>
        /// Last test task created by Implement&lt;T&gt;. SerilaChange&lt;T&gt; starts a new test
        /// only when this is null or completed, so a DSR edge during a test is ignored.
        /// </summary>
        private Task t;
        /// <summary>
        /// Start sets Ssid and Signal on this object from the chosen module's settings; for Zigbee,
        /// Ssid holds the channel. It is passed as the second argument to the check method whose ID
        /// is "SignalCheck".
        /// </summary>
        private dynamic dy = new ExpandoObject();
        /// <summary>
        /// Shared port connection. It is passed by ref to each check constructor, and Run&lt;T&gt;
        /// replaces it on every start, which is why Implement&lt;T&gt; builds the check object
        /// again afterwards.
        /// </summary>
        public ICommunicationServer ComServer;

        //模块
        public abstractIncomingCheck abstract_IncomingCheck;

        private RelayCommand startCommand;
        private RelayCommand checkBoxCommand;

        private IncomingCheckModel incomingcheckmodel;

        /// <summary>
        /// Holds the port name, module type, run and operate modes, baud rate and per-module signal
        /// settings; SaveConfig writes it to IncomingSettingPath.
        /// </summary>
        public IncomingCheckModel Incomingcheckmodel
        {
            get => incomingcheckmodel;
            set
            {
                incomingcheckmodel = value;
                RaisePropertyChanged(() => Incomingcheckmodel);
            }
        }

        private IncomingCheckItemModel incomingcheckitemmodel;

        /// <summary>
        /// Holds one bool per possible check and the SN; IsCheck turns its true bools into test
        /// items, and SaveConfig writes it to IncomingItemSettingPath.
        /// </summary>
        public IncomingCheckItemModel Incomingcheckitemmodel
        {
            get => incomingcheckitemmodel;
            set
            {
                incomingcheckitemmodel = value;
                RaisePropertyChanged(() => Incomingcheckitemmodel);
            }
        }

        private DeviceInfModel deviceInfmodel;

        /// <summary>
        /// TestItemlistCollections is the item list shown to the user; IsCheck rebuilds it and
        /// TestingProcess&lt;T&gt; updates each entry's state and results.
        /// </summary>
        public DeviceInfModel DeviceInfmodel
        {
            get => deviceInfmodel;
            set
            {
                deviceInfmodel = value;
                RaisePropertyChanged(() => DeviceInfmodel);
            }
        }

        private string runBtnContent;

        public string RunBtnContent
        {
            get => runBtnContent;
            set
            {
                runBtnContent = value;
                RaisePropertyChanged(() => RunBtnContent);
            }
        }

        private bool isRun;

        /// <summary>
        /// True only while TestingProcess&lt;T&gt; runs; while it is true, IsCheck refuses user
        /// changes to the selection.
        /// </summary>
        public bool IsRun
        {
            get => isRun;
            set
            {
                isRun = value;
                RaisePropertyChanged(() => IsRun);
            }
        }

        public IncomingCheckViewModel()
        {
            // The button text also serves as the run state: Start compares it with "开始" to decide
            // whether to start or stop.
            RunBtnContent = "开始";
            Incomingcheckmodel = new IncomingCheckModel();
            Incomingcheckitemmodel = new IncomingCheckItemModel();
            Incomingcheckmodel.SerialPortCmbList = new ObservableCollection<ComboboxInfoModel>();
            DeviceInfmodel = new DeviceInfModel();
            DeviceInfmodel.TestItemlistCollections = new ObservableCollection<DeviceInfItemModel>();

            //WiFi,蓝牙模块设置
            if (System.IO.File.Exists(FilePathHelp.IncomingSettingPath()))
            {
                // A saved file replaces the instance created above; if ReadConfig returns null, a
                // fresh model is used.
                Incomingcheckmodel = Function.ReadConfig<IncomingCheckModel>(FilePathHelp.IncomingSettingPath()) ??
                                     new IncomingCheckModel();
            }

            //检测项
            if (System.IO.File.Exists(FilePathHelp.IncomingItemSettingPath()))
            {
                Incomingcheckitemmodel = Function.ReadConfig<IncomingCheckItemModel>(FilePathHelp.IncomingItemSettingPath()) ??
                                         new IncomingCheckItemModel();
            }

            // The module-type list is rebuilt after loading, so the choices are always these five
            // fixed entries whatever the file held. Key follows list order from 0 to 4.
            Incomingcheckmodel.ModularTypeCmbList = new ObservableCollection<CmbModularTypeModel>();
            Incomingcheckmodel.ModularTypeCmbList.Add(new CmbModularTypeModel()
            {
                Enum = ModularTypeEnum.WiFi,
                Text = "WiFi",
                Key = 0
            });
            Incomingcheckmodel.ModularTypeCmbList.Add(new CmbModularTypeModel()
            {
                Enum = ModularTypeEnum.Ble,
                Text = "蓝牙",
                Key = 1
            });
            Incomingcheckmodel.ModularTypeCmbList.Add(new CmbModularTypeModel()
            {
                Enum = ModularTypeEnum.Zigbee,
                Text = "Zigbee",
                Key = 2
            });
            Incomingcheckmodel.ModularTypeCmbList.Add(new CmbModularTypeModel()
            {
                Enum = ModularTypeEnum.NB,
                Text = "NB",
                Key = 3
            });
            Incomingcheckmodel.ModularTypeCmbList.Add(new CmbModularTypeModel()
            {
                Enum = ModularTypeEnum.GPRS,
                Text = "GPRS",
                Key = 4
            });


            // Builds the first item list from the loaded selections; IsRun is still false here, so
            // the guard does not block it.
            IsCheck();
        }

        public RelayCommand StartCommand
        {
            // When no command was assigned, each read of the property creates a new RelayCommand
            // bound to Start.
            get { return startCommand ?? new RelayCommand(Start); }
            set => startCommand = value;
        }

        public RelayCommand CheckBoxCommand
        {
            // Calls IsCheck with check left at true, so changing a box during a run only sends the
            // message and leaves the list as it is.
            get { return checkBoxCommand ?? new RelayCommand(() => IsCheck()); }
            set => checkBoxCommand = value;
        }

        /// <summary>
        /// 根据检测项却选择检测项，并添加至测试项里面，
        /// </summary>
        /// <param name="check">是否已开始运行</param>
        private void IsCheck(bool check = true)
        {
            // Every public bool property of Incomingcheckitemmodel that is true becomes one item,
            // taking its display name and ID from the property's IncomingChcekAttribute and
            // starting in the Unongo state. Implement<T> passes false to skip this guard, because
            // it rebuilds the list just before the test sets IsRun.
            if (IsRun && check)
            {
                Messenger.Default.Send("运行过程中不禁止操作", "IncomingMsgShow");
                return;
            }

            DeviceInfmodel.TestItemlistCollections.Clear();
            var p = Incomingcheckitemmodel.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var info in p)
            {
                // Matching on the type name "Boolean" limits this to plain bool properties; a
                // bool? property has a different type name and is skipped.
                if (info.PropertyType.Name == "Boolean")
                {
                    if ((bool)info.GetValue(Incomingcheckitemmodel))
                    {
                        var deviceInfItemModel = new DeviceInfItemModel();
                        // A property without the attribute still gets an item, with a null name
                        // and ID.
                        IncomingChcekAttribute inch = info.GetCustomAttribute(typeof(IncomingChcekAttribute), true) as IncomingChcekAttribute;
                        deviceInfItemModel.TestName = inch?.Ch_Name;
                        deviceInfItemModel.IDName = inch?.ID_Name;
                        deviceInfItemModel.Enum_State = EnumState.Unongo;
                        DeviceInfmodel.TestItemlistCollections.Add(deviceInfItemModel);
                    }
                }
            }
        }

        //停止方法
        private void Stop()
        {
            // The port is stopped only if it is open. Resetting the text means the next Start call
            // starts a run again.
            if (ComServer.ConnectEntity.IsOpen)
            {
                ComServer.Stop();
            }

            RunBtnContent = "开始";
        }

        //运行按钮
        private void Start()
        {
            try
            {
                // With no port name selected, nothing happens and the button text stays as it was.
                if (string.IsNullOrEmpty(Incomingcheckmodel.ComPortName.Text))
                {
                    return;
                }
                //禁止按钮                
                if (RunBtnContent == "开始")
                {
                    // The text changes to "停止" before any connection is attempted. If Run<T> then
                    // cannot open the port, the text stays "停止", so the next press goes to Stop.
                    RunBtnContent = "停止";
                }
                else
                {
                    Stop();
                    return;
                }

                // Each branch fills dy with that module's two signal settings, creates its check
                // object and opens the port with the matching server type. NB and GPRS reuse the
                // WiFi settings, check and server. A value outside these five cases does nothing.
                switch (Incomingcheckmodel.ModularType.Enum)
                {
                    case ModularTypeEnum.WiFi:
                        dy.Ssid = Incomingcheckmodel.WiFiRssi;
                        dy.Signal = Incomingcheckmodel.WiFiSignal;
                        abstract_IncomingCheck = new IncomingCheckWiFi(ref ComServer);
                        Run<WiFiComServer>();
                        break;
                    case ModularTypeEnum.Ble:
                        dy.Ssid = Incomingcheckmodel.BleRssi;
                        dy.Signal = Incomingcheckmodel.BleSignal;
                        abstract_IncomingCheck = new IncomingCheckBle(ref ComServer);
                        Run<BleComServer>();
                        break;
                    case ModularTypeEnum.Zigbee:
                        dy.Ssid = Incomingcheckmodel.ZigbeeChannel;
                        dy.Signal = Incomingcheckmodel.ZigbeeSignal;
                        abstract_IncomingCheck = new IncomingCheckZigbee(ref ComServer);
                        Run<ZigbeeComServer>();
                        break;
                    //NB模块进来是Wifi模式
                    case ModularTypeEnum.NB:
                        dy.Ssid = Incomingcheckmodel.WiFiRssi;
                        dy.Signal = Incomingcheckmodel.WiFiSignal;
                        abstract_IncomingCheck = new IncomingCheckWiFi(ref ComServer);
                        Run<WiFiComServer>();
                        break;
                    //GPRS模式
                    case ModularTypeEnum.GPRS:
                        dy.Ssid = Incomingcheckmodel.WiFiRssi;
                        dy.Signal = Incomingcheckmodel.WiFiSignal;
                        abstract_IncomingCheck = new IncomingCheckWiFi(ref ComServer);
                        Run<WiFiComServer>();
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown, so it reaches whoever invoked the command.
                Console.WriteLine(e);
                throw;
            }
        }

        private void Run<T>() where T : class, ICommunicationServer, new()
        {
            try
            {               
                //提前新建一个，通讯后会把波特率更改了
                if (ComServer == null)
                {
                    // On the first run a connection is created only so that the Stop call below
                    // has an object to close.
                    ComServer = Function.ComConnect<T>(Incomingcheckmodel.ComPortName.Text, int.Parse(incomingcheckmodel.AuthorizeBaudRate))
                                as ICommunicationServer;
                }

                // After a short pause the previous connection is stopped before a new one is made
                // on the same port name. AuthorizeBaudRate must parse as an integer, or int.Parse
                // throws and the catch rethrows it.
                Thread.Sleep(5);
                ComServer.Stop();
                //新建一个serial
                ComServer = Function.ComConnect<T>(Incomingcheckmodel.ComPortName.Text, int.Parse(incomingcheckmodel.AuthorizeBaudRate)) as ICommunicationServer;
                // Start is tried only when the new connection is not already open. If it fails, a
                // message is sent and no test begins, in either mode.
                if (!ComServer.ConnectEntity.IsOpen && !ComServer.Start())
                {
                    Messenger.Default.Send("串口被占用或者找不到此串口，请检查！", "IncomingMsgShow");
                    return;
                }
                //检查模式是自动还是手动
                if (Incomingcheckmodel._EnumRun == EnumRun.Auto)
                {
                    // Removing the handler before adding it keeps a single handler when Start is
                    // pressed again in auto mode. In manual mode the handler is only removed, so
                    // pin changes no longer start tests.
                    ComServer.GetConnectExtensions<IComPortSignal>().RemoveSerialPinChangedEventHandler(SerilaChange<T>);
                    //注册事件,串口信号
                    ComServer.GetConnectExtensions<IComPortSignal>().RegisterSerialPinChangedEventHandler(SerilaChange<T>);
                }
                else
                {
                    ComServer.GetConnectExtensions<IComPortSignal>().RemoveSerialPinChangedEventHandler(SerilaChange<T>);
                    Implement<T>();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        private void SerilaChange<T>(object sender, SerialSignalChangedEventArgs e) where T : class, ICommunicationServer, new()
        {
            try
            {
                // Only DSR events count. DSR going high starts a test if none is pending, and DSR
                // going low clears the SN so the next device needs a new SN.
                if (!ComServer.ConnectEntity.IsOpen) return;
                if (e.EventType == Calrebex.Model.SerialSignalChange.DSR)
                {
                    if (ComServer.GetConnectExtensions<IComPortSignal>().GetSignal(SignalType.DSR))
                    {
                        if (t == null || t.IsCompleted)
                        {
                            Implement<T>();
                        }
                    }
                    else
                    {
                        Incomingcheckitemmodel.Sn = string.Empty;
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
        }

        /// <summary>
        /// 调用函数
        /// </summary>
        private void Implement<T>() where T : class, ICommunicationServer, new()
        {
            try
            {
                // The check object is rebuilt against the current ComServer, since Run<T> has
                // replaced the connection that Start gave to the first one.
                switch (Incomingcheckmodel.ModularType.Enum)
                {
                    case ModularTypeEnum.WiFi:
                        abstract_IncomingCheck = new IncomingCheckWiFi(ref ComServer);
                        break;
                    case ModularTypeEnum.Ble:
                        abstract_IncomingCheck = new IncomingCheckBle(ref ComServer);
                        break;
                    case ModularTypeEnum.Zigbee:
                        abstract_IncomingCheck = new IncomingCheckZigbee(ref ComServer);
                        break;
                    case ModularTypeEnum.NB:
                        abstract_IncomingCheck = new IncomingCheckWiFi(ref ComServer);
                        break;
                    case ModularTypeEnum.GPRS:
                        abstract_IncomingCheck = new IncomingCheckWiFi(ref ComServer);
                        break;
                }

                // The task is created unstarted and stored in t at once. A created but unstarted
                // task is not completed, so a DSR edge that comes before it runs cannot start a
                // second test.
                var task = new Task(TestingProcess<T>);
                t = task;
                ThreadPool.QueueUserWorkItem(a =>
                {
                    // Posting through the dispatcher context runs the list rebuild on the UI
                    // thread, which owns the bound collection, and starts the task only after that
                    // rebuild.
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(
                        System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        IsCheck(false);
                        task.Start();
                    }, null);
                });
                // The test runs on a pool task so the synchronous serial calls do not freeze the
                // window. It starts once the item list is rebuilt. IsRun is raised inside the task,
                // not here.
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
        }

        /// <summary>
        /// 测试过程
        /// </summary>
        private void TestingProcess<T>() where T : class, ICommunicationServer, new()
        {
            try
            {
                // IsRun is set first, and the finally block clears it on every exit, including the
                // early returns below.
                IsRun = true;
                // In network mode an empty SN ends the test before any port traffic, with every
                // item still in Unongo.
                if (Incomingcheckmodel._EnumOperate == EnumOperate.Network
                    && string.IsNullOrEmpty(Incomingcheckitemmodel.Sn))
                {
                    Messenger.Default.Send("SN为空,请输入SN号再进行开始", "IncomingMsgShow");
                    return;
                }

                //初始化连接
                Function.ResetModel<T>(ComServer as T);
                //初始化进入测试模式
                abstract_IncomingCheck.EnterTestMode();
                // In local mode this stays an empty model; the callbacks read it only in network
                // mode.
                var CloudIncomingInfo = new SnGetIncomingInfoModel();
                if (Incomingcheckmodel._EnumOperate == EnumOperate.Network)
                {
                    //是联网操作则获取来料信息
                    var snInfo = new SnInfo
                    {
                        sn = Incomingcheckitemmodel.Sn
                    };
                    CloudIncomingInfo = CalrebexCloudHelp.GetCloudIncomingInfoModel(snInfo);
                    // A failed cloud lookup ends the whole test before any item runs, and the
                    // message includes errorMsg.
                    if (!CloudIncomingInfo.success)
                    {
                        Messenger.Default.Send("云端返回失败,原因" + CloudIncomingInfo.errorMsg, "IncomingMsgShow");
                        return;
                    }
                }
               
                // For each item, every public instance method of the check is scanned, and each
                // one whose first IncomingChcekAttribute has a matching ID is invoked in turn on
                // this task. The item becomes Ongoing before the call, and the callback sets its
                // final state.
                foreach (var item in DeviceInfmodel.TestItemlistCollections)
                {
                    var m = abstract_IncomingCheck.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public);
                    foreach (var info in m)
                    {
                        object[] listAttribute = info.GetCustomAttributes(typeof(IncomingChcekAttribute), true);
                        if (listAttribute.Any())
                        {
                            if ((listAttribute[0] as IncomingChcekAttribute)?.ID_Name == item.IDName)
                            {
                                item.Enum_State = EnumState.Ongoing;
                                //信号值检测
                                if (item.IDName == "SignalCheck")
                                {
                                    // The SignalCheck method receives a three-argument callback
                                    // and dy. Its content shows the number when it is not zero,
                                    // otherwise the text; for example, num 3 shows "3", and num 0
                                    // with text "none" shows "none".
                                    if (ComServer.ConnectEntity.IsOpen)
                                    {
                                        info.Invoke(abstract_IncomingCheck,
                                            new object[] { (Action<string, bool,int>)((str, result, num) =>
                                                {
                                                    item.TestContent = num != 0 ? num.ToString() : str;
                                                    item.Enum_State = result ? EnumState.success : EnumState.failed;
                                                    item.TestResult = result ? "成功" : "失败";
                                                })
                                            , dy });
                                    }
                                }
                                else
                                {
                                    // Every other matched method receives a two-argument callback
                                    // of text and result. A method with a different parameter list
                                    // makes Invoke throw, which ends the loop through the catch
                                    // below.
                                    if (ComServer.ConnectEntity.IsOpen)
                                    {
                                        info.Invoke(abstract_IncomingCheck,
                                            new object[] { (Action<string, bool>)((str, result) =>
                                                {
                                                    item.TestContent = str;
                                                    if (Incomingcheckmodel._EnumOperate == EnumOperate.Network)
                                                    {
                                                        // The first cloud record's public properties are
                                                        // scanned, and the one whose attribute ID equals
                                                        // this item's ID supplies CloudtestContent as a
                                                        // string.
                                                        if (CloudIncomingInfo != null && CloudIncomingInfo?.result?.Count != 0)
                                                        {
                                                            ResultItem r1 = CloudIncomingInfo?.result?[0];
                                                            var proper = r1?.GetType()?
                                                                   .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);//属性
                                                            foreach (var t1 in proper)
                                                            {
                                                                var listA =
                                                                    t1.GetCustomAttributes(typeof(
                                                                        IncomingChcekAttribute), true);
                                                                if (listA.Any())
                                                                {
                                                                    if ((listA[0] as IncomingChcekAttribute)?
                                                                            .ID_Name == item.IDName)
                                                                    {
                                                                        item.CloudtestContent =
                                                                            t1.GetValue(r1, null)?.ToString();
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // A reading that reports the FFS or HomeKit authorisation
                                                        // flag is never compared with the cloud record.
                                                        if (str.Contains("读取到FFS授权标识") || str.Contains("读取到HomeKit授权标识"))
                                                        {//返回授权标识时，不需要进行校验
                                                            // Here the state is success even when result is
                                                            // false; only TestResult follows result.
                                                            item.Enum_State = EnumState.success;
                                                            item.TestResult = result ? "成功" : "失败";
                                                            item.CloudtestContent = "无需云端校验";
                                                        }
                                                        else if(!str.Contains("不需要检测"))
                                                        {
                                                            // The comparison is an exact string match. For
                                                            // example, a module reading "1.2.3" against cloud
                                                            // "1.2.3" is a success with TestResult from result;
                                                            // any difference, including a null cloud value,
                                                            // marks the item as failed.
                                                            if (item.CloudtestContent == item.TestContent)
                                                            {
                                                                item.Enum_State = EnumState.success;
                                                                item.TestResult = result ? "成功" : "失败";
                                                            }
                                                            else
                                                            {
                                                                item.Enum_State = EnumState.failed;
                                                                item.TestResult = "失败";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A reading containing "不需要检测" passes without any
                                                            // cloud comparison.
                                                            item.Enum_State = EnumState.success;
                                                            item.TestResult = "成功";
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // In local mode the result from the check alone
                                                        // decides the item.
                                                        item.Enum_State = result ? EnumState.success : EnumState.failed;
                                                        item.TestResult = result ? "成功" : "失败";
                                                    }
                                                }) });
                                    }
                                }
                            }
                        }
                    }
                }
                //检查模式是手动模式
                if (Incomingcheckmodel._EnumRun == EnumRun.Manual)
                {
                    // Manual mode closes the port and clears the SN after one pass. Auto mode
                    // keeps the port open for the next DSR edge.
                    Stop();
                    Incomingcheckitemmodel.Sn = string.Empty;
                }
            }
            catch (Exception e)
            {
                // Unlike the other methods, this one logs the exception and does not rethrow, so a
                // failing check does not escape the task. The finally block still clears IsRun.
                Console.WriteLine(e);
            }
            finally
            {
                IsRun = false;
            }
        }

        /// <summary>
        /// Both models are written as XML to the same paths the constructor reads, and
        /// FileMode.Create overwrites any earlier file.
        /// </summary>
        public void SaveConfig()
        {
            //保存wifi，蓝牙
            var data = Function.XmlSerialize<IncomingCheckModel>(Incomingcheckmodel);
            var fs = new System.IO.FileStream(FilePathHelp.IncomingSettingPath(), System.IO.FileMode.Create,
                System.IO.FileAccess.ReadWrite);
            var writer = new System.IO.StreamWriter(fs);
            writer.WriteLine(data);
            writer.Close();
            fs.Close();
            //保存检测项
            var data1 = Function.XmlSerialize<IncomingCheckItemModel>(Incomingcheckitemmodel);
            var fs1 = new System.IO.FileStream(FilePathHelp.IncomingItemSettingPath(), System.IO.FileMode.Create,
                System.IO.FileAccess.ReadWrite);
            var writer1 = new System.IO.StreamWriter(fs1);
            writer1.WriteLine(data1);
            writer1.Close();
        }

        public void ShowMsg(string msg, bool result)
        {
        }
    }
}
