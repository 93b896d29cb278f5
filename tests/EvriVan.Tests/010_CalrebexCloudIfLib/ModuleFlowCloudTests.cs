using CalrebexCloudIfLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvriVan.Tests.Cloud
{
    /// <summary>
    /// The cloud requests 008's module flows make through CalrebexCloudHelp (CalrebexCloudIf.CallApi) beyond the
    /// BLL's: CheckSn's passed-station query, TestLogToCloud's log and its query, Pack.NewPacking.
    /// </summary>
    public class ModuleFlowCloudTests
    {
        public ModuleFlowCloudTests()
        {
            CloudFixture.Login();
        }

        static JObject Call(object req, string api, string version = "1.0") => CalrebexCloudIf.CallApi<JObject>(req, api, version);

        [Fact]
        public void Passed_query_follows_the_committed_status_and_the_test_log_reads_back()
        {
            var (order, _) = CloudFixture.AddOrder();
            object passed = new { sn = "SN-F1", nodeCode = CloudFixture.AuthStation };
            Assert.False((bool)Call(passed, "s.pt.dev.check.node.isPassed", "2.0")["result"]);

            // as CheckSn then Stationstatus: reset, commit fail (not passed), reset, commit pass
            foreach (int status in new[] { 0, 1 })
            {
                string requestId = (string)Call(new { sn = "SN-F1", stationCode = CloudFixture.AuthStation, orderCode = order }, "s.pt.dev.production.station.reset")["result"]["requestId"];
                Assert.True((bool)Call(new { sn = "SN-F1", stationCode = CloudFixture.AuthStation, requestId, status, orderCode = order }, "s.pt.dev.production.station.status.commit")["success"]);
                Assert.Equal(status == 1, (bool)Call(passed, "s.pt.dev.check.node.isPassed", "2.0")["result"]);
            }
            Assert.False((bool)Call(new { sn = "SN-F1", nodeCode = CloudFixture.CheckStation }, "s.pt.dev.check.node.isPassed", "2.0")["result"]);

            // as TestLogToCloud, then CheckSn's query of the itest logs
            var log = new { orderCode = order, nodeCode = CloudFixture.AuthStation, sn = "SN-F1", bizType = "itest", testResult = 1, testResultData = "{\"rf\":1}" };
            Assert.True((bool)Call(log, "s.pt.production.log.test.add", "3.0")["success"]);
            var query = new { sn = "SN-F1", orderCode = order, nodeCode = CloudFixture.AuthStation, bizType = "itest" };
            JArray logs = (JArray)Call(query, "s.pt.production.log.test.get")["result"];
            Assert.Equal("{\"rf\":1}", (string)Assert.Single(logs)["testResultData"]);
            Assert.Empty((JArray)Call(new { query.sn, query.orderCode, query.nodeCode, bizType = "" }, "s.pt.production.log.test.get")["result"]);
        }

        [Fact]
        public void Packing_counts_the_package_and_the_order_and_refuses_a_repacked_sn()
        {
            var (order, _) = CloudFixture.AddOrder();
            JObject Pack(string sn, string package) => Call(new { orderCode = order, packageCode = package, packageType = "tape", sn, stationCode = CloudFixture.CheckStation }, "s.pt.production.package.pack");

            JObject first = Pack("SN-P1", "BOX1");
            Assert.Equal((1, 1), ((int)first["result"]["thisPackNum"], (int)first["result"]["allPackNum"]));
            JObject second = Pack("SN-P2", "BOX1");
            Assert.Equal((2, 2), ((int)second["result"]["thisPackNum"], (int)second["result"]["allPackNum"]));
            JObject third = Pack("SN-P3", "BOX2");
            Assert.Equal((1, 3), ((int)third["result"]["thisPackNum"], (int)third["result"]["allPackNum"]));
            Assert.Equal("SN_ALREADY_PACKED", (string)Pack("SN-P2", "BOX2")["errorCode"]);
            Assert.Equal("STATION_NOT_EXIST", (string)Call(new { orderCode = order, packageCode = "BOX1", sn = "SN-P4", stationCode = "NOPE" }, "s.pt.production.package.pack")["errorCode"]);
        }
    }
}
