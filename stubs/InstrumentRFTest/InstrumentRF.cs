// Stand-in for the RF instrument driver InstrumentRFTest.dll (type InstrumentRFTest.InstrumentRF) and the RF
// instrument behind it, which cannot be had here. VelraLin.RFbusiness loads it by reflection from the working
// directory. It models one test rig: the cable on RF port n loses 1.2 + 0.3 n dB plus 0.01 dB per MHz above
// channel 1; the DUT sends 17 dBm; a reading is that power after the cable, corrected by the loaded line loss.
// Line loss is kept per instrument in LineLoss_<InstrumentSN>.txt in the working directory, one line per port:
// "RFn,<channel 1..14 values>,<date>". Calibration writes it, GetLineLossFile reads it.
namespace InstrumentRFTest
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;

    using EldaVex;

    public class InstrumentRF
    {
        private const double DutPower = 17.0;

        private const double PowerMin = 15.0;

        private const double PowerMax = 19.0;

        private static readonly int[] TestChannels = { 1, 7, 13 };

        private bool connected;

        private string standardVer = "";

        private readonly Dictionary<int, double[]> lineLoss = new Dictionary<int, double[]>();

        private readonly Dictionary<int, string> lineLossDate = new Dictionary<int, string>();

        private readonly Dictionary<int, TotalRFTestResultData> results = new Dictionary<int, TotalRFTestResultData>();

        public bool IsCloud { get; set; }
        public RFTestMode TestMode { get; set; }
        public string LoginUrl { get; set; }
        public string SftVersion { get; set; }
        public TestObject ChipType { get; set; }
        public string InstrumentIPaddress { get; set; }
        public string InstrumentSN { get; set; }
        public string ItestTCPServerPort { get; set; }
        public string productmodel { get; set; }
        public string GoldPlateSN { get; set; }
        public string TestEquipment { get; set; }
        public string ChipPlatform { get; set; }
        public List<RFport2Com> RFport2ComList { get; set; }
        public string ForceRF { get; set; }

        public int CalrebexInitRFTestEnvironment(ref string errorcode, ref string error)
        {
            if (this.RFport2ComList == null || this.RFport2ComList.Count == 0)
            {
                return Fail("RF001", "RF port map is empty", ref errorcode, ref error);
            }

            var bad = this.RFport2ComList.Find(p => string.IsNullOrEmpty(p.COMnum) || PortNumber(p.RFport) <= 0);
            if (bad != null)
            {
                return Fail("RF002", "RF port map entry " + bad.COMnum + "/" + bad.RFport + " is not COM to RFn", ref errorcode, ref error);
            }

            if (string.IsNullOrEmpty(this.InstrumentSN))
            {
                return Fail("RF003", "instrument SN is empty", ref errorcode, ref error);
            }

            return 0;
        }

        public int CalrebexRFConnectDevice(ref string errorcode, ref string error)
        {
            if (!IPAddress.TryParse(this.InstrumentIPaddress ?? "", out _))
            {
                return Fail("RF004", "instrument address '" + this.InstrumentIPaddress + "' is not an IP address", ref errorcode, ref error);
            }

            this.connected = true;
            return 0;
        }

        public int CalrebexGetStandardfromCloud(ref string errorcode, ref string error)
        {
            if (!this.IsCloud || string.IsNullOrEmpty(this.productmodel))
            {
                return Fail("RF005", "no cloud standard for product '" + this.productmodel + "'", ref errorcode, ref error);
            }

            this.standardVer = this.productmodel + "-1";
            return 0;
        }

        public int CalrebexGetLineLossFile(ref string errorcode, ref string error)
        {
            var path = this.LineLossPath();
            var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            foreach (var map in this.RFport2ComList)
            {
                var port = PortNumber(map.RFport);
                var line = lines.FirstOrDefault(l => l.StartsWith("RF" + port + ","));
                if (line == null)
                {
                    return Fail("RF006", "no line loss for RF" + port + " of " + this.InstrumentSN + ", calibrate first", ref errorcode, ref error);
                }

                var fields = line.Split(',');
                this.lineLoss[port] = fields.Skip(1).Take(14).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                this.lineLossDate[port] = fields[15];
            }

            return 0;
        }

        public int CalrebexLineLossCalibration(string Comname, int ch, string PlatFormName, ref WIFI2_4LineLoss LineLoss, ref string errorcode, ref string errormsg)
        {
            if (this.CheckPort(Comname, ch, ref errorcode, ref errormsg) != 0)
            {
                return 1;
            }

            var values = Enumerable.Range(1, 14).Select(c => Math.Round(RigLoss(ch, c), 2)).ToArray();
            LineLoss = new WIFI2_4LineLoss();
            for (int c = 1; c <= 14; c++)
            {
                typeof(WIFI2_4LineLoss).GetProperty("Channel" + c + "Value").SetValue(LineLoss, Format(values[c - 1]));
            }

            this.lineLoss[ch] = values;
            this.lineLossDate[ch] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var lines = this.lineLoss.OrderBy(p => p.Key).Select(p => "RF" + p.Key + "," + string.Join(",", p.Value.Select(Format)) + "," + this.lineLossDate[p.Key]);
            File.WriteAllLines(this.LineLossPath(), lines);
            return 0;
        }

        public int CalrebexDo_RF_test(string Comname, int ch, string PlatFormName, ref string errorcode, ref string errormsg)
        {
            if (this.CheckPort(Comname, ch, ref errorcode, ref errormsg) != 0)
            {
                return 1;
            }

            if (string.IsNullOrEmpty(PlatFormName))
            {
                return Fail("RF009", "no chip platform for " + Comname, ref errorcode, ref errormsg);
            }

            double[] loss;
            this.lineLoss.TryGetValue(ch, out loss);
            var data = new TotalRFTestResultData();
            var failed = new List<string>();
            foreach (var c in TestChannels)
            {
                var power = DutPower - RigLoss(ch, c) + (loss == null ? 0 : loss[c - 1]);
                var pass = power >= PowerMin && power <= PowerMax;
                data.DataList.Add(new RFtestResultData { ca = PlatFormName, i = "TX_POWER_CH" + c, s = Format(PowerMin) + "~" + Format(PowerMax), u = "dBm", c = pass ? "PASS" : "FAIL", d = Format(power) });
                if (!pass)
                {
                    failed.Add("CH" + c + " " + Format(power) + " dBm");
                }
            }

            this.results[ch] = data;
            if (failed.Count > 0)
            {
                return Fail("RF010", Comname + " TX power out of " + Format(PowerMin) + "~" + Format(PowerMax) + " dBm: " + string.Join(", ", failed), ref errorcode, ref errormsg);
            }

            return 0;
        }

        public LogRFtest CalrebexInitCloudLogParam(string state, string ManufacturerModel, string GoldPlateSN, int CH, string OrderCode, string Sn, string errormsg)
        {
            string date;
            this.lineLossDate.TryGetValue(CH, out date);
            return new LogRFtest
            {
                orderCode = OrderCode,
                productmodel = ManufacturerModel,
                sn = Sn,
                GoldPlateSN = GoldPlateSN,
                GoldPlateVer = "",
                linelossdate = date ?? "",
                InstrumentSN = this.InstrumentSN,
                standardparameterVer = this.standardVer,
                RFTestResult = state,
                ErrorMsg = errormsg
            };
        }

        public TotalRFTestResultData CalrebexGetRFProcessData(int RFport)
        {
            TotalRFTestResultData data;
            return this.results.TryGetValue(RFport, out data) ? data : new TotalRFTestResultData();
        }

        public int CalrebexRFTestEnded()
        {
            this.connected = false;
            this.results.Clear();
            return 0;
        }

        private int CheckPort(string Comname, int ch, ref string errorcode, ref string errormsg)
        {
            if (!this.connected)
            {
                return Fail("RF007", "instrument is not connected", ref errorcode, ref errormsg);
            }

            var map = this.RFport2ComList.Find(p => p.COMnum == Comname);
            if (map == null || PortNumber(map.RFport) != ch)
            {
                return Fail("RF008", Comname + " is not mapped to RF" + ch, ref errorcode, ref errormsg);
            }

            return 0;
        }

        private string LineLossPath()
        {
            return Path.Combine(Environment.CurrentDirectory, "LineLoss_" + this.InstrumentSN + ".txt");
        }

        private static double RigLoss(int port, int channel)
        {
            var mhz = channel == 14 ? 2484 : 2412 + 5 * (channel - 1);
            return 1.2 + 0.3 * port + (mhz - 2412) * 0.01;
        }

        private static int PortNumber(string rfport)
        {
            int n;
            return rfport != null && rfport.StartsWith("RF") && int.TryParse(rfport.Substring(2), out n) ? n : 0;
        }

        private static string Format(double value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static int Fail(string code, string text, ref string errorcode, ref string error)
        {
            errorcode = code;
            error = text;
            return 1;
        }
    }
}
