/*
 * Holds bindable RF test settings: instrument type and serial, RF number, gold plate serial,
 * antenna port, instrument IP, local IP and server port. Each setter stores into its backing field
 * and then raises PropertyChanged through MvvmLight's ObservableObject, so bound views refresh on
 * every assignment, even when the value is unchanged. All values are kept as strings, so no
 * parsing or range check happens here.
 */
using GalaSoft.MvvmLight;

namespace EvriVan.Model
{
    public class ItestRFSetModel : ObservableObject
    {
        /// <summary>
        /// Backing fields; only the property setters should write them, because writing a field
        /// directly raises no change notification.
        /// </summary>
        private string _instrumentType;
        private string _instrumentSN;
        private string _cmbRfNum;
        private string itestRFOriginPort;
        private string instrumentipItest;
        private string localIPItest;
        private string serverPort;
        private string goldPlateSN;

        public string InstrumentType
        {
            get { return _instrumentType; }
            set 
            {
                _instrumentType = value;
                // The lambda form lets MvvmLight read the property name from the expression, so a
                // rename stays in step with the notification.
                RaisePropertyChanged(() => InstrumentType);
            }
        }

        public string InstrumentSN
        {
            get { return _instrumentSN; }
            set
            {
                _instrumentSN = value;
                RaisePropertyChanged(() => InstrumentSN);
            }
        }

        public string CmbRfNum
        {
            get { return _cmbRfNum; }
            set
            {
                _cmbRfNum = value;
                RaisePropertyChanged(() => CmbRfNum);
            }
        }
        /// <summary>
        /// 金板SN
        /// </summary>
        public string GoldPlateSN
        {
            get { return goldPlateSN; }
            set
            {
                goldPlateSN = value;
                RaisePropertyChanged(() => GoldPlateSN);
            }
        }
        /// <summary>
        /// 天线端口
        /// </summary>
        public string ItestRFOriginPort
        {
            get { return itestRFOriginPort; }
            set
            {
                itestRFOriginPort = value;
                RaisePropertyChanged(() => ItestRFOriginPort);
            }
        }
        /// <summary>
        /// 位置参数仪IP
        /// </summary>
        public string InstrumentipItest
        {
            get { return instrumentipItest; }
            set
            {
                instrumentipItest = value;
                RaisePropertyChanged(() => InstrumentipItest);
            }
        }
        /// <summary>
        /// 本机IP
        /// </summary>
        public string LocalIPItest
        {
            get { return localIPItest; }
            set
            {
                localIPItest = value;
                RaisePropertyChanged(() => LocalIPItest);
            }
        }
        /// <summary>
        /// 端口号
        /// </summary>
        public string ServerPort
        {
            get { return serverPort; }
            set
            {
                // The port is stored as text; callers that convert it to a number must handle
                // empty or non-numeric input themselves.
                serverPort = value;
                RaisePropertyChanged(() => ServerPort);
            }
        }
    }
}
