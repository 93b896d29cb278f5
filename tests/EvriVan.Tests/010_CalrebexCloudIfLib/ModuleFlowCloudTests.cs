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
        public void Older_authorization_validates_the_issued_key_and_id_once()
        {
            // as WiFiBurnAuthorize: s.pt.dev.auth with the module's id, then s.pt.dev.validate with what the module holds
            var (_, token) = CloudFixture.AddOrder(amount: 5);
            var auth = CalrebexCloudIf.Authorize(new AuthReqParas { id = "pdX" + "A1B2C3D4E5F7", mac = "A1B2C3D4E5F7", sn = "SN-V1", tokenId = token, type = "wifi", sftVersion = "1.0" });
            Assert.True(auth.success, auth.errorMsg);
            object validate = new { tokenId = token, accessKey = auth.result.accessKey, id = auth.result.id, sn = "SN-V1" };
            Assert.Equal(1, (int)Call(validate, "s.pt.dev.validate")["result"]);
            Assert.Equal(1, (int)Call(validate, "s.pt.dev.validate", "2.0")["result"]);
            Assert.Equal("AUTH_NOT_ISSUED", (string)Call(new { tokenId = token, accessKey = "0000", id = auth.result.id }, "s.pt.dev.validate")["errorCode"]);
        }

        [Fact]
        public void Replacement_record_is_checked_against_the_new_modules_issued_key()
        {
            // the new module was authorized (and validated) under the token, as the BLL's Register and CloudCheck do
            var (_, token) = CloudFixture.AddOrder(amount: 5);
            JObject issued = (JObject)Call(new { tokenId = token, sn = "SN-R2", mac = "" }, "s.pt.dev.production.auth")["result"];
            Assert.True((bool)Call(new { tokenId = token, accessKey = issued["accessKey"], mac = issued["mac"], uuid = issued["uuid"] }, "s.pt.dev.production.auth.validate")["success"]);

            // as ReplacementInfoCheck: get (none), add, check with what the module holds, get (done); SN by the module's uuid
            object key = new { tokenId = token, sn = "SN-R1" };
            Assert.Equal(JTokenType.Null, Call(key, "s.pt.dev.replacement.sn.get")["result"].Type);
            object check = new { tokenId = token, sn = "SN-R1", uuid = issued["uuid"], mac = issued["mac"], authKey = issued["accessKey"] };
            Assert.Equal("REPLACEMENT_NOT_EXIST", (string)Call(check, "s.pt.dev.replacement.check")["errorCode"]);
            Assert.True((bool)Call(key, "s.pt.dev.replacement.sn.add")["success"]);
            Assert.Equal(0, (int)Call(key, "s.pt.dev.replacement.sn.get")["result"]["status"]);
            Assert.Equal("AUTH_NOT_ISSUED", (string)Call(new { tokenId = token, sn = "SN-R1", uuid = issued["uuid"], mac = issued["mac"], authKey = "0" }, "s.pt.dev.replacement.check")["errorCode"]);
            Assert.True((bool)Call(check, "s.pt.dev.replacement.check")["success"]);
            Assert.Equal(1, (int)Call(key, "s.pt.dev.replacement.sn.get")["result"]["status"]);
            Assert.Equal("SN-R2", (string)Call(new { uuid = issued["uuid"] }, "s.pt.dev.sn.uuid.get")["result"]["sn"]);
        }

        [Fact]
        public void Unit_data_of_the_order_imei_psk_jd_key_inductive_ffs_and_homekit()
        {
            var (order, token) = CloudFixture.AddOrder("nbIot");
            CloudFixture.Server.Seed(new JObject
            {
                ["files"] = new JArray(new JObject { ["name"] = "ffs-" + order + ".pem", ["text"] = "-----BEGIN CERTIFICATE-----" }),
                ["units"] = new JArray(new JObject
                {
                    ["orderCode"] = order, ["tokenId"] = token, ["sn"] = "SN-U1", ["mac"] = "A1B2C3D4E5F8", ["imei"] = "860000000000001", ["psk"] = "psk-1", ["jdSecretKey"] = "jd-1",
                    ["inductive"] = new JObject { ["channelCode"] = "CH1", ["identificationName"] = "CXEI", ["identificationValue"] = "V1", ["customerProductModel"] = "M1" },
                    ["ffs"] = new JObject { ["pin"] = "1234", ["certificateFile"] = "ffs-" + order + ".pem", ["publicKeyData"] = "PUB", ["privateKeyData"] = "PRI" },
                    ["homekit"] = new JObject { ["accessoryName"] = "Lamp", ["auuid"] = "AU-1", ["atoken"] = "AT-1", ["setupCode"] = "111-22-333" },
                }),
            });

            // NB Authorize: IMEI and PSK by SN; an SN the order does not hold is refused
            JObject detail = (JObject)Call(new { type = "SN", value = "SN-U1" }, "s.pt.production.info.detail.get")["result"];
            Assert.Equal(("860000000000001", "psk-1"), ((string)detail["attributes"]["IMEI"], (string)detail["attributes"]["PSK"]));
            Assert.Equal("UNIT_DATA_NOT_EXIST", (string)Call(new { type = "SN", value = "SN-U9" }, "s.pt.production.info.detail.get")["errorCode"]);
            // WiFi JDRegister: the order's SN query
            JObject query = (JObject)Call(new { orderCode = order, tokenId = token, keyType = "sn", key = "SN-U1", printed = "Y", offset = 0, limit = 50 }, "s.pt.production.sn.query")["result"];
            Assert.Equal("jd-1", (string)Assert.Single((JArray)query["datas"])["jdSecretKey"]);
            // inductive and FFS data by order and SN; the FFS certificate is downloaded from the address given
            Assert.Equal("V1", (string)Call(new { orderCode = order, sn = "SN-U1" }, "s.pt.dev.inductive.info.get")["result"]["identificationValue"]);
            JObject ffs = (JObject)Call(new { orderCode = order, sn = "SN-U1" }, "s.pt.dev.ffs.get")["result"];
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal("-----BEGIN CERTIFICATE-----", http.GetStringAsync((string)ffs["certificateFile"]["fullUrl"]).Result);
            // HomeKit: the SN's data, then the module's write confirmed by its auuid
            Assert.Equal("AT-1", (string)Call(new { sn = "SN-U1" }, "s.pt.dev.homekit.get")["result"]["atoken"]);
            Assert.False((bool)Call(new { sn = "SN-U1", auuid = "AU-0" }, "s.pt.dev.homekit.atoken")["success"]);
            Assert.True((bool)Call(new { sn = "SN-U1", auuid = "AU-1" }, "s.pt.dev.homekit.atoken")["result"]);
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
