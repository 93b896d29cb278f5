/*
 * Drives RFbusiness through the station sequence: InitRFTestEnvironment, GetStandardfromCloud,
 * GetLineLossFile and ConnectDevice, then a channel test or a line-loss calibration. Each test
 * opens its own RFWorkDir, so every relative file these calls read or write lands in a fresh
 * current directory. The last test runs the steps in a state where they cannot succeed and checks
 * the code each one returns through its ref argument.
 */
using System.IO;
using System.Linq;
using EldaVex;
using VelraLin;
using Xunit;

namespace EvriVan.Tests.RFTest
{
    public class RFbusinessTests
    {
        const string SeededLoss = "RF1,1.50,1.55,1.60,1.65,1.70,1.75,1.80,1.85,1.90,1.95,2.00,2.05,2.10,2.22,2026-12-01 08:00:00\n"
                                + "RF2,1.80,1.85,1.90,1.95,2.00,2.05,2.10,2.15,2.20,2.25,2.30,2.35,2.40,2.52,2026-12-01 08:00:00\n";

        [Fact]
        public void TestsAChannelAndLogsTheResult()
        {
            using var dir = new RFWorkDir();
            // Relative path, so it lands in the RFWorkDir; the name carries the InstrumentSN
            // "IQ-0001" that Para supplies, and the file holds one line each for RF1 and RF2, the
            // ports Para maps.
            File.WriteAllText("LineLoss_IQ-0001.txt", SeededLoss);
            var rf = new RFbusiness();
            string code = "", error = "";
            Assert.Equal(0, rf.InitRFTestEnvironment(RFWorkDir.Para(), ref code, ref error));
            Assert.Equal(0, rf.GetStandardfromCloud(ref code, ref error));
            Assert.Equal(0, rf.GetLineLossFile(ref code, ref error));
            Assert.Equal(0, rf.ConnectDevice(ref code, ref error));

            // COM61 is mapped to RF2 in Para; the same number 2 is then used to read the process
            // data back.
            Assert.Equal(0, rf.Do_RF_test("COM61", 2, "BK7231N", ref code, ref error));
            var data = rf.GetRFProcessData(2);
            Assert.Equal(new[] { "TX_POWER_CH1", "TX_POWER_CH7", "TX_POWER_CH13" }, data.DataList.Select(d => d.i));
            Assert.All(data.DataList, d => Assert.Equal("PASS", d.c));
            var log = rf.InitCloudLogParam("success", "WB3S", "X-WB3S-01", 2, "ORD-7", "SN-1", "");
            Assert.Equal(("success", "ORD-7", "SN-1"), (log.RFTestResult, log.orderCode, log.sn));
            // After TestEnded, the process data for 2 is expected to be empty.
            Assert.Equal(0, rf.TestEnded());
            Assert.Empty(rf.GetRFProcessData(2).DataList);
        }

        [Fact]
        public void LineLossCalibrationHandsTheLossBack()
        {
            using var dir = new RFWorkDir();
            var rf = new RFbusiness();
            string code = "", error = "";
            rf.InitRFTestEnvironment(RFWorkDir.Para(), ref code, ref error);
            rf.ConnectDevice(ref code, ref error);
            WIFI2_4LineLoss loss = null;

            // Only Init and ConnectDevice come first here; GetStandardfromCloud and
            // GetLineLossFile are skipped, and calibration is still expected to return 0 and fill
            // loss.
            Assert.Equal(0, rf.LineLossCalibration("COM60", 1, "BK7231N", ref loss, ref code, ref error));
            Assert.NotNull(loss);
            Assert.Equal(0, rf.Do_RF_test("COM60", 1, "BK7231N", ref code, ref error));
        }

        [Fact]
        public void DriverErrorsReachTheCaller()
        {
            using var dir = new RFWorkDir();
            var rf = new RFbusiness();
            string code = "", error = "";
            // Calling TestEnded before any setup is expected to return 1, not 0.
            Assert.Equal(1, rf.TestEnded());

            var para = RFWorkDir.Para();
            // An empty port-to-COM list makes init fail with code RF001.
            para.RFport2ComList.Clear();
            Assert.NotEqual(0, rf.InitRFTestEnvironment(para, ref code, ref error));
            Assert.Equal("RF001", code);

            para = RFWorkDir.Para();
            // With IsCloud false and this host name, init still returns 0, but each later step
            // fails with its own code: RF005, RF006, RF004, then RF007.
            para.IsCloud = false;
            para.InstrumentIP = "instrument";
            Assert.Equal(0, rf.InitRFTestEnvironment(para, ref code, ref error));
            Assert.NotEqual(0, rf.GetStandardfromCloud(ref code, ref error));
            Assert.Equal("RF005", code);
            Assert.NotEqual(0, rf.GetLineLossFile(ref code, ref error));
            Assert.Equal("RF006", code);
            Assert.NotEqual(0, rf.ConnectDevice(ref code, ref error));
            Assert.Equal("RF004", code);
            Assert.NotEqual(0, rf.Do_RF_test("COM60", 1, "BK7231N", ref code, ref error));
            Assert.Equal("RF007", code);
            WIFI2_4LineLoss loss = null;
            // Cleared so the Contains check sees only the message from this call.
            error = "";
            Assert.NotEqual(0, rf.LineLossCalibration("COM60", 1, "BK7231N", ref loss, ref code, ref error));
            Assert.Equal("RF007", code);
            Assert.Contains("not connected", error);
            Assert.Null(loss);
        }
    }
}
