/*
 * Holds the incoming-check run settings: run and operate states, the chosen module type and serial
 * port with their option lists, the authorization baud rate, and the WiFi, BLE and Zigbee
 * thresholds and hotspot names. Thresholds are stored as strings marked XmlElement. IDataErrorInfo
 * reports a prompt for an unselected serial port and for each empty threshold field. Most string
 * setters skip notification when the value is unchanged, while AuthorizeBaudRate normalises its
 * input before storing it.
 */
using GalaSoft.MvvmLight;
using EvriVan.Model.Enum;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace EvriVan.Model
{
    public class IncomingCheckModel : ObservableObject, IDataErrorInfo
    {
        #region Private Member

        private EnumRun enumRun;

        private EnumOperate enumOperate;

        /// <summary>
        /// 模组型号
        /// </summary>
        private CmbModularTypeModel _modularType;

        /// <summary>
        /// 模组型号集合
        /// </summary>
        private ObservableCollection<CmbModularTypeModel> _modularTypeCmbList;

        /// <summary>
        /// 串口号
        /// </summary>
        private ComboboxInfoModel _comPortName;

        /// <summary>
        /// 串口集合
        /// </summary>
        private ObservableCollection<ComboboxInfoModel> _SerialPortCmbList;

        private string authorizeBaudRate;

        private string wifiRssi;

        private string wifiSignal;

        private string bleRssi;

        private string bleSignal;

        private string zigbeeChannel;

        private string zigbeeSignal;

        #endregion

        #region Interface Realize

        /// <summary>
        /// Always empty; only the per-column indexer reports errors.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Checks run in order and the first match wins, but each one also tests colunmnName, so
        /// only the rule for the named property can apply. For example, colunmnName "BleSignal"
        /// with ComPortName null skips the port branch and returns the BLE prompt only if BleSignal
        /// is null or empty.
        /// </summary>
        public string this[string colunmnName]
        {
            get
            {
                // A port object with empty Text counts as unselected, the same as null. The nested
                // name test keeps this branch from blocking messages for other columns.
                if (ComPortName == null || string.IsNullOrEmpty(ComPortName.Text))
                {
                    if (colunmnName == "ComPortName")
                    {
                        return "请选择串口号!";
                    }
                }

                // The prompts mention typical values (18, 30, -80), but nothing here parses the
                // text, so any non-empty string, even "abc", passes validation.
                if (string.IsNullOrEmpty(ZigbeeSignal) && colunmnName == "ZigbeeSignal")
                {
                    return "请填写信号强度值,为正数,一般为：18";
                }

                if (string.IsNullOrEmpty(ZigbeeChannel) && colunmnName == "ZigbeeChannel")
                {
                    return "请填写信号包总数,为正数,一般为：30";
                }
                if (string.IsNullOrEmpty(WiFiRssi) && colunmnName == "WiFiRssi")
                {
                    return "请填写要测量的WiFi热点名称";
                }
                if (string.IsNullOrEmpty(WiFiSignal) && colunmnName == "WiFiSignal")
                {
                    return "请填写信号强度值,为负数,一般为：-80";
                }
                if (string.IsNullOrEmpty(BleRssi) && colunmnName == "BleRssi")
                {
                    return "请填写蓝牙热点名称一般为：none";
                }
                if (string.IsNullOrEmpty(BleSignal) && colunmnName == "BleSignal")
                {
                    return "请填写信号强度值,为负数,一般为：-80";
                }

                return null;
            }
        }

        #endregion

        #region Public Property

        /// <summary>
        /// _EnumRun and _EnumOperate are the public property names, underscore included, so
        /// bindings and PropertyChanged notifications use them with the underscore.
        /// </summary>
        public EnumRun _EnumRun
        {
            get { return enumRun; }
            set
            {
                enumRun = value;
                this.RaisePropertyChanged(() => _EnumRun);
            }
        }

        public EnumOperate _EnumOperate
        {
            get { return enumOperate; }
            set
            {
                enumOperate = value;
                this.RaisePropertyChanged(() => _EnumOperate);
            }
        }

        /// <summary>
        /// 模组型号
        /// </summary>
        public CmbModularTypeModel ModularType
        {
            // ModularType, ComPortName and SerialPortCmbList carry no XmlIgnore, so as public
            // read/write properties an XmlSerializer would include them. ModularTypeCmbList is
            // excluded.
            get { return _modularType; }
            set
            {
                _modularType = value;
                this.RaisePropertyChanged(() => ModularType);
            }
        }

        /// <summary>
        /// 模组型号集合
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<CmbModularTypeModel> ModularTypeCmbList
        {
            get { return _modularTypeCmbList; }
            set
            {
                _modularTypeCmbList = value;
                this.RaisePropertyChanged(() => ModularTypeCmbList);
            }
        }

        /// <summary>
        /// 串口号
        /// </summary>
        public ComboboxInfoModel ComPortName
        {
            // Replacing ComPortName raises its change, so a data-error binding re-checks it, and
            // the port prompt can clear once a port with text is chosen.
            get { return _comPortName; }
            set
            {
                _comPortName = value;
                this.RaisePropertyChanged(() => ComPortName);
            }
        }

        /// <summary>
        /// 串口集合
        /// </summary>
        public ObservableCollection<ComboboxInfoModel> SerialPortCmbList
        {
            get { return _SerialPortCmbList; }
            set
            {
                _SerialPortCmbList = value;
                this.RaisePropertyChanged(() => SerialPortCmbList);
            }
        }

        /// <summary>
        /// WiFi模块授权波特率
        /// </summary>
        [XmlElement]
        public string AuthorizeBaudRate
        {
            // Checks the value before storing it, so a bad value is not kept in the field.
            get { return authorizeBaudRate; }
            // Trace: null or empty becomes "9600", "115200" is kept, and "2000000" becomes
            // "1500000". Values at or below the cap, including "0" and negatives such as "-5", are
            // stored unchanged.
            set
            {
                string baudRate = value;
                // int.Parse throws FormatException for text such as "fast" and OverflowException
                // beyond the Int32 range. The catch logs to the console and rethrows, so the store
                // and the notification are skipped and the old value stays.
                try
                {
                    if (string.IsNullOrEmpty(baudRate))
                    {
                        baudRate = "9600";
                    }
                    else if (int.Parse(baudRate) > 1500000)
                    {
                        baudRate = "1500000";
                    }
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex);
                    throw;
                }
                // The normalised text is stored, not the raw input, so reading the property back
                // may differ from what was assigned; for example, "" reads back as "9600".
                authorizeBaudRate = baudRate;
                // Raised on every successful assignment, even when the stored value is unchanged.
                this.RaisePropertyChanged(() => AuthorizeBaudRate);
            }
        }

        /// <summary>
        /// WiFi测量热点名称
        /// </summary>
        [XmlElement]
        public string WiFiRssi
        {
            get { return wifiRssi; }
            set
            {
                // Uses the same equality guard as the other threshold setters: a repeated value
                // returns before storing or notifying.
                if (object.Equals(value, wifiRssi))
                {
                    return;
                }
                wifiRssi = value;
                this.RaisePropertyChanged(() => WiFiRssi);
            }
        }

        /// <summary>
        /// WiFi模块信号强度阈值
        /// </summary>
        [XmlElement]
        public string WiFiSignal
        {
            get { return wifiSignal; }
            set
            {
                if (object.Equals(value, wifiSignal))
                {
                    return;
                }
                wifiSignal = value;
                this.RaisePropertyChanged(() => WiFiSignal);
            }
        }

        /// <summary>
        /// 蓝牙测量热点名称
        /// </summary>
        [XmlElement]
        public string BleRssi
        {
            get { return bleRssi; }
            set
            {
                if (object.Equals(value, bleRssi))
                {
                    return;
                }
                bleRssi = value;
                this.RaisePropertyChanged(() => BleRssi);
            }
        }

        /// <summary>
        /// 蓝牙信号强度阈值
        /// </summary>
        [XmlElement]
        public string BleSignal
        {
            get { return bleSignal; }
            set
            {
                if (object.Equals(value, bleSignal))
                {
                    return;
                }
                bleSignal = value;
                this.RaisePropertyChanged(() => BleSignal);
            }
        }

        /// <summary>
        /// Zigbee信号包总数
        /// </summary>
        [XmlElement]
        public string ZigbeeChannel
        {
            get { return zigbeeChannel; }
            set
            {
                if (object.Equals(value, zigbeeChannel))
                {
                    return;
                }
                zigbeeChannel = value;
                this.RaisePropertyChanged(() => ZigbeeChannel);
            }
        }

        /// <summary>
        /// Zigbee信号强度阈值
        /// </summary>
        [XmlElement]
        public string ZigbeeSignal
        {
            get { return zigbeeSignal; }
            set
            {
                if (object.Equals(value, zigbeeSignal))
                {
                    return;
                }
                zigbeeSignal = value;
                this.RaisePropertyChanged(() => ZigbeeSignal);
            }
        }
        #endregion
    }
}
