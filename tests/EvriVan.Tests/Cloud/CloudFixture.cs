using System;
using CalrebexCloudIfLib;
using CloudStub;
using Newtonsoft.Json.Linq;

namespace EvriVan.Tests.Cloud
{
    /// <summary>
    /// The cloud stand-in shared by every test of the run: started once on a free 127.0.0.1 port, with the setting
    /// CALREBEX_CLOUD_URL pointing CalrebexCloudIf at it, and one seeded operator. Tests seed their own fresh
    /// orders/tokens, so they don't disturb each other.
    /// </summary>
    public static class CloudFixture
    {
        public const string User = "operator", Password = "op-123456", FactoryCode = "F001", FactoryName = "Line 1";
        public const string AuthStation = "AUTH01", CheckStation = "CHECK01";

        static readonly Lazy<CloudServer> server = new Lazy<CloudServer>(() =>
        {
            var s = new CloudServer().Start();
            Environment.SetEnvironmentVariable(CalrebexCloudIf.UrlSetting, s.Url);
            s.Seed(new JObject { ["users"] = new JArray(new JObject { ["username"] = User, ["password"] = Password, ["factoryCode"] = FactoryCode, ["factoryName"] = FactoryName }) });
            return s;
        });

        /// <summary>The running stand-in (started on first use).</summary>
        public static CloudServer Server => server.Value;

        /// <summary>Signs the seeded operator in; CalrebexCloudIf keeps the session for every later call.</summary>
        public static void Login()
        {
            _ = Server;
            if (CalrebexCloudIf.UserLogin(new UserLoginReqParas { username = User, password = Password }) == null)
                throw new InvalidOperationException("cloud stand-in not reachable");
        }

        /// <summary>
        /// Seeds a fresh work order with its own token (type, amount) and a craft line of AuthStation ("auth") and
        /// CheckStation ("check"); returns the order code and token id.
        /// </summary>
        public static (string OrderCode, string TokenId) AddOrder(string type = "wifi", int amount = 10, string productionWay = "NON_FIRMWARE")
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            string order = "WO" + id, token = "TK" + id;
            Server.Seed(new JObject
            {
                ["tokens"] = new JArray(new JObject
                {
                    ["id"] = token, ["type"] = type, ["productId"] = "p" + id, ["productionId"] = "pd" + id, ["productionWay"] = productionWay,
                    ["wifiHotspotName"] = "SmartLife", ["wifiPassword"] = "", ["amount"] = amount,
                }),
                ["orders"] = new JArray(new JObject
                {
                    ["orderCode"] = order, ["tokenId"] = token,
                    ["nodeList"] = new JArray(new JObject { ["code"] = AuthStation, ["programs"] = "auth" }, new JObject { ["code"] = CheckStation, ["programs"] = "check" }),
                }),
            });
            return (order, token);
        }

        /// <summary>Seeds a file, served at Server.Url + "files/" + name.</summary>
        public static void AddFile(string name, byte[] data)
            => Server.Seed(new JObject { ["files"] = new JArray(new JObject { ["name"] = name, ["base64"] = Convert.ToBase64String(data) }) });

        /// <summary>Seeds a software (e.g. an RF plug-in) offered at this version with one file.</summary>
        public static void AddSoftware(string name, string version, string fileName, byte[] data)
        {
            AddFile(fileName, data);
            Server.Seed(new JObject { ["softwares"] = new JArray(new JObject { ["name"] = name, ["version"] = version, ["files"] = new JArray(fileName) }) });
        }
    }
}
