/*
 * Code-behind for an incoming-inspection window that creates its own view model and sets it as
 * DataContext, then subscribes to the IncomingMsgShow token for prompt dialogs. When the module
 * type selection changes or the toggle is checked, it calls a layout method for the current
 * module. That method enables or disables the check-item boxes and clears some check flags on the
 * view model, depending on whether the operate mode is Disconnect. Layout changes are refused
 * while the view model reports a run in progress. Closing the window saves the configuration and
 * ends the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using EvriVan.Help;
using EvriVan.Model;
using EvriVan.Model.Enum;
using System.IO.Ports;
using EvriVan.ViewModel;

namespace EvriVan.View
{
    /// <summary>
    /// IncomingCheckView.xaml 的交互逻辑
    /// </summary>
    public partial class IncomingCheckView : MetroWindow
    {
        /// <summary>
        /// A single view model instance is shared by the bindings and every handler here.
        /// </summary>
        private readonly IncomingCheckViewModel incomingCheckVM;

        public IncomingCheckView()
        {
            InitializeComponent();
            incomingCheckVM = new IncomingCheckViewModel();
            // It is set in code after InitializeComponent, so it replaces any DataContext the XAML
            // gives.
            DataContext = incomingCheckVM;
            Register();
        }

        private void Register()
        {
            Messenger.Default.Register<string>(this,"IncomingMsgShow",msg=>
            {
                // Dispatcher.Invoke moves the dialog onto the UI thread, so code on other threads
                // can send this message too; ShowMessageAsync is not awaited.
                this.Dispatcher?.Invoke(
                    new Action(
                        () => { DialogManager.ShowMessageAsync(Window.GetWindow(this) as MetroWindow, "提示", msg); }));
            });
        }
        private void ComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            // The list is rebuilt on every open. Key is the position in GetPortNames, not a port
            // number: COM3 and COM7 become keys 0 and 1.
            this.incomingCheckVM.Incomingcheckmodel.SerialPortCmbList.Clear();
            int i = 0;
            foreach (string it in System.IO.Ports.SerialPort.GetPortNames())
            {
                this.incomingCheckVM.Incomingcheckmodel.SerialPortCmbList.Add(new ComboboxInfoModel()
                {
                    Key = i,
                    Text = it
                });
                i++;
            }
        }
        private void IncomingCheckView_OnClosed(object sender, EventArgs e)
        {
            // Config is saved first because Environment.Exit ends the whole process, not just this
            // window.
            this.incomingCheckVM.SaveConfig();
            Environment.Exit(Environment.ExitCode);
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While a run is active, a notice is posted and no layout is applied; the selection
            // itself stays as the user changed it.
            if (incomingCheckVM.IsRun)
            {
                Messenger.Default.Send("运行过程中不禁止操作", "IncomingMsgShow");
                return;
            }

            // Without a module type there is no layout to apply. Module types outside the five
            // cases leave the boxes unchanged.
            if(incomingCheckVM.Incomingcheckmodel.ModularType==null)
                return;
            switch (incomingCheckVM.Incomingcheckmodel.ModularType.Enum)
            {
                case ModularTypeEnum.WiFi:WiFiShow();
                    break;
                case ModularTypeEnum.Ble:BleShow();
                    break;
                case ModularTypeEnum.Zigbee:ZigbeeShow();
                    break;
                case ModularTypeEnum.NB:NBShow();
                    break;
                case ModularTypeEnum.GPRS:GPRSShow();
                    break;
            }
        }

        private void WiFiShow()
        {
            // In Disconnect mode, Sn, Firmwarekey, Auth and IMEI are disabled and their flags
            // cleared. Pid and CountryCode stay enabled but unchecked, and Ssid stays enabled. In
            // the other mode every box is enabled except IMEI, and Pid is unchecked in both modes.
            if (incomingCheckVM.Incomingcheckmodel._EnumOperate.Equals(EnumOperate.Disconnect))
            {
                CB_Sn.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SnCheck = false;
                CB_Pid.IsEnabled = true;incomingCheckVM.Incomingcheckitemmodel.PidCheck = false;
                CB_CountryCode.IsEnabled = true;incomingCheckVM.Incomingcheckitemmodel.CountryCheck = false;
                CB_Firmwarekey.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.FirmwarekeyCheck = false;
                CB_Auth.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.AuthCheck = false;
                CB_IMEI.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.IMEICheck = false;
                CB_Ssid.IsEnabled = true;
            }
            else
            {
                CB_Sn.IsEnabled = true;
                CB_Pid.IsEnabled = true;incomingCheckVM.Incomingcheckitemmodel.PidCheck = false;
                CB_CountryCode.IsEnabled = true;
                CB_Firmwarekey.IsEnabled = true;
                CB_Auth.IsEnabled = true;
                CB_IMEI.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.IMEICheck = false;
                CB_Ssid.IsEnabled = true;
            }
        }

        /// <summary>
        /// Ble and Zigbee share this layout. Neither touches CB_Ssid, so it keeps whatever the
        /// previous layout set: enabled after WiFi, or disabled after NB.
        /// </summary>
        private void BleShow()
        {
            if (incomingCheckVM.Incomingcheckmodel._EnumOperate.Equals(EnumOperate.Disconnect))
            {
                // Each box disabled here also has its check flag cleared, so the view model keeps
                // no item checked that the user can no longer change.
                CB_Sn.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SnCheck = false;
                CB_Pid.IsEnabled = true;
                CB_CountryCode.IsEnabled = true;
                CB_Firmwarekey.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.FirmwarekeyCheck = false;
                CB_Auth.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.AuthCheck = false;
                CB_IMEI.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.IMEICheck = false;
            }
            else
            {
                CB_Sn.IsEnabled = true;
                CB_Pid.IsEnabled = true;
                CB_CountryCode.IsEnabled = true;
                CB_Firmwarekey.IsEnabled = true;
                CB_Auth.IsEnabled = true;
                CB_IMEI.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.IMEICheck = false;
            }
        }

        private void ZigbeeShow()
        {
            // This matches BleShow: Disconnect disables and clears Sn, Firmwarekey, Auth and IMEI,
            // and otherwise only IMEI stays disabled.
            if (incomingCheckVM.Incomingcheckmodel._EnumOperate.Equals(EnumOperate.Disconnect))
            {
                CB_Sn.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SnCheck = false;
                CB_Pid.IsEnabled = true;
                CB_CountryCode.IsEnabled = true;
                CB_Firmwarekey.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.FirmwarekeyCheck = false;
                CB_Auth.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.AuthCheck = false;
                CB_IMEI.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.IMEICheck = false;
            }
            else
            {
                CB_Sn.IsEnabled = true;
                CB_Pid.IsEnabled = true;
                CB_CountryCode.IsEnabled = true;
                CB_Firmwarekey.IsEnabled = true;
                CB_Auth.IsEnabled = true;
                CB_IMEI.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.IMEICheck = false;
            }
        }

        private void NBShow()
        {
            // In Disconnect mode the later assignment wins, so Pid ends disabled and unchecked
            // even though it is enabled two lines earlier. CountryCode, Firmwarekey and Auth are
            // not set in that branch and keep their previous state.
            if (incomingCheckVM.Incomingcheckmodel._EnumOperate.Equals(EnumOperate.Disconnect))
            {
                CB_Sn.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SnCheck = false;
                CB_IMEI.IsEnabled = true;
                CB_Pid.IsEnabled = true;
                CB_Ssid.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SsidCheck = false;
                CB_Pid.IsEnabled=false;incomingCheckVM.Incomingcheckitemmodel.PidCheck = false;
            }
            else
            {
                CB_Sn.IsEnabled = true;
                CB_IMEI.IsEnabled = true;
                // Outside Disconnect, NB disables and clears Pid and Ssid and enables the other
                // boxes it sets.
                CB_Pid.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.PidCheck = false;
                CB_CountryCode.IsEnabled = true;
                CB_Firmwarekey.IsEnabled = true;
                CB_Auth.IsEnabled = true;
                CB_Ssid.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SsidCheck = false;
            }
        }
        private void GPRSShow()
        {
            if (incomingCheckVM.Incomingcheckmodel._EnumOperate.Equals(EnumOperate.Disconnect))
            {
                // SnCheck is cleared here, but the next line re-enables the box, so in Disconnect
                // mode Sn ends enabled and unchecked. IMEI is on, and Ssid and Pid are off and
                // cleared.
                CB_Sn.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SnCheck = false;
                CB_Sn.IsEnabled = true;
                CB_IMEI.IsEnabled = true;
                CB_Ssid.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SsidCheck = false;
                CB_Pid.IsEnabled=false;incomingCheckVM.Incomingcheckitemmodel.PidCheck = false;
            }
            else
            {
                CB_Sn.IsEnabled = true;
                CB_IMEI.IsEnabled = true;
                // Pid is disabled and cleared again below, so in this mode it ends disabled.
                CB_Pid.IsEnabled = true;
                CB_CountryCode.IsEnabled = true;
                CB_Firmwarekey.IsEnabled = true;
                CB_Auth.IsEnabled = true;
                CB_Ssid.IsEnabled = false;incomingCheckVM.Incomingcheckitemmodel.SsidCheck = false;
                CB_Pid.IsEnabled=false;incomingCheckVM.Incomingcheckitemmodel.PidCheck = false;
            }
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // The guard and dispatch match Selector_OnSelectionChanged, so checking the toggle
            // re-applies the layout for the current module and operate mode.
            if (incomingCheckVM.IsRun)
            {
                Messenger.Default.Send("运行过程中不禁止操作", "IncomingMsgShow");
                return;
            }

            if(incomingCheckVM.Incomingcheckmodel.ModularType==null)
                return;
            switch (incomingCheckVM.Incomingcheckmodel.ModularType.Enum)
            {
                case ModularTypeEnum.WiFi:WiFiShow();
                    break;
                case ModularTypeEnum.Ble:BleShow();
                    break;
                case ModularTypeEnum.Zigbee:ZigbeeShow();
                    break;
                case ModularTypeEnum.NB:NBShow();
                    break;
                case ModularTypeEnum.GPRS:GPRSShow();
                    break;
            }
        }
    }
}
