// Stand-in for the factory cloud (which can't be had): a small HTTP server on 127.0.0.1 that answers the APIs
// CalrebexCloudIfLib.CalrebexCloudIf calls, from an in-memory store that a test or a JSON seed file fills.
// Wire format (chosen for this stand-in, the same as the client's): POST / with
// {api, version, lang, token, data}; reply {success, errorCode, errorMsg, result}. GET /files/<name> serves files.
// Sign-in is a plain stand-in: seeded users with plain passwords.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace CloudStub
{
    public sealed class CloudServer : IDisposable
    {
        class Refused : Exception
        {
            public readonly string Code;
            public Refused(string code) { Code = code; }
        }

        class AuthRecord
        {
            public string TokenId, Sn, Mac, Uuid, AccessKey, PskKey;
            public bool Validated;
        }

        // The stand-in's own error codes and texts; seeds may add more.
        static readonly string[][] OwnErrors =
        {
            new[] { "USER_PASSWORD_ERROR", "用户名或密码错误", "Wrong user name or password" },
            new[] { "SESSION_INVALID", "未登录或登录已失效", "Not signed in" },
            new[] { "API_NOT_EXIST", "接口不存在", "Unknown API" },
            new[] { "ORDER_NOT_EXIST", "工单不存在", "Work order does not exist" },
            new[] { "TOKEN_NOT_EXIST", "token不存在", "Token does not exist" },
            new[] { "STATION_NOT_EXIST", "工站不在工单的工艺线中", "Station is not in the order's craft line" },
            new[] { "REQUEST_ID_INVALID", "请求id无效或已使用", "Request id was not issued or is used" },
            new[] { "TOKEN_AMOUNT_USED_UP", "授权数量已用完", "The token's amount is used up" },
            new[] { "AUTH_NOT_ISSUED", "授权信息不是云端签发的", "Key, uuid or MAC was not issued by the cloud" },
            new[] { "AUTH_NOT_VALIDATED", "模块授权未确认", "The module's authorization was not validated" },
            new[] { "SECRET_KEY_MISMATCH", "密钥与签发的不一致", "The key differs from the issued one" },
            new[] { "SOFTWARE_NOT_EXIST", "软件不存在", "Unknown software" },
            new[] { "FIRMWARE_NOT_EXIST", "固件不存在", "Unknown firmware" },
            new[] { "ERROR_CODE_NOT_EXIST", "错误码不存在", "Unknown error code" },
            new[] { "SN_ALREADY_PACKED", "SN已装箱", "The SN is already packed" },
            new[] { "REPLACEMENT_NOT_EXIST", "没有该SN的替换记录", "No replacement record for the SN" },
            new[] { "UNIT_DATA_NOT_EXIST", "没有该SN的生产数据", "No production data for the SN" },
        };

        readonly object m_lock = new object();
        readonly Dictionary<string, JObject> m_users = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> m_sessions = new Dictionary<string, string>();
        readonly Dictionary<string, JObject> m_tokens = new Dictionary<string, JObject>();
        readonly Dictionary<string, JObject> m_orders = new Dictionary<string, JObject>();
        readonly Dictionary<string, string[]> m_errors = new Dictionary<string, string[]>();
        readonly Dictionary<string, byte[]> m_files = new Dictionary<string, byte[]>();
        readonly Dictionary<string, JObject> m_softwares = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> m_flashSizes = new Dictionary<string, string>();
        readonly List<JObject> m_notices = new List<JObject>();
        readonly HashSet<string> m_noticesDealt = new HashSet<string>();
        readonly List<JObject> m_incoming = new List<JObject>();
        readonly Dictionary<string, int> m_packageCodes = new Dictionary<string, int>();
        readonly Dictionary<string, JObject> m_stations = new Dictionary<string, JObject>();
        readonly List<AuthRecord> m_auths = new List<AuthRecord>();
        readonly List<JToken> m_authLogs = new List<JToken>();
        readonly byte[] m_secret = RandomNumberGenerator.GetBytes(32);
        readonly List<JObject> m_testLogs = new List<JObject>();
        readonly Dictionary<string, List<string>> m_packages = new Dictionary<string, List<string>>();
        readonly Dictionary<string, JObject> m_replacements = new Dictionary<string, JObject>();
        /// <summary>
        /// Per-SN production data of an order, seeded as units:[{orderCode,tokenId,sn,mac,printed,imei,psk,jdSecretKey,
        /// inductive:{channelCode,identificationName,identificationValue,customerProductModel},
        /// ffs:{pin,certificateFile:name,publicKeyData,privateKeyData,yubiKeyPublicKeyData}, homekit:{accessoryName,...,auuid,atoken,...}}]
        /// </summary>
        readonly List<JObject> m_units = new List<JObject>();
        long m_nextMac = 0x02CB00000000 + RandomNumberGenerator.GetInt32(0x10000) * 0x10000L;
        WebApplication m_app;

        /// <summary>Base address, e.g. http://127.0.0.1:40123/ (set once started)</summary>
        public string Url { get; private set; }

        public CloudServer()
        {
            foreach (var e in OwnErrors)
                m_errors[e[0]] = new[] { e[1], e[2] };
        }

        /// <summary>Starts listening on 127.0.0.1:port (0 = any free port).</summary>
        public CloudServer Start(int port = 0)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            m_app = builder.Build();
            m_app.Run(Handle);
            m_app.StartAsync().GetAwaiter().GetResult();
            Url = m_app.Urls.First().TrimEnd('/') + "/";
            return this;
        }

        /// <summary>Blocks until Ctrl+C or SIGTERM.</summary>
        public void WaitForShutdown() => m_app.WaitForShutdown();

        public void Dispose()
        {
            m_app?.StopAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Adds to the store: {users:[{username,password,factoryCode,factoryName}],
        /// tokens:[{id,type,productId,productionId,productionWay,wifiHotspotName,wifiPassword,amount}],
        /// orders:[{orderCode,tokenId,nodeList:[{code,programs}]}], errors:[{code,zh,en}],
        /// files:[{name, text | base64}], softwares:[{name,version,files:[name]}], firmwares:[{fingerprint,flashSize}],
        /// notices:[{radioCode,title,content}], incoming:[{sn,mac,pid,ssid,countryCode,firmwareKey,firmwareName,firmwareVersion,imei,authStatus,uuid}]}.
        /// </summary>
        public void Seed(JObject seed)
        {
            lock (m_lock)
            {
                foreach (JObject u in Items(seed, "units")) m_units.Add(u);
                foreach (JObject u in Items(seed, "users")) m_users[(string)u["username"]] = u;
                foreach (JObject t in Items(seed, "tokens")) { t["usedAmount"] = 0; m_tokens[(string)t["id"]] = t; }
                foreach (JObject o in Items(seed, "orders")) m_orders[(string)o["orderCode"]] = o;
                foreach (JObject e in Items(seed, "errors")) m_errors[(string)e["code"]] = new[] { (string)e["zh"], (string)e["en"] };
                foreach (JObject f in Items(seed, "files"))
                    m_files[(string)f["name"]] = f["base64"] != null ? Convert.FromBase64String((string)f["base64"]) : Encoding.UTF8.GetBytes((string)f["text"]);
                foreach (JObject s in Items(seed, "softwares")) m_softwares[(string)s["name"]] = s;
                foreach (JObject f in Items(seed, "firmwares")) m_flashSizes[(string)f["fingerprint"]] = (string)f["flashSize"];
                foreach (JObject n in Items(seed, "notices")) m_notices.Add(n);
                foreach (JObject i in Items(seed, "incoming")) m_incoming.Add(i);
            }
        }

        public void Seed(string json) => Seed(JObject.Parse(json));

        static IEnumerable<JToken> Items(JObject seed, string name) => (seed[name] as JArray) ?? new JArray();

        async Task Handle(HttpContext ctx)
        {
            if (HttpMethods.IsGet(ctx.Request.Method) && ctx.Request.Path.StartsWithSegments("/files", out PathString rest))
            {
                byte[] data;
                lock (m_lock)
                    m_files.TryGetValue(Uri.UnescapeDataString(rest.Value.TrimStart('/')), out data);
                ctx.Response.StatusCode = data == null ? 404 : 200;
                if (data != null)
                    await ctx.Response.Body.WriteAsync(data);
                return;
            }
            if (!HttpMethods.IsPost(ctx.Request.Method))
            {
                ctx.Response.StatusCode = 405;
                return;
            }
            JObject body = JObject.Parse(await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync());
            string lang = (string)body["lang"] ?? "zh";
            JObject reply;
            lock (m_lock)
            {
                try
                {
                    JToken result = Call((string)body["api"], (string)body["token"], lang, (JObject)body["data"] ?? new JObject());
                    reply = new JObject { ["success"] = true, ["errorCode"] = "", ["errorMsg"] = "", ["result"] = result };
                }
                catch (Refused r)
                {
                    reply = new JObject { ["success"] = false, ["errorCode"] = r.Code, ["errorMsg"] = Text(r.Code, lang), ["result"] = null };
                }
            }
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(reply.ToString(), Encoding.UTF8);
        }

        string Text(string code, string lang)
        {
            string[] t;
            return m_errors.TryGetValue(code ?? "", out t) ? (lang == "en" ? t[1] : t[0]) : null;
        }

        JToken Call(string api, string session, string lang, JObject d)
        {
            if (api == "s.pt.user.login")
            {
                JObject user;
                if (!m_users.TryGetValue((string)d["username"] ?? "", out user) || (string)user["password"] != (string)d["password"])
                    throw new Refused("USER_PASSWORD_ERROR");
                string token = Guid.NewGuid().ToString("N");
                m_sessions[token] = (string)user["username"];
                return new JObject { ["token"] = token };
            }
            if (api == "s.pt.error.code.get")
            {
                string desc = Text((string)d["code"], (string)d["lang"] ?? lang);
                if (desc == null)
                    throw new Refused("ERROR_CODE_NOT_EXIST");
                return new JObject { ["code"] = d["code"], ["desc"] = desc };
            }
            // the incoming check's online mode runs after an offline login, so it needs no session
            if (api == "s.pt.dev.incoming.info.get")
                return new JArray(m_incoming.Where(i => (string)i["sn"] == (string)d["sn"]).Select(i => i.DeepClone()));
            string userName;
            if (session == null || !m_sessions.TryGetValue(session, out userName))
                throw new Refused("SESSION_INVALID");

            switch (api)
            {
                case "s.pt.user.info.get":
                    {
                        JObject u = m_users[userName];
                        return new JObject { ["username"] = userName, ["factoryCode"] = u["factoryCode"], ["factoryName"] = u["factoryName"] };
                    }
                case "s.pt.production.order.get":
                    {
                        JObject o = Order(d);
                        return new JObject { ["orderCode"] = o["orderCode"], ["tokenId"] = o["tokenId"] };
                    }
                case "s.pt.production.token.get":
                    return Token((string)d["tokenId"]).DeepClone();
                case "s.pt.production.craft.line.get":
                    return new JObject { ["nodeList"] = Order(d)["nodeList"]?.DeepClone() ?? new JArray() };
                case "s.pt.dev.production.station.reset":
                    {
                        string requestId = Guid.NewGuid().ToString("N");
                        m_stations[StationKey(d)] = new JObject { ["requestId"] = requestId, ["status"] = -1 };
                        return new JObject { ["requestId"] = requestId };
                    }
                case "s.pt.dev.production.station.status.commit":
                    {
                        JObject station;
                        string key = StationKey(d);
                        if (!m_stations.TryGetValue(key, out station) || string.IsNullOrEmpty((string)d["requestId"]) || (string)station["requestId"] != (string)d["requestId"])
                            throw new Refused("REQUEST_ID_INVALID");
                        station["requestId"] = "";
                        station["status"] = (int)d["status"];
                        return (int)Token((string)Order(d)["tokenId"])["usedAmount"];
                    }
                case "s.pt.dev.production.auth":
                case "s.pt.dev.production.token.auth":
                    {
                        AuthRecord a = Issue(d, (string)d["mac"], null);
                        if ((bool?)d["lexin"] == true)
                            a.Uuid = (string)m_tokens[a.TokenId]["productionId"] + a.Mac;
                        string cert = Pem("CERTIFICATE"), key = Pem("PRIVATE KEY");
                        return new JObject
                        {
                            ["mac"] = a.Mac, ["accessKey"] = a.AccessKey, ["uuid"] = a.Uuid, ["pskKey"] = a.PskKey,
                            ["certificateContent"] = cert, ["privateKey"] = key,
                            ["crc32CertificateContent"] = Crc32(cert), ["crc32PrivateKey"] = Crc32(key),
                        };
                    }
                case "s.pt.dev.auth":
                    {
                        AuthRecord a = Issue(d, (string)d["mac"], (string)d["id"] ?? (string)d["hid"]);
                        return new JObject { ["mac"] = a.Mac, ["accessKey"] = a.AccessKey, ["id"] = a.Uuid };
                    }
                case "s.pt.dev.production.auth.validate":
                case "s.pt.dev.production.auth.check":
                case "s.pt.dev.production.token.auth.validate":
                case "s.pt.dev.production.token.auth.check":
                    {
                        JObject token = Token((string)d["tokenId"]);
                        AuthRecord a = m_auths.FirstOrDefault(x => x.TokenId == (string)token["id"] && x.AccessKey == (string)d["accessKey"] && x.Mac == Mac((string)d["mac"]));
                        bool validate = api.EndsWith("validate");
                        if (a == null || validate && !string.Equals(a.Uuid, (string)d["uuid"], StringComparison.OrdinalIgnoreCase))
                            throw new Refused("AUTH_NOT_ISSUED");
                        if (validate && !a.Validated)
                        {
                            a.Validated = true;
                            token["usedAmount"] = (int)token["usedAmount"] + 1;
                        }
                        if (!a.Validated)
                            throw new Refused("AUTH_NOT_VALIDATED");
                        return new JObject { ["amount"] = token["amount"], ["successAmount"] = token["usedAmount"] };
                    }
                // 008's module flows: passed-station query, production test log (add, query), packing by work order
                case "s.pt.dev.check.node.isPassed":
                    return m_stations.Any(st => st.Key.StartsWith(d["sn"] + "|") && st.Key.EndsWith("|" + d["nodeCode"]) && (int)st.Value["status"] == 1);
                case "s.pt.production.log.test.add":
                    m_testLogs.Add(d);
                    return null;
                case "s.pt.production.log.test.get":
                    return new JArray(m_testLogs.Where(l => (string)l["sn"] == (string)d["sn"] && (string)l["orderCode"] == (string)d["orderCode"]
                        && (string)l["nodeCode"] == (string)d["nodeCode"] && (string)l["bizType"] == (string)d["bizType"]));
                case "s.pt.production.package.pack":
                    {
                        StationKey(d);
                        string order = (string)d["orderCode"], sn = (string)d["sn"];
                        if (m_packages.Any(p => p.Key.StartsWith(order + "|") && p.Value.Contains(sn)))
                            throw new Refused("SN_ALREADY_PACKED");
                        string key = order + "|" + d["packageCode"];
                        if (!m_packages.ContainsKey(key))
                            m_packages[key] = new List<string>();
                        m_packages[key].Add(sn);
                        return new JObject { ["thisPackNum"] = m_packages[key].Count, ["allPackNum"] = m_packages.Where(p => p.Key.StartsWith(order + "|")).Sum(p => p.Value.Count) };
                    }
                // replacement of a module under an SN: record (get, add), check of the new module's issued key, SN by uuid
                case "s.pt.dev.replacement.sn.get":
                    Token((string)d["tokenId"]);
                    return m_replacements.TryGetValue(d["tokenId"] + "|" + d["sn"], out JObject found) ? found.DeepClone() : null;
                case "s.pt.dev.replacement.sn.add":
                    {
                        Token((string)d["tokenId"]);
                        AuthRecord original = m_auths.LastOrDefault(x => x.Sn == (string)d["sn"]);
                        m_replacements[d["tokenId"] + "|" + d["sn"]] = new JObject
                        {
                            ["sn"] = d["sn"], ["tokenId"] = d["tokenId"], ["originalTokenId"] = original?.TokenId, ["originalUuid"] = original?.Uuid, ["uuid"] = null, ["status"] = 0,
                        };
                        return null;
                    }
                case "s.pt.dev.replacement.check":
                    {
                        JObject record;
                        if (!m_replacements.TryGetValue(d["tokenId"] + "|" + d["sn"], out record))
                            throw new Refused("REPLACEMENT_NOT_EXIST");
                        AuthRecord a = m_auths.FirstOrDefault(x => x.Validated && x.AccessKey == (string)d["authKey"] && x.Mac == Mac((string)d["mac"])
                            && string.Equals(x.Uuid, (string)d["uuid"], StringComparison.OrdinalIgnoreCase));
                        if (a == null)
                            throw new Refused("AUTH_NOT_ISSUED");
                        record["uuid"] = a.Uuid;
                        record["status"] = 1;
                        return null;
                    }
                case "s.pt.dev.sn.uuid.get":
                    {
                        AuthRecord a = m_auths.LastOrDefault(x => string.Equals(x.Uuid, (string)d["uuid"], StringComparison.OrdinalIgnoreCase));
                        if (a == null)
                            throw new Refused("AUTH_NOT_ISSUED");
                        return new JObject { ["sn"] = a.Sn, ["mac"] = a.Mac, ["uuid"] = a.Uuid, ["authStatus"] = a.Validated ? 1 : 0 };
                    }
                // per-SN production data the cloud holds for an order (seeded units)
                case "s.pt.production.sn.query":
                    {
                        var datas = new JArray(m_units.Where(u => (string)u["orderCode"] == (string)d["orderCode"] && (string)u["tokenId"] == (string)d["tokenId"]
                            && (string)u[(string)d["keyType"] ?? "sn"] == (string)d["key"]).Skip((int?)d["offset"] ?? 0).Take((int?)d["limit"] ?? 50)
                            .Select(u => new JObject { ["code"] = u["sn"], ["sn"] = u["sn"], ["mac"] = u["mac"], ["tokenId"] = u["tokenId"], ["printed"] = u["printed"],
                                ["imei"] = u["imei"], ["psk"] = u["psk"], ["jdSecretKey"] = u["jdSecretKey"] }));
                        return new JObject { ["totalCount"] = datas.Count, ["datas"] = datas };
                    }
                case "s.pt.production.info.detail.get":
                    {
                        JObject u = Unit(x => (string)x[((string)d["type"] ?? "SN").ToLowerInvariant()] == (string)d["value"]);
                        return new JObject { ["sn"] = u["sn"], ["orderCode"] = u["orderCode"], ["tokenId"] = u["tokenId"], ["mac"] = u["mac"], ["attributes"] = new JObject { ["PSK"] = u["psk"], ["IMEI"] = u["imei"] } };
                    }
                case "s.pt.dev.inductive.info.get":
                    {
                        JObject u = Unit(x => (string)x["orderCode"] == (string)d["orderCode"] && (string)x["sn"] == (string)d["sn"] && x["inductive"] != null);
                        JObject r = (JObject)u["inductive"].DeepClone();
                        r["sn"] = u["sn"];
                        return r;
                    }
                case "s.pt.dev.ffs.get":
                    {
                        JObject u = Unit(x => (string)x["orderCode"] == (string)d["orderCode"] && (string)x["sn"] == (string)d["sn"] && x["ffs"] != null);
                        JObject r = (JObject)u["ffs"].DeepClone();
                        string name = (string)r["certificateFile"];
                        byte[] file = m_files[name];
                        r["orderCode"] = u["orderCode"];
                        r["sn"] = u["sn"];
                        r["certificateFile"] = new JObject { ["fullUrl"] = Url + "files/" + Uri.EscapeDataString(name), ["md5"] = Convert.ToHexString(MD5.HashData(file)).ToLowerInvariant(), ["size"] = file.Length };
                        return r;
                    }
                case "s.pt.dev.homekit.get":
                    return Unit(x => (string)x["sn"] == (string)d["sn"] && x["homekit"] != null)["homekit"].DeepClone();
                case "s.pt.dev.homekit.atoken":
                    {
                        // the module holds the HomeKit data issued for its SN: the cloud records the write
                        JObject homekit = (JObject)Unit(x => (string)x["sn"] == (string)d["sn"] && x["homekit"] != null)["homekit"];
                        if ((string)homekit["auuid"] != (string)d["auuid"])
                            throw new Refused("UNIT_DATA_NOT_EXIST");
                        homekit["written"] = true;
                        return true;
                    }
                case "s.pt.dev.validate":
                    {
                        // the older validation of a key from s.pt.dev.auth: the module's key and id; result is the used amount
                        JObject token = Token((string)d["tokenId"]);
                        AuthRecord a = m_auths.FirstOrDefault(x => x.TokenId == (string)token["id"] && x.AccessKey == (string)d["accessKey"] && string.Equals(x.Uuid, (string)d["id"], StringComparison.OrdinalIgnoreCase));
                        if (a == null)
                            throw new Refused("AUTH_NOT_ISSUED");
                        if (!a.Validated)
                        {
                            a.Validated = true;
                            token["usedAmount"] = (int)token["usedAmount"] + 1;
                        }
                        return token["usedAmount"];
                    }
                case "s.pt.dev.secret.key.check":
                    {
                        AuthRecord a = m_auths.LastOrDefault(x => string.Equals(x.Uuid, (string)d["uuid"], StringComparison.OrdinalIgnoreCase));
                        if (a == null)
                            throw new Refused("AUTH_NOT_ISSUED");
                        if ((d["keys"] as JArray ?? new JArray()).Any(k => (string)k["val"] != a.PskKey))
                            throw new Refused("SECRET_KEY_MISMATCH");
                        return null;
                    }
                case "s.pt.dev.secret.auth":
                    {
                        string randomB = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                        return new JObject { ["randomB"] = randomB, ["secureCode2"] = Hmac((string)d["chipId"], (string)d["randomA"], (string)d["secureCode1"], randomB) };
                    }
                case "s.pt.dev.module.sign.get":
                    Token((string)d["tokenId"]);
                    return new JObject { ["sign"] = Hmac((string)d["firmwareName"], Mac((string)d["mac"]), (string)d["tokenId"]) };
                case "s.pt.dev.mac.get":
                    Token((string)d["tokenId"]);
                    return new JObject { ["mac"] = FreeMac((string)d["mac"], (string)d["sn"]) };
                case "s.pt.production.flash.size.get":
                    if (!m_flashSizes.ContainsKey((string)d["fingerprint"] ?? ""))
                        throw new Refused("FIRMWARE_NOT_EXIST");
                    return m_flashSizes[(string)d["fingerprint"]];
                case "s.pt.dev.auth.log.add":
                    m_authLogs.Add(d["log"]);
                    return null;
                case "s.pt.radio.query.push":
                    // notices the user has not set to "no prompt" nor confirmed in this session
                    return new JArray(m_notices.Where(n => !m_noticesDealt.Contains(userName + "|" + n["radioCode"]) && !m_noticesDealt.Contains(session + "|" + n["radioCode"])).Select(n => n.DeepClone()));
                case "s.pt.radio.deal":
                    m_noticesDealt.Add(((string)d["action"] == "no_prompt" ? userName : session) + "|" + d["radioCode"]);
                    return null;
                case "s.pt.package.code.get":
                    {
                        // a given package code is recorded with its count; without one the order's next code is issued
                        string order = (string)Order(d)["orderCode"];
                        string code = (string)d["packageCode"];
                        if (string.IsNullOrEmpty(code))
                            code = order + "-" + (m_packageCodes.Keys.Count(k => k.StartsWith(order + "-")) + 1).ToString("D4");
                        m_packageCodes[code] = (int?)d["packageNum"] ?? 0;
                        return new JObject { ["packageCode"] = code };
                    }
                case "s.pt.software.version.upgrade":
                    {
                        JObject s;
                        if (!m_softwares.TryGetValue((string)d["name"] ?? "", out s))
                            throw new Refused("SOFTWARE_NOT_EXIST");
                        Version have, offered = Version.Parse((string)s["version"]);
                        if (Version.TryParse((string)d["version"], out have) && have >= offered)
                            return null;
                        var files = new JArray();
                        foreach (string name in s["files"] ?? new JArray())
                            files.Add(new JObject
                            {
                                ["name"] = name, ["url"] = Url + "files/" + Uri.EscapeDataString(name),
                                ["md5"] = Convert.ToHexString(MD5.HashData(m_files[name])).ToLowerInvariant(), ["size"] = m_files[name].Length,
                            });
                        return new JObject { ["name"] = s["name"], ["version"] = s["version"], ["fileList"] = files };
                    }
                default:
                    throw new Refused("API_NOT_EXIST");
            }
        }

        JObject Unit(Func<JObject, bool> match)
        {
            JObject u = m_units.LastOrDefault(match);
            if (u == null)
                throw new Refused("UNIT_DATA_NOT_EXIST");
            return u;
        }

        JObject Order(JObject d)
        {
            JObject o;
            if (!m_orders.TryGetValue((string)d["orderCode"] ?? "", out o))
                throw new Refused("ORDER_NOT_EXIST");
            return o;
        }

        JObject Token(string id)
        {
            JObject t;
            if (!m_tokens.TryGetValue(id ?? "", out t))
                throw new Refused("TOKEN_NOT_EXIST");
            return t;
        }

        string StationKey(JObject d)
        {
            string station = (string)d["stationCode"];
            if (!(Order(d)["nodeList"] ?? new JArray()).Any(n => (string)n["code"] == station))
                throw new Refused("STATION_NOT_EXIST");
            return d["sn"] + "|" + d["orderCode"] + "|" + station;
        }

        /// <summary>Issues a fresh key, uuid and psk key for one module; keeps its MAC unless another SN holds it.</summary>
        AuthRecord Issue(JObject d, string mac, string uuid)
        {
            JObject token = Token((string)d["tokenId"]);
            if ((int)token["usedAmount"] >= (int)token["amount"])
                throw new Refused("TOKEN_AMOUNT_USED_UP");
            var a = new AuthRecord
            {
                TokenId = (string)token["id"], Sn = (string)d["sn"], Mac = FreeMac(mac, (string)d["sn"]),
                Uuid = string.IsNullOrEmpty(uuid) ? "cb" + Convert.ToHexString(RandomNumberGenerator.GetBytes(9)).ToLowerInvariant() : uuid,
                AccessKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                PskKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
            };
            m_auths.RemoveAll(x => x.Mac == a.Mac && !x.Validated);
            m_auths.Add(a);
            return a;
        }

        /// <summary>The module's MAC when it is well formed and no other SN holds it, else the next MAC from the pool.</summary>
        string FreeMac(string mac, string sn)
        {
            mac = Mac(mac);
            if (mac.Length == 12 && mac.All(Uri.IsHexDigit) && !m_auths.Any(x => x.Mac == mac && x.Sn != sn))
                return mac;
            do
                mac = (m_nextMac++).ToString("X12");
            while (m_auths.Any(x => x.Mac == mac));
            return mac;
        }

        static string Mac(string mac) => (mac ?? "").Replace(":", "").Replace("-", "").ToUpperInvariant();

        string Hmac(params string[] parts) => Convert.ToHexString(HMACSHA256.HashData(m_secret, Encoding.UTF8.GetBytes(string.Join("|", parts)))).ToLowerInvariant();

        /// <summary>
        /// The PEM blocks are random bytes in PEM armour, so anything that parses them as an X.509
        /// certificate or a private key fails, unlike a real issued certificate.
        /// </summary>
        static string Pem(string label) =>
            "-----BEGIN " + label + "-----\n" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(384), Base64FormattingOptions.InsertLineBreaks).Replace("\r", "") + "\n-----END " + label + "-----\n";

        /// <summary>CRC-32 (IEEE) of the UTF-8 text, as a signed int.</summary>
        static int Crc32(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }
    }
}
