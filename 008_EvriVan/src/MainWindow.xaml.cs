/*
 * Main window of the app. It picks the UI language and runs an update check before building the
 * window, then lays out a grid of BurnAuthorizeShowUc slot controls and fills each slot's port
 * combo box. The layout and port lists are driven through MvvmLight Messenger: the
 * "MultipleSwitchMsg" handler rebuilds them, and "SetAllPort" writes the combo selections back to
 * the settings file. Slot i in controls, entry i of SettingModel.IdtoPortList and entry i of
 * SingletonInfo.SNXList describe the same slot, so all three must be filled in the same order. On
 * load it registers title and dialog messages and shows pending cloud push notices; on closing it
 * saves local data and ends the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using EvriVan.Help;
using EvriVan.Model;
using EvriVan.UC;
using EvriVan.ViewModel;
using NLog;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using EvriVan.Common;
using System.IO;
using System.IO.Ports;
using EvriVan.View;
using PortBind;
using Calrebex.BurnCollection;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.Module.LogTool.Models;
using CalrebexCloudIfLib;
namespace EvriVan
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Slot controls in the order they were created, filled row by row. The position in this
        /// list is the slot index used to match saved ports (IdtoPortList[i]) and the "SN"
        /// numbering. It is recreated once in the constructor and cleared and refilled by each
        /// InitUcShow overload.
        /// </summary>
        public List<UC.BurnAuthorizeShowUc> controls;


        /// <summary>
        /// Window title captured in MainWindow_OnLoaded; the ReleaseV and PreviewV handlers always
        /// build main.Title from this value, so repeated messages replace the suffix instead of
        /// appending another.
        /// </summary>
        private string titleName;
        /// <summary>
        /// Call order matters: the language dictionary and the update check run before
        /// InitializeComponent, so the XAML is loaded with the chosen language resources. If the
        /// update installs, the process exits before any window is built.
        /// </summary>
        public MainWindow()
        {
            // Swaps the merged language dictionary and sets the cloud library's language before
            // any UI resource is looked up.
            InitLanguage();
            App.NewLoginRelease(false);
            // May end the process with Environment.Exit(0) when an update is downloaded and
            // installed; otherwise construction goes on.
            Updata();
            InitializeComponent();

            //打开本地记录
            TestRecordContainer.Open();


            // Must exist before the handlers below run, since both read and write it.
            controls = new List<BurnAuthorizeShowUc>();
            #region 系统设置项
            // Rebuilds the slot grid from the layout string and then fills each slot's port combo
            // box from the saved IdtoPortList. It is registered before "ReadConfig" is sent, so a
            // MultipleSwitchMsg sent while that Send call is still running is already handled
            // here; MvvmLight's Messenger calls its recipients synchronously.
            Messenger.Default.Register<SettingModel>(this, "MultipleSwitchMsg", (msg) =>
            {
                // An empty or null layout falls back to a single slot.
                if (string.IsNullOrEmpty(msg.MultipleSwitch))
                {
                    InitUcShow("1*1");
                }
                else
                {
                    InitUcShow(msg.MultipleSwitch); //如果设置读取存在
                }

                // In this mode the combo items are "PortName-PortSN" pairs, and a saved entry is
                // matched by its serial-number part, so a slot keeps its device even if the port
                // name changes. Example: saved "COM3-ABC" and a device with SN "ABC" now on COM7
                // gives the combo text "COM7-ABC".
                if (msg.ComPortIDShow)
                {

                    List<PortInfo> list1 = new List<PortInfo>();
                    // Fills list1 with the port/serial-number pairs; the list starts empty, so
                    // only what this call adds is offered.
                    PortBindSN.GetPortSNPairs(ref list1, true);
                    // Only indexes that have both a saved entry and a slot are touched: extra
                    // saved entries are ignored, and slots past the saved list keep the combo
                    // items from their own construction.
                    for (int i = 0; i < msg.IdtoPortList.Count; i++)
                    {
                        if (controls.Count > i)
                        {
                            try
                            {
                                // The blank first item lets the user leave a slot without a port.
                                controls[i].ComboBoxPort.Items.Clear();
                                controls[i].ComboBoxPort.Items.Add(string.Empty);
                                foreach (PortInfo p in list1)
                                {
                                    controls[i].ComboBoxPort.Items.Add(p.PortName + "-" + p.PortSN);
                                }

                                // Entries without "-" are skipped, so a slot saved in plain-name
                                // mode gets no selection here.
                                if (msg.IdtoPortList[i].Contains("-"))
                                {
                                    // Takes the text after the first "-" as the serial number to
                                    // look up; if no current port has that SN, the combo stays
                                    // unselected.
                                    PortInfo portInfo = list1.Find((p) => { return p.PortSN == msg.IdtoPortList[i]?.Split('-')[1]; });
                                    if (portInfo != null)
                                    {
                                        controls[i].ComboBoxPort.Text = portInfo.PortName + "-" + portInfo.PortSN;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // The error is written to the console and then rethrown, so it
                                // still leaves the message handler.
                                Console.WriteLine(e);
                                
                                throw;
                            }
                           

                        }
                    }
                }
                else
                {
                    // Plain mode: combo items are the bare port names the system reports, and the
                    // saved text is put back as is, even if that port is not present now.
                    string[] ports = SerialPort.GetPortNames();
                    //读取配置文件中port name对于的id 号，到id对于rfports 分配port口
                    for (int i = 0; i < msg.IdtoPortList.Count; i++)
                    {
                        if (controls.Count > i)
                        {
                            controls[i].ComboBoxPort.Items.Clear();
                            controls[i].ComboBoxPort.Items.Add(string.Empty);
                            foreach (string p in ports)
                            {
                                controls[i].ComboBoxPort.Items.Add(p);
                            }

                            // Setting Text to the saved name selects the matching item when it is
                            // in the list.
                            controls[i].ComboBoxPort.Text = msg.IdtoPortList[i];
                        }
                    }
                }
            });

            //读取配置文件
            Messenger.Default.Send(string.Empty, "ReadConfig");

            //保存所有控件的设置
            Messenger.Default.Register<SettingModel>(this, "SetAllPort", (msg) =>
            {
                // The saved list is rebuilt from scratch so that entry i is always the combo text
                // of controls[i].
                msg.IdtoPortList.Clear();
                foreach (var item in controls)
                {
                    if (msg.IdtoPortList == null)
                    {
                        msg.IdtoPortList = new List<string>();
                    }

                    // The combo's visible text is stored, in "PortName-PortSN" form or as a bare
                    // port name depending on which mode filled it.
                    msg.IdtoPortList.Add(item.ComboBoxPort.Text);
                    //保存ID相应的PORT
                    string s = Function.XmlSerialize<SettingModel>(msg);
                    // FileMode.Create truncates the file, and this runs once per slot inside the
                    // loop, so after the last pass the file holds the complete list. With no
                    // slots, the file is not written at all.
                    StreamWriter strwt = new StreamWriter(new FileStream(FilePathHelp.SettingIniPath(), FileMode.Create, FileAccess.ReadWrite));
                    strwt.WriteLine(s);
                    strwt.Close();
                }
            });
            #endregion
        }
        /// <summary>
        /// Replaces the current language ResourceDictionary and tells both the burn library and the
        /// cloud library which language to use.
        /// </summary>
        private void InitLanguage()
        {

           ResourceDictionary myDictionary = new ResourceDictionary();
            String LanguageResourceDictionary = string.Empty;
            //移除语言字典，这里获取到字典集合之后在此集合中进行再次检索
            Application.Current.Resources.MergedDictionaries.Remove(Application.Current.Resources.MergedDictionaries.Last());
            // Only the exact value "zh-cn" picks Chinese; any other value, or a missing key
            // (null), falls to English.
            if (ConfigurationManager.AppSettings["defalueLanguage"] == "zh-cn")
            {
              
                LanguageResourceDictionary = "Language/zh-cn.xaml";
                BurnBaseInfo.CurrentLanguage = Calrebex.BurnCollection.Enums.LanguageType.Chinese;//语言类型 CN
                CalrebexCloudIf.SetLanguage(CalrebexCloudIf._lang.CN);
            }
         
            else
            {
                LanguageResourceDictionary = "Language/en-us.xaml";
                BurnBaseInfo.CurrentLanguage = Calrebex.BurnCollection.Enums.LanguageType.English;//语言类型 usa
                CalrebexCloudIf.SetLanguage(CalrebexCloudIf._lang.USA);
            }
            // A relative Uri is resolved against the application, so the dictionary is loaded from
            // the Language folder.
            myDictionary.Source = new Uri(LanguageResourceDictionary, UriKind.RelativeOrAbsolute);
            // Added last, it takes precedence in resource lookup over the dictionaries merged
            // earlier.
            Application.Current.Resources.MergedDictionaries.Add(myDictionary);
        }
        /// <summary>
        /// Runs the update dialog at startup and exits the process when a new version has been
        /// downloaded and installed.
        /// </summary>
        private void Updata()
        {
            CalrebexCloudIf._LoginUrlType loginUrlType =  CalrebexCloudIf._LoginUrlType.cn;
            // A Release login type points the updater at the cn endpoint; any other value points
            // it at pre. The value set on the line above is always replaced here.
            loginUrlType = (SoftwareInfo.ConfigLoginType ==
                            EvriVan.Common.SoftwareInfo._LoginUrlType.Release)
                ? CalrebexCloudIf._LoginUrlType.cn
                : CalrebexCloudIf._LoginUrlType.pre;
           // Disposed when the block ends, whether or not an update was applied.
           using (var sftUpdate = new Calrebex.Module.SftUpdate_en(SoftwareInfo.SftVersion,
                       SoftwareInfo.SftIdentity, SoftwareInfo.SftName,
                       loginUrlType))
           {
               sftUpdate.ShowDialog();
               // Install is tried only after a successful download; when either step fails,
               // startup carries on with the current version.
               if (sftUpdate.GetDownloadResult())
               {
                   sftUpdate.Install();
                   if (sftUpdate.GetInstallResult())
                   {
                       // Exits with code 0 so the installed version can take over.
                       Environment.Exit(0);
                   }
               }
           } 
          
        }

        /// <summary>
        /// Registers the handlers that need the loaded window (dialogs, title changes) and starts
        /// the query for cloud push notices.
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {

            
            // Shows the fixed release notes of this build in a non-blocking Metro dialog.
            Messenger.Default.Register<string>(this, "EditionShow", (msg) =>
            {
                DialogManager.ShowMessageAsync(GetWindow(this) as MetroWindow, "版本说明2.7.2",
                    "1.wifi来料检增加FFS检验\n2." +
                    "支持奕斯伟模组产测\n3." +
                    "BK7231N平台烧录速率支持3M\n4." +
                    "瑞昱双自动化底板导入\n5." +
                    "TY004RF产测固件切换\n6." +
                    "瑞昱取消RF跳站功能" +
                    "\n7." +
                    "拼板烧录功能优化\n8." +
                    "zigbee模块泰凌微相关芯片平台烧录工具更新\n9.叠板功能只放到自动化线");
            });

            // Preview builds get a warning suffix on the title at load time.
            if (SoftwareInfo._LoginUrlType.Preview == SoftwareInfo.ConfigLoginType)
            {
                main.Title = this.Title + "(预发版本切勿外传,后果自负)";
            }
            // Read after the preview check, so it reflects the title as it is at this point.
            titleName = this.Title;
            // ReleaseV and PreviewV switch the title suffix at run time between the live-version
            // and preview-version text.
            Messenger.Default.Register<string>(this, "ReleaseV", (msg) =>
            {
                main.Title = titleName + "(线上版本)";
            });
            Messenger.Default.Register<string>(this, "PreviewV", (msg) =>
            {
               main.Title = titleName + "(预发版本切勿外传,后果自负)";
            });

            // Lets other parts of the app show a message box on this window by sending a string
            // with this token.
            Messenger.Default.Register<string>(this, "MainWindwMsgShow", (msg) =>
            {
               
                // Dispatcher.Invoke moves the call onto the UI thread, because the sender may be
                // on a background thread; the dialog is started without waiting for it to close.
                Dispatcher?.Invoke(((() =>
                {
                    DialogManager.ShowMessageAsync(GetWindow(this) as MetroWindow, "提示", msg);
                })));
            });


            // The task body only hands the work back to the UI thread with Dispatcher.Invoke, so
            // the cloud query and the dialogs run on the UI thread after OnLoaded returns, while
            // the background thread waits for them.
            Task.Factory.StartNew((() =>
            {

                //获取消息推送
                Dispatcher.Invoke((() =>
                {
                    
                    // Nothing is shown when the response is null, reports failure, or has no
                    // result list.
                    RadioQueryPushRsp radioQueryPushRsp = CalrebexCloudHelp.RadioQueryPush(new RadioQueryPushReq());
                    if (radioQueryPushRsp != null && radioQueryPushRsp.success && radioQueryPushRsp.result != null)
                    {
                        foreach (var item in radioQueryPushRsp.result)
                        {
                            // Each notice is shown modally, one after another, and answered before
                            // the next one appears.
                            MessageShow messageShow = new MessageShow(item.title, item.content);
                            messageShow.ShowDialog();
                            // An unticked checkbox answers the notice with confirm; a ticked one
                            // answers with no_prompt. The reply from Radiodeal is not checked.
                            if (!messageShow.checkbox)
                            {
                                RadiodealReq radiodeal = new RadiodealReq();
                                radiodeal.action = RadioActionType.confirm;
                                radiodeal.radioCode = item.radioCode;
                                CalrebexCloudHelp.Radiodeal(radiodeal);
                            }else
                            {
                                RadiodealReq radiodeal = new RadiodealReq();
                                radiodeal.action = RadioActionType.no_prompt;
                                radiodeal.radioCode = item.radioCode;
                                CalrebexCloudHelp.Radiodeal(radiodeal);
                            }
                        }
                    }
                }));
            }));
        }
        /// <summary>
        /// Builds the slot grid from a "columns*rows" string. splits[0] is capped at 5 and gives
        /// the grid row count (held in column); splits[1] is capped at 8 and gives the grid column
        /// count (held in row). Example: "3*4" gives 3 grid rows of 4 slots, SN1 to SN12; "10*9" is
        /// capped to 5 rows of 8. A part that is not a number, or a string without '*', makes
        /// int.Parse or splits[1] throw.
        /// </summary>
        private void InitUcShow(String num = "1*1")
        {
            // The old slots are dropped from both the list and the grid before new ones are made.
            controls.Clear();


            GridUcShow.Children.Clear();
            GridUcShow.ColumnDefinitions.Clear();
            GridUcShow.RowDefinitions.Clear();
            var splits = num.Split('*');
            int row = int.Parse(splits[1]) > 8 ? 8 : int.Parse(splits[1]);
            int column = int.Parse(splits[0]) > 5 ? 5 : int.Parse(splits[0]);
            int count = 0;
            // One star-sized row for each value of column, so all rows share the height equally.
            for (int i = 0; i < column; i++)
            {
                RowDefinition row1 = new RowDefinition();
                row1.Height = new GridLength(1, GridUnitType.Star);
                GridUcShow.RowDefinitions.Add(row1);
            }

            // One star-sized column for each value of row.
            for (int i = 0; i < row; i++)
            {
                ColumnDefinition column1 = new ColumnDefinition();
                column1.Width = new GridLength(1, GridUnitType.Star);
                GridUcShow.ColumnDefinitions.Add(column1);
            }

            // SNXList is rebuilt in the same order as controls, so SNXList[k] is the Id of
            // controls[k].
            SingletonInfo.GetInstance().SNXList.Clear();
            for (int i = 0; i < column; i++)
            {
                for (int j = 0; j < row; j++)
                {
                    // count runs across the whole grid, so slots are numbered SN1, SN2, … row by
                    // row; the same number is shown in LabelNo.
                    string sN = "SN" + (++count).ToString();
                    var burnAuthorizeShowUc = new BurnAuthorizeShowUc(sN);
                    
                    SingletonInfo.GetInstance().SNXList.Add(sN);
                    if(row>=5)
                    {
                        burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                    }
                    else
                    {
                        burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                    }
                    
                    GridUcShow.Children.Add(burnAuthorizeShowUc);
                    // i is the grid row and j the grid column, matching the row and column
                    // definitions added above.
                    Grid.SetRow(burnAuthorizeShowUc, i);
                    Grid.SetColumn(burnAuthorizeShowUc, j);
                    controls.Add(burnAuthorizeShowUc);
                    burnAuthorizeShowUc.LabelNo.Content = count.ToString();
                }
            }

            // Moves keyboard focus to the next slot's SN text box when a slot sends its 1-based
            // number. Example with 12 slots: msg 3 focuses SN4, and msg 12 does nothing because
            // there is no next slot. The Ids must look like "SN<number>" or int.Parse throws.
            Messenger.Default.Register<int>(this, "CursorAutoJump", (msg) =>
            {
                foreach (var burnAuthorizeShowUc in controls)
                {
                    // The check does not depend on the loop item, so when msg is the last slot
                    // number the handler leaves on the first pass.
                    if (msg == controls.Count())
                    {
                        return;
                    }

                    if (int.Parse((burnAuthorizeShowUc.Id).Replace("SN", "")) == msg + 1)
                    {
                        burnAuthorizeShowUc.SnTextBox.Focus();
                    }
                }
            });
        }
        /// <summary>
        /// Builds the slot grid for one or two pinboards, chosen by which of SetAutopinboardCOM and
        /// SetAutopinboardCOMT are set. Each pinboard has four slots, and slot k's combo box is
        /// given only the configured channel port k, preselected; an empty channel leaves that
        /// combo box empty. Slot Ids are set after construction, and numbering runs on across both
        /// boards, SN1 to SN8.
        /// </summary>
        private void InitUcShow(SettingModel settingModel)
        {
            SingletonInfo.GetInstance().SNXList.Clear();
            controls.Clear();


            GridUcShow.Children.Clear();
            GridUcShow.ColumnDefinitions.Clear();
            GridUcShow.RowDefinitions.Clear();
            // The four channels of a pinboard come from four fixed channel settings, so this count
            // is the number of slots per board.
            int column = 4;    //列数固定为4

            int Index = 0;
            // Index counts how many pinboard ports are set (0, 1 or 2); null and "" both count as
            // not set.
            if (settingModel.SetAutopinboardCOM != null && settingModel.SetAutopinboardCOM!="")
            {
                Index += 1;
            }

            if (settingModel.SetAutopinboardCOMT != null && settingModel.SetAutopinboardCOMT!="")
            {
                Index += 1;
            }

            int count = 0;
            // No pinboard: a single slot in a 1×1 grid, tagged as board 1, with no port filled in.
            if (Index == 0)
            {
                RowDefinition row1 = new RowDefinition();
                row1.Height = new GridLength(1, GridUnitType.Star);
                GridUcShow.RowDefinitions.Add(row1);
                ColumnDefinition column1 = new ColumnDefinition();
                column1.Width = new GridLength(1, GridUnitType.Star);
                GridUcShow.ColumnDefinitions.Add(column1);

                BurnAuthorizeShowUc burnAuthorizeShowUc = new BurnAuthorizeShowUc("");
                burnAuthorizeShowUc.PinBoardId = 1;
                GridUcShow.Children.Add(burnAuthorizeShowUc);
                Grid.SetRow(burnAuthorizeShowUc, 0);
                Grid.SetColumn(burnAuthorizeShowUc, 0);
                controls.Add(burnAuthorizeShowUc);
                string sN = "SN" + (++count).ToString();
                burnAuthorizeShowUc.Id = sN;
                burnAuthorizeShowUc.LabelNo.Content = count.ToString();
                SingletonInfo.GetInstance().SNXList.Add(sN);
            }
            else
            {
                // One pinboard: its four slots go into a 2×2 grid.
                if (Index == 1)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        RowDefinition row2 = new RowDefinition();
                        row2.Height = new GridLength(1, GridUnitType.Star);
                        GridUcShow.RowDefinitions.Add(row2);
                    }

                    for (int i = 0; i < 2; i++)
                    {
                        ColumnDefinition column1 = new ColumnDefinition();
                        column1.Width = new GridLength(1, GridUnitType.Star);
                        GridUcShow.ColumnDefinitions.Add(column1);
                    }


                    if (settingModel.SetAutopinboardCOM != null && settingModel.SetAutopinboardCOM!="")
                    {
                        // Board 1 is set: its slots use channels 1 to 4 and PinBoardId 1.
                        for (int i = 0; i < column; i++)
                        {
                            BurnAuthorizeShowUc burnAuthorizeShowUc = new BurnAuthorizeShowUc("");
                            burnAuthorizeShowUc.PinBoardId = 1;
                            switch (i)
                            {
                                case 0:
                                    // Each case puts the channel's port in as the only item and
                                    // selects it; a channel left empty gives an empty combo box.
                                    if (settingModel.PinboardChannel1COM != null && settingModel.PinboardChannel1COM!="")
                                    {
                                        burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel1COM);
                                        burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                    }

                                    break;
                                case 1:
                                    if (settingModel.PinboardChannel2COM != null && settingModel.PinboardChannel2COM!="")
                                    {
                                        burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel2COM);
                                        burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                    }

                                    break;
                                case 2:
                                    if (settingModel.PinboardChannel3COM != null && settingModel.PinboardChannel3COM!="")
                                    {
                                        burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel3COM);
                                        burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                    }

                                    break;
                                case 3:

                                    if (settingModel.PinboardChannel4COM != null && settingModel.PinboardChannel4COM!="")
                                    {
                                        burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel4COM);
                                        burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                    }

                                    break;
                            }

                            if (column >= 5)
                            {
                                burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                            }
                            else
                            {
                                burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                            }

                            GridUcShow.Children.Add(burnAuthorizeShowUc);
                            // Slots 0 and 1 fill the first row, slots 2 and 3 the second, e.g. i =
                            // 3 goes to row 1, column 1.
                            if (i >= 2)
                            {
                                Grid.SetRow(burnAuthorizeShowUc, 1);
                                Grid.SetColumn(burnAuthorizeShowUc, i - 2);
                            }
                            else
                            {
                                Grid.SetRow(burnAuthorizeShowUc, 0);
                                Grid.SetColumn(burnAuthorizeShowUc, i);
                            }

                            controls.Add(burnAuthorizeShowUc);
                            string sN = "SN" + (++count).ToString();
                            burnAuthorizeShowUc.Id = sN;
                            burnAuthorizeShowUc.LabelNo.Content = count.ToString();
                            SingletonInfo.GetInstance().SNXList.Add(sN);
                        }
                    }
                    else
                    {
                        // Only the second pinboard is set: the four slots use channels 5 to 8 and
                        // PinBoardId 2, in the same 2×2 placement.
                        for (int i = 0; i < column; i++)
                        {
                            BurnAuthorizeShowUc burnAuthorizeShowUc = new BurnAuthorizeShowUc("");
                            burnAuthorizeShowUc.PinBoardId = 2;
                            switch (i)
                            {
                                case 0:
                                    if (settingModel.PinboardChannel5COM != null && settingModel.PinboardChannel5COM!="")
                                    {
                                        burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel5COM);
                                        burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                    }

                                    break;
                                case 1:
                                    if (settingModel.PinboardChannel6COM != null && settingModel.PinboardChannel6COM!="")
                                    {
                                        burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel6COM);
                                        burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                    }

                                    break;
                                case 2:
                                    if (settingModel.PinboardChannel7COM != null && settingModel.PinboardChannel7COM!="")
                                    {
                                        burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel7COM);
                                        burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                    }

                                    break;
                                case 3:

                                    if (settingModel.PinboardChannel8COM != null && settingModel.PinboardChannel8COM!="")
                                    {
                                        burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel8COM);
                                        burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                    }

                                    break;
                            }

                            if (column >= 5)
                            {
                                burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                            }
                            else
                            {
                                burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                            }

                            GridUcShow.Children.Add(burnAuthorizeShowUc);
                            if (i >= 2)
                            {
                                Grid.SetRow(burnAuthorizeShowUc, 1);
                                Grid.SetColumn(burnAuthorizeShowUc, i - 2);
                            }
                            else
                            {
                                Grid.SetRow(burnAuthorizeShowUc, 0);
                                Grid.SetColumn(burnAuthorizeShowUc, i);
                            }

                            controls.Add(burnAuthorizeShowUc);
                            string sN = "SN" + (++count).ToString();
                            burnAuthorizeShowUc.Id = sN;
                            burnAuthorizeShowUc.LabelNo.Content = count.ToString();
                            SingletonInfo.GetInstance().SNXList.Add(sN);
                        }
                    }
                }
                else
                {
                    // Both pinboards: a 2-row by 4-column grid, board 1 on the top row and board 2
                    // on the bottom.
                    if (Index == 2)
                    {
                        // Index is 2 here, so two rows are added.
                        for (int i = 0; i < Index; i++)
                        {
                            RowDefinition row = new RowDefinition();
                            row.Height = new GridLength(1, GridUnitType.Star);
                            GridUcShow.RowDefinitions.Add(row);
                        }

                        for (int i = 0; i < column; i++)
                        {
                            ColumnDefinition column1 = new ColumnDefinition();
                            column1.Width = new GridLength(1, GridUnitType.Star);
                            GridUcShow.ColumnDefinitions.Add(column1);
                        }


                        // Board 1 fills row 0, channels 1 to 4, slots SN1 to SN4.
                        if (settingModel.SetAutopinboardCOM != null && settingModel.SetAutopinboardCOM!="")
                        {
                            for (int i = 0; i < column; i++)
                            {
                                BurnAuthorizeShowUc burnAuthorizeShowUc = new BurnAuthorizeShowUc("");
                                burnAuthorizeShowUc.PinBoardId = 1;
                                switch (i)
                                {
                                    case 0:
                                        if (settingModel.PinboardChannel1COM != null && settingModel.PinboardChannel1COM!="")
                                        {
                                            burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel1COM);
                                            burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                        }

                                        break;
                                    case 1:
                                        if (settingModel.PinboardChannel2COM != null && settingModel.PinboardChannel2COM!="")
                                        {
                                            burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel2COM);
                                            burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                        }

                                        break;
                                    case 2:
                                        if (settingModel.PinboardChannel3COM != null && settingModel.PinboardChannel3COM!="")
                                        {
                                            burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel3COM);
                                            burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                        }

                                        break;
                                    case 3:

                                        if (settingModel.PinboardChannel4COM != null && settingModel.PinboardChannel4COM!="")
                                        {
                                            burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel4COM);
                                            burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                        }

                                        break;
                                }

                                if (column >= 5)
                                {
                                    burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                                }
                                else
                                {
                                    burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                                }

                                GridUcShow.Children.Add(burnAuthorizeShowUc);
                                // All four slots of board 1 go on row 0, in column i.
                                Grid.SetRow(burnAuthorizeShowUc, 0);
                                Grid.SetColumn(burnAuthorizeShowUc, i);
                                controls.Add(burnAuthorizeShowUc);
                                string sN = "SN" + (++count).ToString();
                                burnAuthorizeShowUc.Id = sN;
                                burnAuthorizeShowUc.LabelNo.Content = count.ToString();
                                SingletonInfo.GetInstance().SNXList.Add(sN);
                            }
                        }
                        // Board 2 fills row 1 with channels 5 to 8; count carries on from board 1,
                        // so these are SN5 to SN8.
                        if (settingModel.SetAutopinboardCOMT != null && settingModel.SetAutopinboardCOMT!="")
                        {
                            for (int i = 0; i < column; i++)
                            {
                                BurnAuthorizeShowUc burnAuthorizeShowUc = new BurnAuthorizeShowUc("");
                                burnAuthorizeShowUc.PinBoardId = 2;
                                switch (i)
                                {
                                    case 0:
                                        if (settingModel.PinboardChannel5COM != null && settingModel.PinboardChannel5COM!="")
                                        {
                                            burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel5COM);
                                            burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                        }

                                        break;
                                    case 1:
                                        if (settingModel.PinboardChannel6COM != null && settingModel.PinboardChannel6COM!="")
                                        {
                                            burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel6COM);
                                            burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                        }

                                        break;
                                    case 2:
                                        if (settingModel.PinboardChannel7COM != null && settingModel.PinboardChannel7COM!="")
                                        {
                                            burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel7COM);
                                            burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                        }

                                        break;
                                    case 3:

                                        if (settingModel.PinboardChannel8COM != null && settingModel.PinboardChannel8COM!="")
                                        {
                                            burnAuthorizeShowUc.ComboBoxPort.Items.Add(settingModel.PinboardChannel8COM);
                                            burnAuthorizeShowUc.ComboBoxPort.SelectedIndex = 0;
                                        }

                                        break;
                                }

                                if (column >= 5)
                                {
                                    burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                                }
                                else
                                {
                                    burnAuthorizeShowUc.ComboBoxPort.Width = 178;
                                }

                                GridUcShow.Children.Add(burnAuthorizeShowUc);
                                // Board 2 always goes on the second row, in column i.
                                Grid.SetRow(burnAuthorizeShowUc, 1);
                                Grid.SetColumn(burnAuthorizeShowUc, i);
                                controls.Add(burnAuthorizeShowUc);
                                // Ids here are set explicitly because the control was built with
                                // an empty string.
                                string sN = "SN" + (++count).ToString();
                                burnAuthorizeShowUc.Id = sN;
                                burnAuthorizeShowUc.LabelNo.Content = count.ToString();
                                SingletonInfo.GetInstance().SNXList.Add(sN);
                            }
                        }
                    }
                }
            }

            // Same next-slot focus handler as in the layout-string overload: msg is the 1-based
            // number of the slot just finished, and the slot numbered msg + 1 takes focus.
            Messenger.Default.Register<int>(this, "CursorAutoJump", (msg) =>
            {
                foreach (var burnAuthorizeShowUc in controls)
                {
                    if (msg == controls.Count())
                    {
                        return;
                    }

                    if (int.Parse((burnAuthorizeShowUc.Id).Replace("SN", "")) == msg + 1)
                    {
                        burnAuthorizeShowUc.SnTextBox.Focus();
                    }
                }
            });
        }

        /// <summary>
        /// Shutdown sequence: closes the local test record, asks the TCP server to close, saves the
        /// view model's local data, ends the RF test, then exits the process.
        /// </summary>
        private void MainWindow_OnClosing(object sender , CancelEventArgs e)
        {
            Calrebex.Module.LogTool.Models.TestRecordContainer.Close();
            Messenger.Default.Send<string>("", "CloseTcpSever");
            // Blocks the UI thread for 100 ms before going on with the shutdown.
            Thread.Sleep(100);
            // Local data is saved only when the DataContext is a MainViewModel with non-null
            // LocalDataInfo.
            if ((DataContext as MainViewModel)?.LocalDataInfo != null)
            {
                var ms = Function.XmlSerialize<LocalData>((DataContext as MainViewModel)?.LocalDataInfo);
                // FileMode.Create replaces any earlier local data file with the new XML.
                FileStream fs = new FileStream(FilePathHelp.LocalDataPath(), FileMode.Create, FileAccess.ReadWrite);
                StreamWriter strwt = new StreamWriter(fs);
                strwt.WriteLine(ms);
                strwt.Close();
                fs.Close();
            }

            // Runs only if an RF test object is set.
            SingletonInfo.GetInstance().RFTest?.TestEnded();
            // Ends the process with the current exit code, so setting e.Cancel cannot keep the
            // window open.
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Empty: all closing work is done in MainWindow_OnClosing.
        /// </summary>
        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Empty handler; expanding does nothing beyond the control's own behavior.
        /// </summary>
        private void Expander_Expanded(object sender , RoutedEventArgs e)
        {
        }
    }
}
