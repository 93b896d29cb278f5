/*
 * Runs the Linux module's authorization and authorization-check flows on the production line by
 * combining serial commands sent through m_server with requests to the cloud interface. LinuxAuth
 * puts the module into test mode, reads its MAC, asks the cloud for credentials, writes the MAC
 * and configuration, reads them back, and then has the cloud validate what the module now holds.
 * LinuxAuthCheck only reads from the module and asks the cloud to check it. Each private step
 * returns true on success, or reports an error code through Error and returns that call's result,
 * so the public flows stop at the first failed step.
 */
using System;
using System.Dynamic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Calrebex.IndependentAuthorize.Base;
using Calrebex.IndependentAuthorize.ComServer.Model.WiFi;
using Calrebex.IndependentAuthorize.ComServer.WiFi;
using Calrebex.IndependentAuthorize.ErrorCode;
using Calrebex.IndependentAuthorize.MessageCodes;
using CalrebexCloudIfLib;

namespace Calrebex.IndependentAuthorize.Linux
{
	public class LinuxAuthBLL : AuthBase
	{
		/// <summary>
		/// Channel to the module; every device command in this class goes through it, so it must be
		/// set before either flow runs.
		/// </summary>
		public CalrebexWiFiComServer m_server
		{
			get;
			set;
		}

		/// <summary>
		/// m_info supplies the token and station code and m_requestId tags the authorize and
		/// validate requests; both are inherited fields that the cloud requests read.
		/// </summary>
		public LinuxAuthBLL(CalrebexWiFiComServer server, Info _info, string requestId)
		{
			m_server = server;
			m_info = _info;
			m_requestId = requestId;
		}

		/// <summary>
		/// Each step needs the previous one's output: the cloud authorize needs the MAC read from
		/// the module, and the configuration write needs both the cloud response and the test-mode
		/// response. Progress climbs from 20 to 95 as steps succeed.
		/// </summary>
		public bool LinuxAuth(string sn)
		{
			try
			{
				//1. 打印模块进入测试模式
				string readMac = "";
				string readMuid = "";
				if (!SwitchTestMode(out EnterTestModeRsp enterTestModeRsp))
				{
					return false;
				}

				SendProgressMessage(AuthMsgCode.EnterTestModeOK, 20);
				//2. 读取MAC
				if (!LinuxReadMac(ref readMac, ref readMuid))
				{
					return false;
				}

				SendProgressMessage(AuthMsgCode.ReadMacOK, 30);
				//3.云授权,获得授权结果
				if (!LinuxAuthorize(readMac, sn, out IndependentAuthRsp authRsp))
				{
					return false;
				}
				SendProgressMessage(AuthMsgCode.RegisterOK, 50);
				//3.1如果授权下的Mac地址和产测读取的MAC地址不同，那么写入，如果相同就不写入了，不浪费FLASH
				if (authRsp.result.mac != readMac)
				{
					if (!LinuxWriteMac(authRsp.result.mac))
					{
						return false;
					}
					SendProgressMessage(AuthMsgCode.WriteMacOK, 60);
				}
				//4. 打印模块写入授权信息
				if (!LinuxWriteConfigInfo(authRsp, enterTestModeRsp))
				{
					return false;
				}
				SendProgressMessage(AuthMsgCode.WriteAuzKeyOK, 70);
				//5. 打印模块读取授权信息
				if (!LinuxReadConfigInfo(out ConfigInfoReqAndRsp GetConfigInfoRsp))
				{
					return false;
				}
				SendProgressMessage(AuthMsgCode.ReadAuzKeyOK, 80);
				//6 读取Mac地址
				if (!LinuxReadMac(ref readMac, ref readMuid))
				{
					return false;
				}
				SendProgressMessage(AuthMsgCode.ReadMacOK, 85);
				//7 判断是否需要写入pskKey
				if (enterTestModeRsp.isNeedWritePskkey)
				{
					if (!CheckSecretKey(authRsp.result.uuid, GetConfigInfoRsp.PskKey))
					{
						return false;
					}
				}
				if (enterTestModeRsp.isNeedWritePskkey)
				{
					SendProgressMessage(AuthMsgCode.VerigyPskKeyOK, 90);
				}
				//8. 授权认证
				if (!LinuxAuthValidate(readMac, sn, GetConfigInfoRsp.Uuid, GetConfigInfoRsp.Auzkey))
				{
					return false;
				}
				SendProgressMessage(AuthMsgCode.AuthValidatenOK, 95);
				return true;
			}
			catch (Exception e)
			{
				throw new Exception(e.StackTrace, e);
			}
		}


		/// <summary>
		/// Read-only counterpart of LinuxAuth: it neither writes to the module nor requests new
		/// credentials, and only asks the cloud to check the MAC and stored config.
		/// </summary>
		public bool LinuxAuthCheck(string sn)
		{
			try
			{
				string readMac = "";
				string readMuid = "";
				//1. 打印模块进入测试模式
				if (!SwitchTestMode(out EnterTestModeRsp enterTestModeRsp))
				{
					return false;
				}

				SendProgressMessage(AuthCheckMsgCode.EnterTestModeOK, 20);
				//2. 读取MAC
				if (!LinuxReadMac(ref readMac,ref readMuid))
				{
					return false;
				}

				SendProgressMessage(AuthCheckMsgCode.ReadMACOK, 30);
				//3. 打印模块读取授权信息
				if (!LinuxReadConfigInfo(out ConfigInfoReqAndRsp GetConfigInfoRsp))
				{
					return false;
				}

				SendProgressMessage(AuthCheckMsgCode.ReadAuzKeyOK, 50);

				//4. 授权检测
				if (!LinuxAuthCheck(readMac, sn, GetConfigInfoRsp.Uuid, GetConfigInfoRsp.Auzkey))
				{
					return false;
				}

				SendProgressMessage(AuthCheckMsgCode.AuthCheckOK, 90);

				return true;
			}
			catch (Exception e)
			{
				throw new Exception(e.StackTrace, e);
			}
		}


		private bool SwitchTestMode(out EnterTestModeRsp enterTestModeRsp)
		{
			if (m_server.SwitchTestMode(out enterTestModeRsp, 200, 5, 10))
			{
				return true;
			}
			return Error(E_IndependAuth.LINUX_ENTER_TEST_MODE_FAIL_NO_RETURN);
		}

		/// <summary>
		/// Fails before any command is sent if the server is not using the Linux protocol; the
		/// message includes the actual protocol.
		/// </summary>
		private bool LinuxReadMac(ref string readMac,ref string readMuid)
		{
			if (m_server.m_Protocol != WiFiProtocolType.Linux)
			{
				return Error(E_IndependAuth.COMMON_PRODUCT_TEST_PROTOCOL_NOT_MATCH, $"Current protocol is {m_server.m_Protocol},expect protocol is Linux");
			}
			if (!m_server.LinuxReadMac(out LinuxReadMACRsp readMacRsp, 2, 60, 100))
			{
				return Error(E_IndependAuth.LINUX_READ_MAC_RETURN_FALSE);
			}
			readMac = readMacRsp.MAC;
			return true;
		}

		private bool LinuxWriteMac(string mac)
		{
			if (!m_server.LinuxWriteMAC(new LinuxWriteMACReq
			{
				MAC = mac
			}, out BaseRsp WriteMacRsp, 1, 60, 100))
			{
				return Error(E_IndependAuth.LINUX_WRITE_MAC_FAIL_NO_RETURN);
			}
			// WriteMacRsp is only read once the call has succeeded.
			if (!WriteMacRsp.Ret)
			{
				return Error(E_IndependAuth.LINUX_WRITE_MAC_FAIL_RETURN_FALSE);
			}
			if (WriteMacRsp.Ret)
			{
				return true;
			}
			return Error(E_IndependAuth.LINUX_WRITE_MAC_FAIL_RETURN_FALSE);
		}

		private bool LinuxWriteConfigInfo(IndependentAuthRsp authRsp, EnterTestModeRsp enterTestModeRsp)
		{
			// The config is built dynamically, so its member names are the keys the module
			// receives. ap_ssid and ap_pwd match the wifiHotspotName and wifiPassword later sent
			// in the validate and check requests.
			dynamic configInfo = new ExpandoObject();
			configInfo.auzkey = authRsp.result.accessKey;
			configInfo.uuid = authRsp.result.uuid;
			configInfo.pid = m_info.m_tokenInfo.productId;
			configInfo.prod_test = false;
			configInfo.ap_ssid = "SmartLife";
			configInfo.ap_pwd = "";
			configInfo.pskKey = authRsp.result.pskKey;
			BaseRsp SetConfigInfoRsp;
			if (!m_server.LinuxSetConfigInfo(configInfo, out SetConfigInfoRsp))
			{
				return Error(E_IndependAuth.LINUX_WRITE_AUZKEY_NO_RETURN);
			}

			if (!SetConfigInfoRsp.Ret)
			{
				return Error(E_IndependAuth.LINUX_WRITE_AUZKEY_RETURN_FALSE);
			}
			return true;
		}

		private bool LinuxReadConfigInfo(out ConfigInfoReqAndRsp GetConfigInfoRsp)
		{
			// Passing only leaves GetConfigInfoRsp for callers to use; its Uuid, Auzkey and PskKey
			// feed the later cloud requests.
			if (!m_server.LinuxGetConfigInfo(out GetConfigInfoRsp, 1, 60, 100))
			{
				return Error(E_IndependAuth.LINUX_READ_AUZKEY_FAIL_RETURN_FALSE);
			}
			return true;
		}

		private bool LinuxAuthorize(string readMac, string sn, out IndependentAuthRsp authRsp)
		{
			// sftVersion is this assembly's version, so the cloud sees which tool build made the
			// request.
			IndependentAuthReq authReq = new IndependentAuthReq
			{
				mac = readMac,
				requestId = m_requestId,
				tokenId = m_info.m_tokenInfo.id,
				stationCode = m_info.m_stationCode,
				sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
				sn = sn,
				lexin = false
			};
			authRsp = CalrebexCloudIf.IndependentAuth(authReq, "1.0");
			// On failure the cloud's own errorCode and errorMsg are passed to Error.
			if (!authRsp.success)
			{
				return Error(authRsp.errorCode, authRsp.errorMsg);
			}
			return true;
		}

		private bool LinuxAuthValidate(string readMac, string sn, string readUuid, string readAccessKey)
		{
			IndependentValidateReq ValidateReq = new IndependentValidateReq
			{
				mac = readMac,
				requestId = m_requestId,
				tokenId = m_info.m_tokenInfo.id,
				stationCode = m_info.m_stationCode,
				sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
				sn = sn,
				accessKey = readAccessKey,
				uuid = readUuid,
				wifiHotspotName = "SmartLife",
				wifiPassword = "",
				lexin = false
			};
			IndependentValidateRsp ValidateRsp = CalrebexCloudIf.IndependentValidate(ValidateReq, "1.0");
			if (!ValidateRsp.success)
			{
				return Error(ValidateRsp.errorCode, ValidateRsp.errorMsg);
			}
			return true;
		}

		private bool LinuxAuthCheck(string readMac, string sn, string readUuid, string readAccessKey)
		{
			// Unlike the authorize and validate requests, this check request carries no requestId.
			IndependentCheckReq checkReq = new IndependentCheckReq
			{
				mac = readMac,
				tokenId = m_info.m_tokenInfo.id,
				stationCode = m_info.m_stationCode,
				sftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
				sn = sn,
				accessKey = readAccessKey,
				uuid = readUuid,
				wifiHotspotName = "SmartLife",
				wifiPassword = "",
				lexin = false
			};
			IndependentCheckRsp checkRsp = CalrebexCloudIf.IndependentCheck(checkReq, "1.0");
			if (!checkRsp.success)
			{
				return Error(checkRsp.errorCode, checkRsp.errorMsg);
			}
			return true;
		}
		private bool CheckSecretKey(string uuid,string pskKey)
		{
			// The single pskKey is sent as one typed entry in the request's keys list, tied to the
			// uuid the cloud issued during authorization.
			CheckSecretKeyReq rekeyReq = new CheckSecretKeyReq();
			rekeyReq.uuid = uuid;
			KeysItem itemReq = new KeysItem();
			itemReq.type = KeyType.pskKey;
			itemReq.val = pskKey;
			rekeyReq.keys.Add(itemReq);
			var rekeyRsp = CalrebexCloudIf.CheckSecretKey(rekeyReq, "1.0");
			if (!rekeyRsp.success)
			{
				return Error(rekeyRsp.errorCode, rekeyRsp.errorMsg);
			}
			return true;
		}
	}

}
