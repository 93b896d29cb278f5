using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using CalrebexCloudIfLib;
using Xunit;

namespace EvriVan.Tests.Cloud
{
    public class CloudIfTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this sign-in and language reset run
        /// before each one.
        /// </summary>
        public CloudIfTests()
        {
            CloudFixture.Login();
            CalrebexCloudIf.SetLanguage(CalrebexCloudIf._lang.zhCN);
        }

        /// <summary>
        /// The MAC is left empty by default, and the cloud then issues one, which the authorize
        /// test checks is 12 upper-case hex digits; the software version sent is fixed.
        /// </summary>
        static IndependentAuthRsp Authorize(string tokenId, string sn, string mac = "")
            => CalrebexCloudIf.IndependentAuth(new IndependentAuthReq { mac = mac, tokenId = tokenId, stationCode = CloudFixture.AuthStation, sn = sn, sftVersion = "1.0.0.0" });

        /// <summary>
        /// Built from the authorize response, so it can only be used after Authorize succeeded; the
        /// Wi-Fi name and empty password match what CloudFixture.AddOrder seeds into the token.
        /// </summary>
        static IndependentValidateReq ValidateReq(string tokenId, string sn, IndependentAuthRsp auth) => new IndependentValidateReq
        {
            mac = auth.result.mac, tokenId = tokenId, stationCode = CloudFixture.AuthStation, sn = sn,
            accessKey = auth.result.accessKey, uuid = auth.result.uuid, wifiHotspotName = "SmartLife", wifiPassword = "",
        };

        /// <summary>
        /// The reset must come first, because its requestId is what the commit is tied to; the
        /// commit's result is the order's passed count, so on a fresh order the first commit
        /// returns 1.
        /// </summary>
        static int Commit(string order, string station, string sn)
        {
            var reset = CalrebexCloudIf.StationReset(new StationResetReq { sn = sn, orderCode = order, stationCode = station });
            var commit = CalrebexCloudIf.StationStatusCommit(new StationStatusCommitReq { sn = sn, orderCode = order, stationCode = station, status = 1, requestId = reset.result.requestId });
            Assert.True(commit.success, commit.errorMsg);
            return commit.result;
        }

        [Fact]
        public void Login_and_user_info_wrong_password_refused()
        {
            // A wrong password comes back as a failed response, not null, carrying the cloud's
            // USER_PASSWORD_ERROR code.
            var bad = CalrebexCloudIf.UserLogin(new UserLoginReqParas { username = CloudFixture.User, password = "wrong" }, "1.0");
            Assert.False(bad.success);
            Assert.Equal("USER_PASSWORD_ERROR", bad.errorCode);

            // Signs in again with the right password before reading user info, so the info call
            // runs on a valid session.
            Assert.True(CalrebexCloudIf.UserLogin(new UserLoginReqParas { username = CloudFixture.User, password = CloudFixture.Password }, "1.0").success);
            var info = CalrebexCloudIf.GetUserInfo(new GetUserInfoReq(), "1.0");
            Assert.Equal((CloudFixture.User, CloudFixture.FactoryCode, CloudFixture.FactoryName), (info.result.username, info.result.factoryCode, info.result.factoryName));
        }

        [Fact]
        public void Work_order_token_and_craft_line_unknown_order_refused_with_its_text()
        {
            // Type zigbee and amount 7 differ from AddOrder's defaults, so reading them back
            // proves the token lookup returns this order's own token.
            var (order, token) = CloudFixture.AddOrder("zigbee", 7);
            var wo = CalrebexCloudIf.GetWorkOrderInfo(new GetWorkOrderInfoReq { orderCode = order }, "1.0");
            Assert.Equal(token, wo.result.tokenId);
            var ti = CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = wo.result.tokenId }, "1.0");
            Assert.Equal(("zigbee", "NON_FIRMWARE", 7), (ti.result.type, ti.result.productionWay, ti.result.amount));
            var craft = CalrebexCloudIf.GetCraftLine(new GetCraftLineReq { orderCode = order }, "2.0");
            Assert.Equal("auth", craft.result.nodeList.Single(n => n.code == CloudFixture.AuthStation).programs);

            // With English set, a refused call's errorMsg is the English description, which is why
            // it equals the lang "en" text and not the "zh" one.
            CalrebexCloudIf.SetLanguage(CalrebexCloudIf._lang.enUS);
            var unknown = CalrebexCloudIf.GetWorkOrderInfo(new GetWorkOrderInfoReq { orderCode = "NO-SUCH-ORDER" }, "1.0");
            Assert.False(unknown.success);
            var en = CalrebexCloudIf.GetErrorCodeInfo(new GetErrorCodeInfoReq { code = unknown.errorCode, lang = "en" }, "1.0");
            var zh = CalrebexCloudIf.GetErrorCodeInfo(new GetErrorCodeInfoReq { code = unknown.errorCode, lang = "zh" }, "1.0");
            Assert.Equal(unknown.errorMsg, en.result.desc);
            Assert.NotEqual(en.result.desc, zh.result.desc);
            Assert.False(CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = "NO-SUCH-TOKEN" }, "1.0").success);
        }

        [Fact]
        public void Authorize_validate_and_check_one_module_counts_the_amount()
        {
            var (order, token) = CloudFixture.AddOrder();
            var auth = Authorize(token, "SN-A1");
            Assert.True(auth.success, auth.errorMsg);
            // A MAC issued by the cloud is 12 upper-case hex digits.
            Assert.Matches("^[0-9A-F]{12}$", auth.result.mac);
            Assert.False(string.IsNullOrEmpty(auth.result.accessKey) || string.IsNullOrEmpty(auth.result.uuid));

            Assert.True(CalrebexCloudIf.IndependentValidate(ValidateReq(token, "SN-A1", auth)).success);
            var check = new IndependentCheckReq { mac = auth.result.mac, tokenId = token, sn = "SN-A1", accessKey = auth.result.accessKey, uuid = auth.result.mac };
            Assert.True(CalrebexCloudIf.IndependentCheck(check, "1.0").success);
            var psk = new CheckSecretKeyReq { uuid = auth.result.uuid };
            // The psk key returned at authorization is sent back as a KeyType.key entry for the
            // cloud to compare.
            psk.keys.Add(new KeysItem { type = KeyType.key, val = auth.result.pskKey });
            Assert.True(CalrebexCloudIf.CheckSecretKey(psk, "1.0").success);
            // The order was seeded in this test, so this first committed pass makes the count 1.
            Assert.Equal(1, Commit(order, CloudFixture.AuthStation, "SN-A1"));
        }

        [Fact]
        public void Offered_version_file_download_with_md5_check_and_module_sign()
        {
            // Random content, so equal bytes after download can only come from the served file.
            byte[] data = RandomNumberGenerator.GetBytes(3000);
            CloudFixture.AddSoftware("Calrebex.RF.Beken", "1.3.0", "Calrebex.RF.Beken_1.3.0.zip", data);
            // Asking with the version already offered yields a null result: nothing newer exists.
            Assert.Null(CalrebexCloudIf.SoftwareVerUpgrade(new SoftwareVerUpgradeReqParas { name = "Calrebex.RF.Beken", version = "1.3.0" }).result);
            var offer = CalrebexCloudIf.SoftwareVerUpgrade(new SoftwareVerUpgradeReqParas { name = "Calrebex.RF.Beken", version = "1.1.0" });
            var file = offer.result.fileList[0];
            Assert.Equal(("Calrebex.RF.Beken_1.3.0.zip", "1.3.0"), (file.name, offer.result.version));

            string dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            Assert.True(Download(file.url, file.md5, file.size, dest));
            Assert.Equal(data, File.ReadAllBytes(dest));
            File.Delete(dest);
            // With a digest that differs from the file's, the download reports failure and leaves
            // no file at dest.
            Assert.False(Download(file.url, new string('0', 32), file.size, dest));
            Assert.False(File.Exists(dest));

            var (_, token) = CloudFixture.AddOrder("zigbee");
            var sign = CalrebexCloudIf.GetModuleSign(new GetModuleSignReqParas { firmwareName = "calrebex_zigbee", mac = "A4CF12000009", tokenId = token });
            Assert.False(string.IsNullOrEmpty(sign.result.sign));
        }

        /// <summary>
        /// DownloadFile reports through the workComplete callback, whose e.Result is the bool
        /// outcome; the event lets this thread wait for it and then read ok.
        /// </summary>
        static bool Download(string url, string md5, int size, string dest)
        {
            bool ok = false;
            var done = new ManualResetEvent(false);
            new CalrebexCloudIf().DownloadFile(new DownloadFileReqParas
            {
                url = url, md5 = md5, fileSize = size, DestinationFile = dest,
                workComplete = (s, e) => { ok = (bool)e.Result; done.Set(); },
            }, "1.0");
            // A callback that never comes fails the test after 10 seconds instead of hanging it.
            Assert.True(done.WaitOne(10000));
            return ok;
        }

        [Fact]
        public void Address_follows_SetUrlSftVer_type_setting_and_unreachable_cloud_gives_null()
        {
            // For the Daily type the address comes from UrlSetting plus "_DAILY"; pointing it at a
            // local port where no cloud answers makes calls return null rather than a failed
            // response.
            Environment.SetEnvironmentVariable(CalrebexCloudIf.UrlSetting + "_DAILY", "http://127.0.0.1:9/");
            try
            {
                CalrebexCloudIf.SetUrlSftVer("2.7.2", "SYLEVEX", CalrebexCloudIf._LoginUrlType.Daily);
                Assert.Null(CalrebexCloudIf.GetUserInfo(new GetUserInfoReq(), "1.0"));
            }
            finally
            {
                CalrebexCloudIf.SetUrlSftVer("2.7.2", "SYLEVEX", CalrebexCloudIf._LoginUrlType.RELEASE);
                Environment.SetEnvironmentVariable(CalrebexCloudIf.UrlSetting + "_DAILY", null);
            }
            Assert.True(CalrebexCloudIf.GetUserInfo(new GetUserInfoReq(), "1.0").success);
        }
    }
}
